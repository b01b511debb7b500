using Solbevio.Audio;

namespace Solbevio.SO
{
    public static class EnvironmentInfo
    {
        /// <summary>
        /// Corrupted variants exist only for wild environments. Hub, City and Soot ignore
        /// p_corrupted.
        /// </summary>
        public static MusicID GetEnvironmentMusic(Environment p_env, bool p_corrupted)
        {
            switch (p_env)
            {
                case Environment.Hub: return MusicID.menu_theme;
                case Environment.City: return MusicID.town;
                case Environment.Forest: return p_corrupted ? MusicID.corrupted_forest : MusicID.forest;
                case Environment.Mountain: return p_corrupted ? MusicID.corrupted_mountain : MusicID.mountain;
                case Environment.Desert: return p_corrupted ? MusicID.corrupted_desert : MusicID.desert;
                case Environment.Snow: return p_corrupted ? MusicID.corrupted_snow : MusicID.snow;
                case Environment.Island: return p_corrupted ? MusicID.corrupted_island : MusicID.island;
                case Environment.Plain: return p_corrupted ? MusicID.corrupted_plain : MusicID.plain;
                case Environment.Soot: return MusicID.corrupted_town;
                // Unlisted environments fall back to the town theme.
                default: return MusicID.town;
            }

        }
        public static AmbienceID GetEnvironmentAmbience(Environment p_env)
        {
            switch (p_env)
            {
                case Environment.Hub: return AmbienceID.hub;
                case Environment.City: return AmbienceID.town;
                case Environment.Forest: return AmbienceID.forest;
                case Environment.Mountain: return AmbienceID.mountain;
                case Environment.Desert: return AmbienceID.desert;
                case Environment.Snow: return AmbienceID.snow;
                case Environment.Island: return AmbienceID.island;
                case Environment.Plain: return AmbienceID.plain;
                case Environment.Soot: return AmbienceID.soot;
                // Unlisted environments return the enum's default value.
                default: return default;
            }

        }
    }
}
