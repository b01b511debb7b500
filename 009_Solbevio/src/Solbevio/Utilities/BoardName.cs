/*
 * Identifies a board as HUB, A or B, implicitly numbered 0 to 2.
 */
namespace Solbevio.Utilities
{
    public enum BoardName
    {
        HUB,
        A,
        B
    }
}
