/*
 * Distinguishes adding an aircraft from editing an existing one.
 */
namespace ZenbeDex.Models
{
    public enum FlightsOptions
    {
        Add,

        Edit
    }
}
