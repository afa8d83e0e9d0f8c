namespace ZenbeDex.Models
{
    public enum FlightMode : byte
    {
        // 武装模式：
        // 上锁: 0; 解锁：1
        Arm = 0x40, //OCT: 0100 0000
    }
}
