/*
 * Holds one shared three-byte command array, created once by the static constructor before first
 * use.
 */
namespace CuPrinterStatusMonitorService
{
    public static class Commands
    {
        public static byte[] Cmd_CommandGetSTATUS;

        static Commands()
        {
            Cmd_CommandGetSTATUS = new byte[3] { 0x10, 0x04, 0x14 };
        }
    }
}
