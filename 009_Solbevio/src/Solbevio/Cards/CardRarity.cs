/*
 * Card rarity tiers, stored with explicit integer values 0 through 3.
 */
namespace Solbevio.Cards
{
    public enum CardRarity
    {
        NORMAL = 0,
        FOIL = 1,
        SHINY = 2,
        GOLDEN = 3
    }
}
