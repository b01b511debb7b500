using System;

namespace Solbevio.SO
{
    /// <summary>
    /// Flags over an int: all 32 bits are used, so no further tags fit without widening the
    /// underlying type.
    /// </summary>
    [Flags]
    public enum CardTag
    {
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
        /// 1 &lt;&lt; 31 sets the sign bit, so RockSlide is negative (int.MinValue) when cast to
        /// int.
        /// </summary>
        RockSlide = 1 << 31,
    }
}
