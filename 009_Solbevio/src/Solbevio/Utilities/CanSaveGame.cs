/*
 * Holds one process-wide static flag, CAN_SAVE, which starts true.
 */
namespace Solbevio.Utilities
{
    public class CanSaveGame
    {
        public static bool CAN_SAVE = true;
    }
}
