/*
 * Holds two process-wide static flags, HELD_DRAGGABLE and HELD_SOLBEVIO, both starting false.
 */
namespace Solbevio.Utilities
{
    public class HeldDraggableGlobal
    {
        public static bool HELD_DRAGGABLE = false;
        public static bool HELD_SOLBEVIO = false;
    }
}
