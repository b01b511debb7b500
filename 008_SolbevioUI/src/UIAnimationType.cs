/*
 * Tells an animation whether it plays as an entry or a leave.
 */
namespace Solbevio.UI
{
    public enum UIAnimationType
    {
        ENTRY,
        LEAVE
    }
}
