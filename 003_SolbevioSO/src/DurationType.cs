/*
 * Duration kinds: NONE at zero, a span in SECONDS, or WHILE_TRIGGERED.
 */
namespace Solbevio.SO
{
    public enum DurationType
    {
        NONE,
        SECONDS,
        WHILE_TRIGGERED,      
    }
}
