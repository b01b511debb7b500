/*
 * Holds one process-wide static int, SOOT_LEVEL, which starts at -1.
 */
namespace Solbevio.Utilities
{
    public class SootValues
    {
        public static int SOOT_LEVEL = -1;
    }
}
