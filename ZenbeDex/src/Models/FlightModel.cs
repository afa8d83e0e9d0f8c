/*
 * Represents one drone by its IP address and a short script variable name (CodeName), and drives
 * it by formatting call text such as "arm(f3, True)" that goes either to Gtrms_Interaction,
 * awaited one command at a time, or to Gtrms_python, fire and forget. Connect starts two
 * long-running loops that share LastReceiveTime and IsInit: Receiving takes this drone's messages
 * from CustomQueue.WaitToReceiveQueue, parses battery and self-check status and stamps the time,
 * while Heartbeat resets the live status after five silent seconds. Close clears IsInit so both
 * loops end at their next check, and unregisters the drone. Only Name and Ip go to XML.
 */
using CyteVik;
using CyteVik.Utils;
using CustomQueue = CyteVik.CustomQueue;
using LogUtil = CyteVik.LogUtil;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ZenbeDex.ViewModels;

namespace ZenbeDex.Models
{
    /// <summary>
    /// Stored in XML under the element name Drone. When an instance is read back, the Name and Ip
    /// setters run, so CodeName and UavID are derived again rather than stored.
    /// </summary>
    [Serializable]
    [XmlType("Drone")]
    public  class FlightModel:ViewModelBase,IEquatable<FlightModel>
    {
        #region Members
        /// <summary>
        /// 飞行器是否上线
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Set true by Receiving on every non-null message and set false by Heartbeat once five
        /// seconds pass without one.
        /// </summary>
        [XmlIgnore]
        public bool Connected
        {
            get { return connected; }
            set { SetProperty(ref connected, value); }
        }
      
        /// <summary>
        /// 飞行器名字
        /// </summary>
        private string name = "";
        [XmlElement(ElementName = "DroneName")]
        public string Name
        {
            get { return name; }
            set {
              // Stored first so that the derived CodeName below is computed from the new name.
              SetProperty(ref name, value);   
              // CodeName is rebuilt on every Name change as "f" followed by what
              // RegexHelper.GetInteger returns for the name. Nearly every command method uses
              // CodeName as the script variable that holds this drone's Flight object.
              CodeName = $"f{RegexHelper.GetInteger(name)}";
            }
        }
        /// <summary>
        /// 飞行器id
        /// </summary>
        private string codename = "";
        [XmlIgnore]
        public string CodeName
        {
            get { return codename; }
            set { SetProperty(ref codename, value); }
        }
        /// <summary>
        /// 波段
        /// </summary>
        private int band = 0;
        /// <summary>
        /// Only Read_band writes this, from the reply values parsed by Gtrms_Interaction.
        /// </summary>
        [XmlIgnore]
        public int Band
        {
            get { return band; }
            set { SetProperty(ref band, value); }
        }
        /// <summary>
        /// 频道
        /// </summary>
        private int channel = 0;
        /// <summary>
        /// Only Read_band writes this, paired with Band.
        /// </summary>
        [XmlIgnore]
        public int Channel
        {
            get { return channel; }
            set { SetProperty(ref channel, value); }
        }
        /// <summary>
        /// ip地址
        /// </summary>
        private string ip = "192.168.1.1";
        [XmlElement(ElementName = "DroneIP")]
        public string Ip
        {
            get { return ip; }
            set
            {
                // A value without exactly four dot-separated parts is rejected before anything
                // changes. A null value makes Split throw NullReferenceException.
                string[] arr = value.Split('.');
                if (arr.Length != 4)
                {
                    throw new Exception("无效的IP地址");
                }
                try
                {
                    // UavID comes from the last two octets as third * 1000 + fourth, so an address
                    // ending in .3.25 gives 3025. A non-numeric octet makes int.Parse throw, and
                    // that exception is replaced by the same message as the part-count check.
                    UavID = int.Parse(arr[2]) * 1000 + int.Parse(arr[3]);
                }
                catch (Exception)
                {
                    throw new Exception("无效的IP地址");
                }
                // Reached only after both checks pass, so a rejected value leaves Ip and UavID
                // unchanged.
                SetProperty(ref ip, value);

            }
        }
        private int uavid = 0;
        /// <summary>
        /// Derived from Ip and not written to XML; nothing in this class reads it back.
        /// </summary>
        [XmlIgnore]
        public int UavID
        {
            get { return uavid; }
            set
            {
                SetProperty(ref uavid, value);
            }
        }
        private string uavCheck = "";
        /// <summary>
        /// Raw status text after the "uavCheck:" label in a received message. SetUavCheckInfo reads
        /// it for its token checks, and Heartbeat clears it.
        /// </summary>
        [XmlIgnore]
        public string UavCheck
        {
            get { return uavCheck; }
            set
            {
                SetProperty(ref uavCheck, value);
            }
        }

