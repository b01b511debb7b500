/*
 * Bit-flag set of card categories stored in a long, so one card can carry many tags. A test such
 * as (tags & CardTag.Egg) != 0 checks for one of them.
 */
using System;

namespace Solbevio.SO
{
    /// <summary>
    /// Flags over a long: the first 32 bits hold the original tags, the tags after RockSlide use
    /// the upper bits.
    /// </summary>
    [Flags]
    public enum CardTag : long
    {
        /// <summary>
        /// None is zero, so an untagged card equals CardTag.None, and HasFlag(CardTag.None) is true
        /// for any value.
        /// </summary>
        None = 0,
        Trainer = 1 << 0,
        Solbevio = 1 << 1,
        WildSolbevio = 1 << 2,
        Building = 1 << 3,
        Blueprint = 1 << 4,
        CaptureDevice = 1 << 5,
        ResourceMine = 1 << 6,
        Resource = 1 << 7,
        Item = 1 << 8,
        Route = 1 << 9,
        TrainerOpponent = 1 << 10,
        Gym = 1 << 11,
        Equipment = 1 << 12,
        Money = 1 << 13,
        House = 1 << 14,
        Professor = 1 << 15,
        NPC = 1 << 16,
        Badge = 1 << 17,
        Mission = 1 << 18,
        Legendary = 1 << 19,
        OdemTotem = 1 << 20,
        SootSpawner = 1 << 21,
        SootRift = 1 << 22,
        GreatOdemTotem = 1 << 23,
        Egg = 1 << 24,
        Boat = 1 << 25,
        CrewMember = 1 << 26,
        Assistant = 1 << 27,
        Trader = 1 << 28,
        CardStorage = 1 << 29,
        Radio = 1 << 30,
        /// <summary>
        /// The 1L literal is required from bit 31 upward: int 1 &lt;&lt; 31 is negative, and
        /// widening it to long would set every upper bit as well.
        /// </summary>
        RockSlide = 1L << 31,
        Player = 1L << 32,
        Portable = 1L << 33,
        Player_Overworld = 1L << 34,
        Cigogne = 1L << 35,
        StackBadge = 1L << 36,
        SootBreaker = 1L << 37,
        Berry = 1L << 38,
        Food = 1L << 39,
        Consumable = 1L << 40,
        Structure = 1L << 41,
        Plant = 1L << 42,
        Catalyst = 1L << 43,
        NotUsableInBattle = 1L << 44,
        StackMember = 1L << 45,
        TreasureMap = 1L << 46,
        MapStack = 1L << 47,
        /// <summary>
        /// Bit 48 has no member, so Hospital sits at 1L &lt;&lt; 49.
        /// </summary>
        Hospital = 1L << 49,
        EggRecipeIngredient = 1L << 50,
        AutomaticTerrainIncrease = 1L << 51,
    }
}
