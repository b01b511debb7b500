/*
 * Holds two process-wide static flags, LOCKED and INSPECTING, both starting false.
 */
namespace Solbevio.Utilities
{
    public class CameraFocus
    {
        public static bool LOCKED = false;
        public static bool INSPECTING = false;
    }
}
