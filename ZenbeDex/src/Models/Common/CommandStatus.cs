/*
 * Byte-sized codes for command states: none, failed, success, received, finished.
 */
namespace ZenbeDex.Models
{
    public enum CommandStatus : byte
    {
        None = 0x00,

        Failed = 0xAA,

        Success = 0x55,

        Received = 0x66,

        Finished = 0xEE
    }

}
