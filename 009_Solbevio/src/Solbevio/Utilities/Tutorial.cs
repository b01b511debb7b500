/*
 * Holds five process-wide static flags, all starting false, shared by any code that reads them.
 */
namespace Solbevio.Utilities
{
    public class Tutorial
    {
        public static bool DISPLAYING = false;
        public static bool SKIPPED = false;
        public static bool IN_INTRO = false;
        public static bool ANIMATING_HIGHLIGHT = false;
        public static bool GAMEPAD_TUTORIAL = false;
    }
}
