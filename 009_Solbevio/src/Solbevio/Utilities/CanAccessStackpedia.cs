/*
 * Holds one process-wide static flag, CAN_ACCESS, which starts true.
 */
namespace Solbevio.Utilities
{
    public class CanAccessStackpedia
    {
        public static bool CAN_ACCESS = true;
    }
}
