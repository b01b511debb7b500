/*
 * Ways a tutorial step can end: NONE at zero, or FINISH_SOLBEVIO_CHOICE.
 */
namespace Solbevio.SO
{
    public enum TutorialEndCondition
    {
        NONE,
        FINISH_SOLBEVIO_CHOICE,
    }
}
