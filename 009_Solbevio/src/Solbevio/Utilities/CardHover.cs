/*
 * Holds two process-wide static flags, BLOCKED and CLICK_TO_DRAG, both starting false.
 */
namespace Solbevio.Utilities
{
    public class CardHover
    {
        public static bool BLOCKED = false;
        public static bool CLICK_TO_DRAG = false;
    }
}
