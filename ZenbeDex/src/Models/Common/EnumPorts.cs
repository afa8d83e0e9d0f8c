/*
 * TCP ports FlightClient connects to for command, script and upgrade traffic.
 */
namespace ZenbeDex.Models
{
    /// <summary>
    /// 通讯协议端口
    /// </summary>
    public enum EnumPorts : int
    {
        CommandPort = 10014,

        ScriptPort = 10034,

        UpgradePort = 10035
    }
}
