/*
 * Defines the numeric identifiers for music tracks, ambience beds, card sound sequences and mixer
 * snapshots, so other audio code can pick a sound by value. Every enum gives NONE the value 0,
 * which is also the value an unassigned field of any of these types holds.
 */
namespace Solbevio.Audio
{
    public enum MusicID
    {
        /// <summary>
        /// Each value is written out explicitly, so a stored or serialized number keeps naming the
        /// same entry when members are added; for example, TOWN took the next free number, 20,
        /// instead of a slot beside related names.
        /// </summary>
        NONE                = 0,
        TITLE               = 1,
        HUB                 = 2,
        ROUTE_FOREST        = 3,
        ROUTE_MOUNTAIN      = 4,
        ROUTE_DESERT        = 5,
        ROUTE_ISLAND        = 6,
        GYM_BATTLE          = 7,
        ROUTE_SNOW          = 8,
        ROUTE_THUNDER       = 9,
        SOOT_RIFT           = 10,
        SOOT_FOREST         = 11,
        SOOT_MOUNTAIN       = 12,
        SOOT_DESERT         = 13,
        SOOT_ISLAND         = 14,
        SOOT_SNOW           = 15,
        SOOT_THUNDER        = 16,
        CREDITS             = 17,
        CREDITS_END_SCREEN  = 18,
        STACKA_BATTLE       = 19,
        TOWN                = 20,
        COMBAT_PICK_BATTLE  = 21,
    }

    public enum AmbienceID
    {
        NONE                = 0,
        FOREST              = 1,
        DESERT              = 2,
        CITY                = 3,
        SNOW                = 4,
        MOUNTAINS           = 5,
        HUB                 = 6,
        ISLAND              = 7,
        THUNDER_PLAINS      = 8,
        RAIN                = 9,
        SOOT_RIFT           = 10,
    }

    public enum CardAudioID
    {
        NONE                                   = 0,
        CAPTURE_STANDARD                       = 1,
        CAPTURE_SEQUENCE                       = 2,
        KNOCKOUT_SEQUENCE                      = 3, 
        KNOCKOUT_SEQUENCE_PLAYER               = 4, 
        RADIO_NOTIF                            = 5,
        KNOCKOUT_SEQUENCE_PLAYER_SLOW_MOTION   = 6,
        SLEEP                                  = 7,
        TEMPER_LOOP                            = 8,
    }

    public enum SnapshotID
    {
        /// <summary>
        /// With NONE as the only member, a SnapshotID holds 0 unless a cast produces some other
        /// number.
        /// </summary>
        NONE = 0
    }
}
