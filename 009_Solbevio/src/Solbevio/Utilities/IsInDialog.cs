/*
 * Holds one process-wide static flag, IN_DIALOG, which starts false.
 */
namespace Solbevio.Utilities
{
    public class IsInDialog
    {
        public static bool IN_DIALOG = false;
    }
}
