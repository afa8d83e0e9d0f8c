/*
 * Byte status code marking the low-battery flight state.
 */
namespace ZenbeDex.Models
{
    public enum FlightStatus : byte
    {
        Low_battery = 0x10
    }
}
