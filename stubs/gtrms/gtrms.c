/*
 * Plain stand-in for the gtrms SDK programs and the F650 drones they command (not available here).
 * One source built three times; the program's name picks the part it plays:
 *   gtrms_Interaction.exe  waitable commands: each command line answers one line "<command> success[ -> value]",
 *                          "<command> failed", "<command> invalid", or "<command> timeout" for a drone not in GTRMS_DRONES.
 *   gtrms_python.exe       fire-and-forget lines; every second one status datagram per drone in GTRMS_DRONES to
 *                          127.0.0.1:10014: "<ip>,battery:90,uavCheck:READY_FLY", with ",activation is required"
 *                          appended until an activate packet for that drone arrives.
 *   gtrms_ota              ota.read_version("FC"|"RV") -> "FC#V1.0.0"/"RV#V1.0.0"; ota.upgrade(part, "file") ->
 *                          "file transferred <n>%" lines then "check success and upgrade", or "upgrade failed: ...".
 * Input: lines on stdin, a line "EOF" ends a block (Interaction, python); it exits when stdin closes.
 * Nothing is ever sent to a drone's address: the address is only text.
 * Reads answer what earlier commands set: altitude (take_off, arrive_alt, move, move_above/below, land,
 * force_disarm), band and channel (write_band, else band 1 channel 0), QR id (detect_qr*, else failed);
 * fixed values: read_battery 90, tof_ranging 150, read_color 4, identify_colors_cv "red,blue".
 */
#include <arpa/inet.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define MAX_DRONES 64
#define BATTERY 90

struct drone { char var[32]; char ip[64]; int alt, band, channel, qr, activated; };
static struct drone drones[MAX_DRONES];
static int ndrones;

static const char *commands[] = {
    "arm", "disarm", "force_disarm", "take_off", "land", "set_h_vel", "set_v_vel", "set_angular_vel", "move",
    "move_front", "move_back", "move_left", "move_right", "move_above", "move_below", "move_cir", "move_arc",
    "yawed_base_nose", "arrive_alt", "read_alt", "read_qr", "read_battery", "read_color", "tof_ranging",
    "take_photo", "identify_colors_cv", "identify_color_cv", "flip", "clamp", "clamp_angle", "infrared", "buzzer",
    "detect_qr", "detect_qr_front", "detect_qr_back", "detect_qr_left", "detect_qr_right", "detect_qr_triaxial",
    "light_on", "light_flicker", "light_breathing", "light_off", "marker_on", "marker_off", "read_band",
    "write_band", NULL};

static void trim(char *s)
{
    char *p = s;
    while (*p == ' ' || *p == '\t') p++;
    memmove(s, p, strlen(p) + 1);
    size_t n = strlen(s);
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n')) s[--n] = 0;
}

static struct drone *by_ip(const char *ip)
{
    for (int i = 0; i < ndrones; i++)
        if (!strcmp(drones[i].ip, ip)) return &drones[i];
    if (ndrones == MAX_DRONES) return NULL;
    struct drone *d = &drones[ndrones++];
    memset(d, 0, sizeof *d);
    snprintf(d->ip, sizeof d->ip, "%s", ip);
    d->band = 1;
    d->qr = -1;
    return d;
}

static struct drone *by_var(const char *var)
{
    for (int i = 0; i < ndrones; i++)
        if (!strcmp(drones[i].var, var)) return &drones[i];
    return NULL;
}

/* the drones that answer: GTRMS_DRONES, comma-separated, default 192.168.1.1 */
static int listed(const char *ip)
{
    const char *env = getenv("GTRMS_DRONES");
    char list[1024];
    snprintf(list, sizeof list, "%s", env && *env ? env : "192.168.1.1");
    for (char *tok = strtok(list, ","); tok; tok = strtok(NULL, ",")) {
        trim(tok);
        if (!strcmp(tok, ip)) return 1;
    }
    return 0;
}

/* "fN = Flight("ip")" names a drone */
static int assignment(const char *line)
{
    char var[32], ip[64];
    if (sscanf(line, " %31[A-Za-z0-9_] = Flight(\"%63[^\"]\")", var, ip) != 2) return 0;
    struct drone *d = by_ip(ip);
    if (d) snprintf(d->var, sizeof d->var, "%s", var);
    return 1;
}

/* splits "name(a, b, c)" into name and up to 8 trimmed arguments */
static int parse_call(const char *line, char *name, char args[8][256])
{
    const char *open = strchr(line, '('), *close = strrchr(line, ')');
    if (!open || !close || close < open || open - line >= 64) return -1;
    memcpy(name, line, open - line);
    name[open - line] = 0;
    trim(name);
    int n = 0, depth = 0, len = 0;
    for (const char *p = open + 1; p <= close && n < 8; p++) {
        if ((*p == ',' && depth == 0) || p == close) {
            args[n][len] = 0;
            trim(args[n]);
            if (*args[n] || n) n++;
            len = 0;
            continue;
        }
        if (*p == '(') depth++;
        if (*p == ')') depth--;
        if (len < 255) args[n][len++] = *p;
    }
    return n;
}

