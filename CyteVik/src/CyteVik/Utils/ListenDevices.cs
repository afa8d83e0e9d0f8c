/*
 * Declares two plain structs, each holding three unsigned 32-bit fields for size, device type and
 * a reserved value, in sequential order.
 */
namespace CyteVik.Utils
{
    public struct DEV_BROADCAST_HDR
    {
        public uint dbch_size;
        public uint dbch_devicetype;
        public uint dbch_reserved;
    }
    public struct DEV_BROADCAST_PORT_Fixed
    {
        public uint dbcp_size;
        public uint dbcp_devicetype;
        public uint dbcp_reserved;
    }
}
