/*
 * Aircraft types, stored as the project's DeviceType element.
 */
namespace ZenbeDex.Models
{
    public enum FlightType
    {
        F650
    }
}
