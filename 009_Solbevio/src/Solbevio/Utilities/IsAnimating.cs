/*
 * Static animation-state flags that any code can read or set.
 */
namespace Solbevio.Utilities
{
    public static class IsAnimating
    {
        public static bool IS_ANIMATING;
        public static bool IS_ANIMATING_CAPTURE;
    }
}
