/*
 * Holds the two integer parameters carried by a command reply.
 */
namespace ZenbeDex.Models
{
    /// <summary>
    /// 命令回复的数据
    /// </summary>
    public class ReplyPayload
    {
        public int Param1 { get; set; }

        public int Param2 { get; set; }
    }
}
