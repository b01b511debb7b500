/*
 * Holds four process-wide static blocking flags, all false at start, that any code may read or
 * set.
 */
namespace Solbevio.Utilities
{
    public class CanOpenUIWindow
    {
        public static bool STACK_PC_BLOCKED = false;
        public static bool RECIPES_BLOCKED = false;
        public static bool STORE_BLOCKED = false;
        public static bool BACKPACK_BLOCKED = false;
    }
}