        private string uavCheckInfo = "";
        /// <summary>
        /// Display text that SetUavCheckInfo picks from HighTemperature and UavCheck; Heartbeat
        /// empties it.
        /// </summary>
        [XmlIgnore]
        public string UavCheckInfo
        {
            get { return uavCheckInfo; }
            set
            {
                SetProperty(ref uavCheckInfo, value);
            }
        }
        /// <summary>
        /// 电池电量
        /// </summary>
        private int battery = 0;
        /// <summary>
        /// Parsed as an integer from the "battery:" field of each string message. Heartbeat leaves
        /// it unchanged, so it keeps the last reported value after a disconnect.
        /// </summary>
        [XmlIgnore]
        public int Battery
        {
            get { return battery; }
            set { SetProperty(ref battery, value); }
        }
        private bool activated = true;
        /// <summary>
        /// Defaults to true. A message containing "activation is required" sets it false, any other
        /// string message sets it true, and Heartbeat restores true on timeout.
        /// </summary>
        [XmlIgnore]
        public bool Activated
        {
            get { return activated; }
            set { SetProperty(ref activated, value); }
        }
        private bool highTemperature = false;
        /// <summary>
        /// Set from each string message by the "high temperature warning" text; it outranks every
        /// UavCheck token in SetUavCheckInfo.
        /// </summary>
        [XmlIgnore]
        public bool HighTemperature
        {
            get { return highTemperature; }
            set { SetProperty(ref highTemperature, value); }
        }
        /// <summary>
        /// Written by Connect and Receiving and read by Heartbeat; this timestamp is the only link
        /// between the two loops.
        /// </summary>
        protected DateTime LastReceiveTime;
        /// <summary>
        /// Both background loops run while this is true; Connect sets it and Close clears it.
        /// </summary>
        protected bool IsInit = true;
        protected FlightModel() { }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ip">飞行器IP地址</param>
        public FlightModel(string ip)
        {
            // Goes through the Ip setter, so an invalid address throws here and no object is
            // returned.
            Ip = ip;
            // CreateDirectory does nothing if the folder already exists. The identify commands
            // name an Images\Identify folder as their output path.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Images\Identify\");
        }
        #endregion

        /// <summary>
        /// 比较飞行器
        /// </summary>
        /// <param name="other">飞行器</param>
        /// <returns>true|false</returns>
        public bool Equals(FlightModel other)
        {
            // Two drones are equal when both Ip and CodeName match. List<FlightModel>.Contains in
            // Gtrms_Interaction.AddFlight uses this to skip duplicates.
            if (this.Ip == other.Ip && this.CodeName == other.CodeName)
                return true;
            return false;
        }
        /// <summary>
        /// 连接
        /// </summary>
        public void Connect()
        {
            // Raised before the loops start, because each loop checks it on entry and would exit
            // at once if it were false.
            IsInit = true;
            // Restarts the five-second window from now. Otherwise a stale time left by an earlier
            // session could make Heartbeat report a disconnect straight away.
            LastReceiveTime = DateTime.Now;
            Heartbeat();
            Receiving();
            Gtrms_Sock.AddFlight(this);
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            IsInit = false;
            // Drops this IP's pending entries so the next Connect does not start from stale
            // messages.
            CustomQueue.WaitToReceiveQueue.Remove(this.Ip);
            Gtrms_Sock.RemoveFlight(this);
        }
        /// <summary>
        /// Result codes come from Gtrms_Interaction.WriteLineAsync: 1 on success, 0 on a failed or
        /// invalid reply, -3 on timeout, and -2 when the interpreter is busy, cannot be written to
        /// or throws.
        /// </summary>
        public async Task<int> SendAsync(string pythoncode)
        {
            return await Gtrms_Interaction.WriteLineAsync(pythoncode);
        }
        /// <summary>
        /// Hands the text to Gtrms_python and does not wait for a reply or return a result. The
        /// non-waitable paths below use it so they skip Gtrms_Interaction's one-command-at-a-time
        /// gate.
        /// </summary>
        public void Send(string pythoncode)
        {
           Gtrms_python.WriteLine(pythoncode);
        }

