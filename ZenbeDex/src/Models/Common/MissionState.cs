/*
 * Mission states held statically by GlobalProjectConfig: free, stop requested, executing.
 */
namespace ZenbeDex.Models
{
    public enum MissionState
    {
        Free,

        RequestStop,

        Executing
    }
}