static void interaction(const char *line)
{
    char name[64], args[8][256];
    if (assignment(line)) return;
    int n = parse_call(line, name, args);
    if (n < 0) return;
    int known = 0;
    for (int i = 0; commands[i]; i++)
        if (!strcmp(commands[i], name)) known = 1;
    if (!known || n < 1) { printf("%s invalid\n", name); return; }
    struct drone *d = by_var(args[0]);
    if (!d) { printf("%s failed\n", name); return; }
    if (!listed(d->ip)) { sleep(1); printf("%s timeout\n", name); return; }
    int a1 = n > 1 ? atoi(args[1]) : 0, a2 = n > 2 ? atoi(args[2]) : 0, a3 = n > 3 ? atoi(args[3]) : 0;
    if (!strcmp(name, "take_off") || !strcmp(name, "arrive_alt")) d->alt = a1;
    else if (!strcmp(name, "move")) d->alt += a3;
    else if (!strcmp(name, "move_above")) d->alt += a1;
    else if (!strcmp(name, "move_below")) d->alt -= a1;
    else if (!strcmp(name, "land") || !strcmp(name, "force_disarm")) d->alt = 0;
    else if (!strcmp(name, "write_band")) { d->band = a1; d->channel = a2; }
    else if (!strcmp(name, "detect_qr")) d->qr = a1;
    else if (!strncmp(name, "detect_qr_", 10)) d->qr = n > 6 ? atoi(args[4]) : a2;
    if (!strcmp(name, "read_alt")) printf("%s success -> %d\n", name, d->alt);
    else if (!strcmp(name, "read_battery")) printf("%s success -> %d\n", name, BATTERY);
    else if (!strcmp(name, "tof_ranging")) printf("%s success -> %d\n", name, 150);
    else if (!strcmp(name, "read_color")) printf("%s success -> %d\n", name, 4);
    else if (!strcmp(name, "read_qr") && d->qr < 0) printf("%s failed\n", name);
    else if (!strcmp(name, "read_qr")) printf("%s success -> %d\n", name, d->qr);
    else if (!strcmp(name, "read_band")) printf("%s success -> wifi band: %d, channel: %d\n", name, d->band, d->channel);
    else if (!strcmp(name, "identify_colors_cv")) printf("%s success -> red,blue\n", name);
    else printf("%s success\n", name);
}

/* fire-and-forget lines; an activate packet "client.send(zigbeePacket(fN, ...), ..., funcInfo="activate(..)")" */
static void python(const char *line)
{
    char name[64], args[8][256], var[32], ip[64];
    if (assignment(line)) return;
    if (strstr(line, "zigbeePacket(") && strstr(line, "activate(")) {
        if (sscanf(strstr(line, "zigbeePacket("), "zigbeePacket(%31[A-Za-z0-9_]", var) == 1 && by_var(var)) {
            by_var(var)->activated = 1;
            printf("activate(%s) success\n", by_var(var)->ip);
        }
        return;
    }
    if (parse_call(line, name, args) < 1) return;
    if (sscanf(args[0], "Flight(\"%63[^\"]\")", ip) == 1 && by_ip(ip)) printf("%s(%s) sent\n", name, ip);
}

static void ota(const char *line)
{
    char part[8], file[1024], path[1024];
    if (sscanf(line, " ota.read_version(\"%7[A-Z]\")", part) == 1) {
        printf("%s#V1.0.0\n", part);
    } else if (sscanf(line, " ota.upgrade(\"%7[A-Z]\", \"%1023[^\"]\")", part, file) == 2) {
        size_t j = 0; /* the program escapes backslashes as in a Python string */
        for (size_t i = 0; file[i] && j < sizeof path - 1; i++) {
            if (file[i] == '\\' && file[i + 1] == '\\') i++;
            path[j++] = file[i];
        }
        path[j] = 0;
        FILE *f = fopen(path, "rb");
        if (!f) { printf("upgrade failed: cannot read %s\n", path); return; }
        fclose(f);
        for (int p = 10; p <= 100; p += 10) printf("file transferred %d%%\n", p);
        printf("check success and upgrade\n");
    } else if (*line) {
        printf("invalid: %s\n", line);
    }
}

static void report(int sock)
{
    const char *env = getenv("GTRMS_DRONES");
    char list[1024], msg[256];
    struct sockaddr_in to = {0};
    to.sin_family = AF_INET;
    to.sin_port = htons(10014);
    to.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    snprintf(list, sizeof list, "%s", env && *env ? env : "192.168.1.1");
    for (char *tok = strtok(list, ","); tok; tok = strtok(NULL, ",")) {
        trim(tok);
        struct drone *d = by_ip(tok);
        if (!d) continue;
        int n = snprintf(msg, sizeof msg, "%s,battery:%d,uavCheck:READY_FLY%s", tok, BATTERY,
                         d->activated ? "" : ",activation is required");
        sendto(sock, msg, n, 0, (struct sockaddr *)&to, sizeof to);
    }
}

int main(int argc, char **argv)
{
    const char *self = strrchr(argv[0], '/') ? strrchr(argv[0], '/') + 1 : argv[0];
    int is_python = strstr(self, "python") != NULL, is_ota = strstr(self, "ota") != NULL;
    int sock = is_python ? socket(AF_INET, SOCK_DGRAM, 0) : -1;
    char line[4096], block[64][4096];
    int nblock = 0;
    time_t last = 0;
    setvbuf(stdout, NULL, _IOLBF, 0);
    setvbuf(stdin, NULL, _IONBF, 0); /* poll() sees only what stdio has not buffered yet */
    (void)argc;
    for (;;) {
        if (is_python) {
            time_t now = time(NULL);
            if (now != last) { report(sock); last = now; }
            struct pollfd pfd = {0, POLLIN, 0};
            if (poll(&pfd, 1, 200) == 0) continue;
        }
        if (!fgets(line, sizeof line, stdin)) break;
        trim(line);
        if (is_ota) { ota(line); continue; }
        if (strcmp(line, "EOF")) {
            if (nblock < 64) snprintf(block[nblock++], sizeof block[0], "%s", line);
            continue;
        }
        for (int i = 0; i < nblock; i++)
            is_python ? python(block[i]) : interaction(block[i]);
        nblock = 0;
    }
    return 0;
}
