/*
 * Enumerates tutorial window kinds, with NONE as zero and thus the default.
 */
namespace Solbevio.SO
{
    public enum TutorialWindowType
    {
        NONE,
        POP_UP,
        DIALOG,
    }
}
