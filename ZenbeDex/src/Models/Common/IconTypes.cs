/*
 * Icon kinds that IconTypeToPackIconConverter maps to pack icons.
 */
namespace ZenbeDex.Models
{
    public enum IconTypes
    {
        Information,

        Question,

        Check,

        Error,

        AddFlight,

        EditFlight,

        RemoveFlight
    }
}