        /// <summary>
        /// Writes a three-line script, an import, a Flight assignment to the codename variable and
        /// the command, to tempPy\&lt;filename&gt;.py relative to the current directory. If writing
        /// fails, the error is logged and the path is still returned.
        /// </summary>
        private string GenerateCommandScript(string command, string filename)
        {
            string out_python_file = $@"tempPy\{filename}.py";
            try
            {
                StringBuilder sb = new StringBuilder();
                using (StreamWriter writer = File.CreateText(out_python_file))
                {
                    sb.AppendLine("from gtrms.fc import *");
                    sb.AppendLine($"{this.codename} = Flight(\"{this.Ip}\")");
                    sb.AppendLine(command);                  
                    writer.Write(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogHelper.LogError(ex.ToString());
            }
            return out_python_file;
        }
        /// <summary>
        /// 心跳
        /// </summary>
        public void Heartbeat()
        {
            // Polls every 10 ms in a long-running task until IsInit is cleared.
            Task.Factory.StartNew(() =>
            {
                while (IsInit)
                {
                    Thread.Sleep(10);
                    try
                    {
                        // Five or more seconds without a message counts as offline. The status
                        // fields go back to their defaults: Activated true, no high temperature,
                        // empty check text. Battery is left as it was.
                        if ((DateTime.Now - LastReceiveTime).TotalSeconds >= 5)
                        {
                            Connected = false;
                            Activated = true;
                            HighTemperature = false;
                            UavCheck = "";
                            UavCheckInfo = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }

            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// 接收
        /// </summary>
        public void Receiving()
        {
            Task.Factory.StartNew(() =>
            {
                while (IsInit)
                {
                    try
                    {
                        // Waits for this IP's queue and then takes one item. A null item is
                        // skipped without refreshing the connection.
                        CustomQueue.WaitToReceiveQueue.WaitOneDequeue(this.Ip);
                        var msgInfo = CustomQueue.WaitToReceiveQueue.Dequeue(this.Ip);
                        if (msgInfo == null)
                            continue;
                        // Any non-null message, of any type, marks the drone online and feeds
                        // Heartbeat's timeout. Only string messages go on to the parsing below.
                        this.Connected = true;
                        this.LastReceiveTime = DateTime.Now;
                        if (msgInfo is string)
                        {
                            string strInfo = msgInfo as string;
                            // Each message decides the flag again, so it clears as soon as a
                            // message arrives without the phrase.
                            if(strInfo.Contains("activation is required"))
                            {
                                this.Activated = false;
                            }
                            else
                            {
                                this.Activated = true;
                            }

                            if(strInfo.Contains("high temperature warning"))
                            {
                                this.HighTemperature = true;
                            }
                            else
                            {
                                this.HighTemperature = false;
                            }
                            // The message is a comma-separated list of labelled fields; for
                            // example "battery:87,uavCheck:READY_FLY" gives Battery 87 and
                            // UavCheck "READY_FLY". If a field is missing, First throws and the
                            // catch below logs it. Connected, Activated and HighTemperature have
                            // already been updated by then.
                            var infoList=strInfo.Split(',');
                            this.Battery = int.Parse(infoList.Where(msg => msg.Contains("battery:")).First().Replace("battery:", ""));
                            this.UavCheck = infoList.Where(msg => msg.Contains("uavCheck:")).First().Replace("uavCheck:", "").Trim();
                            // Runs after both HighTemperature and UavCheck hold this message's
                            // values, because it reads both.
                            SetUavCheckInfo();
                        }


                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The first matching rule wins: high temperature first, then the UavCheck tokens in the
        /// order written, so a status that contains several tokens shows only the earliest one. If
        /// nothing matches, UavCheckInfo keeps its previous text.
        /// </summary>
        private void SetUavCheckInfo()
        {
            if(this.HighTemperature)
            {
                this.UavCheckInfo = "高温";
                return;
            }
              
            if (this.UavCheck.Contains("INITALIZING"))
            {
                this.UavCheckInfo= "初始化";
                return;
            }  
            if (this.UavCheck.Contains("READY_FLY"))
            {
                this.UavCheckInfo = "自检通过";
                return;
            }
            if (this.UavCheck.Contains("HARDWARE_FAIL"))
            {
                this.UavCheckInfo = "硬件异常";
                return;
            }
            if (this.UavCheck.Contains("BARO_FAIL"))
            {
                this.UavCheckInfo = "气压异常";
                return;
            }
            if (this.UavCheck.Contains("IMU_FAIL"))
            {
                this.UavCheckInfo = "自检中";
                return;
            }
            if (this.UavCheck.Contains("COMPASS_FAIL"))
            {
                this.UavCheckInfo = "地磁异常";
                return;
            }
            if (this.UavCheck.Contains("UWB_FAIL"))
            {
                this.UavCheckInfo = "定位异常";
                return;
            }
            if (this.UavCheck.Contains("RANG_FAIL"))
            {
                this.UavCheckInfo = "红外异常";
                return;
            }
            if (this.UavCheck.Contains("GPS_GLICH"))
            {
                this.UavCheckInfo = "GPS异常";
                return;
            }
            if (this.UavCheck.Contains("BATT_FAIL"))
            {
                this.UavCheckInfo = "电量过低";
                return;
            }
        }


        /// <summary>
        /// Signals the drone by alternating its light for about five and a half seconds. The
        /// counter runs from 10 down to 0: even values (10, 8, … 2) show yellow, odd ones show
        /// blue, and 0 turns the light off, with 500 ms between steps. Every call is non-waitable,
        /// so it goes through Send. Cancelling makes Task.Delay throw, and the empty catch ends the
        /// method quietly, possibly with the light left on.
        /// </summary>
        public async Task Find(CancellationToken token)
        {
            try
            {
                int count = 10;
                while (count >= 0 && !token.IsCancellationRequested)
                {
                    if (count == 0)
                    {
                        await Light_off(false);

                    }
                    else if (count % 2 == 0)
                    {
                        await Light_on(Color.Yellow, false);

                    }
                    else
                    {
                        await Light_on(Color.Blue, false);

                    }
                    count--;
                    await Task.Delay(500, token);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The C# bool is formatted as True or False, which the script side reads as a boolean
        /// literal; every command below relies on this.
        /// </summary>
        public async Task<int> Arm(bool waitable = true)
        {
            string pythoncode = $"arm({this.CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Disarm(bool waitable = true)
        {
            string pythoncode = $"disarm({this.CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Force_disarm(bool waitable = true)
        {
            string pythoncode = $"force_disarm({this.CodeName}, {waitable})";
            // The non-waitable path names the drone with an inline Flight built from Ip instead of
            // the CodeName variable. It returns 0 without waiting for any reply.
            if (!waitable)
            {
                Send($"force_disarm(Flight(\"{this.Ip}\"), {waitable})");
                return 0;
            }
            return await this.SendAsync(pythoncode);
        }
        public async Task<int> Take_off(int height, bool waitable = true)
        {
            string pythoncode = $"take_off({this.CodeName}, {height}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Land(bool waitable = true)
        {
            string pythoncode = $"land({this.CodeName}, {waitable})";
            // Same split as Force_disarm: non-waitable landing goes out through Send with an
            // inline Flight and returns 0 at once.
            if (!waitable)
            {
                Send($"land(Flight(\"{this.Ip}\"), {waitable})");
                return 0;
            }           
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Set_h_vel(int velocity, int scalePercent = 100, bool waitable = true)
        {
            string pythoncode = $"set_h_vel({CodeName}, {velocity}, {scalePercent}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Set_v_vel(int velocity, bool waitable = true)
        {
            string pythoncode = $"set_v_vel({CodeName}, {velocity}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Set_angular_vel(int velocity, bool waitable = true)
        {
            string pythoncode = $"set_angular_vel({CodeName}, {velocity}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Move(int deltaX, int deltaY, int deltaZ, bool waitable = true)
        {
            string pythoncode = $"move({CodeName}, {deltaX}, {deltaY}, {deltaZ}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Move_dir(string direction, int distance, bool waitable = true)
        {
            // The direction is lowercased before matching, so "Front" works; any other value sends
            // nothing and returns -1.
            string dirType = direction.ToLower();
            if (dirType == "front")
            {
                String pythoncode = $"move_front({CodeName}, {distance}, {waitable})";

                return await this.SendAsync( pythoncode);
            }
            else if (dirType == "back")
            {
                String pythoncode = $"move_back({CodeName}, {distance}, {waitable})";
                return await this.SendAsync( pythoncode);
            }

            else if (dirType == "left")
            {
                String pythoncode = $"move_left({CodeName}, {distance}, {waitable})";
                return await this.SendAsync( pythoncode);
            }

            else if (dirType == "right")
            {
                String pythoncode = $"move_right({CodeName}, {distance}, {waitable})";
                return await this.SendAsync( pythoncode);
            }

            else if (dirType == "above")
            {
                String pythoncode = $"move_above({CodeName}, {distance}, {waitable})";
                return await this.SendAsync( pythoncode);
            }

            else if (dirType == "below")
            {
                String pythoncode = $"move_below({CodeName}, {distance}, {waitable})";
                return await this.SendAsync( pythoncode);
            }

            return -1;
        }
        public async Task<int> Move_cir(int radius, int angle, bool waitable = true)
        {
            string pythoncode = $"move_cir({CodeName}, {radius}, {angle}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Move_arc(int radius, int angle, bool waitable = true)
        {
            string pythoncode = $"move_arc({CodeName}, {radius}, {angle}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Yawed_base_nose(int angle, bool waitable = true)
        {
            string pythoncode = $"yawed_base_nose({CodeName}, {angle}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Arrive_alt(int alt, bool waitable = true)
        {
            string pythoncode = $"arrive_alt({CodeName}, {alt}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Read_alt(bool waitable = true)
        {
            string pythoncode = $"read_alt({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Read_qr(bool waitable = true)
        {
            string pythoncode = $"read_qr({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Read_battery(bool waitable = true)
        {
            string pythoncode = $"read_battery({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Read_color(bool waitable = true)
        {
            string pythoncode =$"read_color({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Tof_ranging(bool waitable = true)
        {
            string pythoncode = $"tof_ranging({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Take_photo(string direction, string name, bool waitable = true)
        {
            // "below" in any letter case is renamed "down"; other directions pass through
            // unchanged.
            if (direction.ToLower() == "below")
            {
                direction = "down";
            }
            // Each "\\\\" in this C# string becomes two backslashes in the sent text, which the
            // script's string literal reads as one. The path argument therefore arrives as
            // .\Images\.
            string pythoncode= $"take_photo({CodeName}, \"{direction}\", \"{name}\", \".\\\\Images\\\\\", {waitable})";
            return await this.SendAsync( pythoncode);

            
        }
        public async Task<int> Identify_colors_cv(string direction, bool waitable = true)
        {
            // Passes an empty name and the Images\Identify folder. On success the raw text after
            // "->" in the reply is stored in Gtrms_Interaction.ResultObj, not in ReplyPayload.
            var pythoncode = $"identify_colors_cv({this.CodeName}, \"{direction}\", \"\", \".\\\\Images\\\\Identify\\\\\", {waitable})";
            return  await this.SendAsync( pythoncode);
        }
        public async Task<int> Identify_color_cv(string direction, string strcolor, bool waitable = true)
        {
            string pythoncode = $"identify_color_cv({this.CodeName}, \"{direction}\", \"{strcolor}\", \"\", \".\\\\Images\\\\Identify\\\\\", {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Flip(string direction, bool waitable = true)
        {
            string pythoncode = $"flip({CodeName}, \"{direction}\", {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Clamp(int power, bool waitable = true)
        {
            string pythoncode = $"clamp({CodeName}, {power}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Clamp_angle(int angle, bool waitable = true)
        {
            string pythoncode = $"clamp_angle({CodeName}, {angle}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        /// <summary>
        /// on_off is inserted without quotes, so the caller must supply valid script text, for
        /// example a literal or a variable name.
        /// </summary>
        public async Task<int> Infrared(string on_off, bool waitable = true)
        {
            string pythoncode = $"infrared({CodeName}, {on_off}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Buzzer(string on_off, bool waitable = true)
        {
            string pythoncode = $"buzzer({CodeName}, {on_off}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Detect_qr(int id, int range, bool waitable = true)
        {
            string pythoncode = $"detect_qr({CodeName}, {id}, {range}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        /// <summary>
        /// Unlike Move_dir, this matches direction case-sensitively and has no up or down variants.
        /// Any other value returns -1 without sending.
        /// </summary>
        public async Task<int> Detect_qr_dir(string direction, int distance, int id, int range, bool waitable = true)
        {
            if (direction == "front")
            {
                string pythoncode = $"detect_qr_front({CodeName}, {distance}, {id}, {range}, {waitable})";
                return await this.SendAsync( pythoncode);
            }
            else if (direction == "back")
            {
                string pythoncode = $"detect_qr_back({CodeName}, {distance}, {id}, {range}, {waitable})";
                return await this.SendAsync( pythoncode);
            }
            else if (direction == "left")
            {
                string pythoncode = $"detect_qr_left({CodeName}, {distance}, {id}, {range}, {waitable})";
                return await this.SendAsync( pythoncode);
            }
            if (direction == "right")
            {
                string pythoncode = $"detect_qr_right({CodeName}, {distance}, {id}, {range}, {waitable})";
                return await this.SendAsync( pythoncode);
            }
            return -1;
        }
        public async Task<int> Detect_qr_triaxial(int deltaX, int deltaY, int deltaZ, int id, int range, bool waitable = true)
        {
            string pythoncode = $"detect_qr_triaxial({CodeName}, {deltaX}, {deltaY}, {deltaZ}, {id}, {range}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Light_on(Color color, bool waitable = true)
        {
            // The colour is written as a six-digit hexadecimal literal from its red, green and
            // blue bytes; Color.Yellow (255, 255, 0) becomes "FF-FF-00" from BitConverter and then
            // 0xFFFF00. Alpha is dropped.
            string strColor = "0x" + BitConverter.ToString(new byte[3] { color.R, color.G, color.B }).Replace("-", "");
            if (!waitable)
            {
                Send($"light_on(Flight(\"{this.Ip}\"), {strColor}, {waitable})");
                return 0;
            }
            string pythoncode = $"light_on({CodeName}, {strColor}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Light_flicker(Color color, int closetime, bool waitable = true)
        {
            string strColor = "0x" + BitConverter.ToString(new byte[3] { color.R, color.G, color.B }).Replace("-", "");
            string pythoncode = $"light_flicker({CodeName}, {strColor}, {closetime}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Light_breathing(Color color, bool waitable = true)
        {
            string strColor = "0x" + BitConverter.ToString(new byte[3] { color.R, color.G, color.B }).Replace("-", "");
            string pythoncode = $"light_breathing({CodeName}, {strColor}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> Light_off(bool waitable = true)
        {
            if (!waitable)
            {
                Send($"light_off(Flight(\"{this.Ip}\"), {waitable})");
                return 0;
            }
            string pythoncode = $"light_off({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);
        }
        public async Task<int> MarkerOn(bool waitable = true)
        {
            string pythoncode = $"marker_on({CodeName}, {waitable})";
            return await this.SendAsync( pythoncode);

        }
        public async Task<int> MarkerOff(bool waitable = true)
        {
            string pythoncode = $"marker_off({CodeName}, {waitable})";
            return await this.SendAsync(pythoncode);
        }
        public async Task<int> Read_band(bool waitable = true)
        {
            // Placeholder values are shown before the request goes out.
            Band = 1;
            Channel = 0;
            string pythoncode = $"read_band({CodeName}, {waitable})";
            var result= await this.SendAsync(pythoncode);
            // After the command returns, the values are copied from the shared
            // Gtrms_Interaction.ReplyPayload, which the output handler fills from a "wifi band:…,
            // channel:…" reply.
            await Task.Delay(100);
            Band = Gtrms_Interaction.ReplyPayload.Param1;
            Channel = Gtrms_Interaction.ReplyPayload.Param2;

            return result;
        }
        public async Task<int> Write_band(int band, int channel, bool waitable = true)
        {
            string pythoncode = $"write_band({CodeName}, {band}, {channel}, {waitable})";
            return await this.SendAsync(pythoncode);
        }

        /// <summary>
        /// Sends an activation request through Send and does not wait for a reply. The script
        /// redefines the CodeName variable and builds a payload whose state is rw and whose params
        /// are today's year, month and day. The :D format writes RegisterAddress.Activate as its
        /// integer value.
        /// </summary>
        public void Activate(int rw)
        {
            DateTime t = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{CodeName} = Flight(\"{this.Ip}\")");
            sb.AppendLine($"payload1 = zigbeePayload({RegisterAddress.Activate:D}, 1, flightPayload(state={rw}, param1={t.Year}, param2={t.Month}, param3={t.Day}))");
            sb.AppendLine($"client.send(zigbeePacket({CodeName}, payload1), waitable=False, funcInfo=\"activate({rw})\")");
            Send(sb.ToString());
        }
    }
}
