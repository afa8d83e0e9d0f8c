/*
 * Read/write flags; Write sets the top bit of a 16-bit word.
 */
namespace ZenbeDex.Models
{
    /// <summary>
    /// 读写控制
    /// </summary>
    public enum FlightRW : ushort
    {
        Write = 0x8000,

        Read = 0x000
    }
}
