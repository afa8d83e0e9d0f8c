/*
 * Counter origin flags: DongleSend sets bit 15, UavSend sets none.
 */
namespace ZenbeDex.Models
{
    public enum TCounterType : int
    {
        UavSend = 0x0,

        DongleSend = 0x8000
    }
}
