/*
 * The two parts of a game day, as DayNightCycle reports them.
 */
namespace Solbevio.GameMechanics
{
    public enum DayNightCycleState
    {
        Day,
        Night
    }
}
