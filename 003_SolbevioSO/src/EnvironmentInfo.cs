/*
 * Maps an environment to the music and ambience that play there. For the six route environments,
 * the music depends on the corrupted flag, which picks the soot variant when set; Hub, City and
 * Soot ignore the flag. Ambience has no corrupted variant.
 */
using Solbevio.Audio;

namespace Solbevio.SO
{
    public static class EnvironmentInfo
    {
        public static MusicID GetEnvironmentMusic(Environment p_env, bool p_corrupted)
        {
            switch (p_env)
            {
                case Environment.Hub: return MusicID.HUB;
                case Environment.City: return MusicID.TOWN;
                case Environment.Forest: return p_corrupted ? MusicID.SOOT_FOREST : MusicID.ROUTE_FOREST;
                case Environment.Mountain: return p_corrupted ? MusicID.SOOT_MOUNTAIN : MusicID.ROUTE_MOUNTAIN;
                case Environment.Desert: return p_corrupted ? MusicID.SOOT_DESERT : MusicID.ROUTE_DESERT;
                case Environment.Snow: return p_corrupted ? MusicID.SOOT_SNOW : MusicID.ROUTE_SNOW;
                case Environment.Island: return p_corrupted ? MusicID.SOOT_ISLAND : MusicID.ROUTE_ISLAND;
                // Plain maps to the thunder cues.
                case Environment.Plain: return p_corrupted ? MusicID.SOOT_THUNDER : MusicID.ROUTE_THUNDER;
                case Environment.Soot: return MusicID.SOOT_RIFT;
                // Any environment not listed above falls back to the town music.
                default: return MusicID.TOWN;
            }

        }
        public static AmbienceID GetEnvironmentAmbience(Environment p_env)
        {
            switch (p_env)
            {
                case Environment.Hub: return AmbienceID.HUB;
                case Environment.City: return AmbienceID.CITY;
                case Environment.Forest: return AmbienceID.FOREST;
                case Environment.Mountain: return AmbienceID.MOUNTAINS;
                case Environment.Desert: return AmbienceID.DESERT;
                case Environment.Snow: return AmbienceID.SNOW;
                case Environment.Island: return AmbienceID.ISLAND;
                case Environment.Plain: return AmbienceID.THUNDER_PLAINS;
                case Environment.Soot: return AmbienceID.SOOT_RIFT;
                // An unlisted environment gives default(AmbienceID), the enum's zero value, rather
                // than a named fallback.
                default: return default;
            }

        }
    }
}
