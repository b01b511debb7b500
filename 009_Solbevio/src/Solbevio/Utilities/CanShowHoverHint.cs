/*
 * Holds one process-wide static flag, BLOCKED, which starts false.
 */
namespace Solbevio.Utilities
{
    public class CanShowHoverHint
    {
        public static bool BLOCKED = false;
    }
}
