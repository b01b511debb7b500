/*
 * Names ability slots: two active, two passive, plus NONE and SOOT.
 */
namespace Solbevio.Cards
{
    public enum AbilitySlot
    {
        NONE,
        ACTIVE_1,
        ACTIVE_2,
        PASSIVE_1,
        PASSIVE_2,
        SOOT
    }
}
