/*
 * Defines constant key strings for stored PlayerPrefs settings.
 */
namespace Solbevio.Utilities
{
    public class PlayerPrefsKeys
    {
        public const string MUSIC_VOLUME_KEY = "MUSIC_VOLUME_KEY";
        public const string SFX_VOLUME_KEY = "SFX_VOLUME_KEY";
        public const string VSYNC_KEY = "VSYNC_KEY";
        /// <summary>
        /// The stored key ends in _KEY though the constant name does not; changing either string
        /// would leave values saved under the old key unread.
        /// </summary>
        public const string UI_SCALE = "UI_SCALE_KEY";
        public const string CAMERA_SPEED = "CAMERA_SPEED";
        public const string NIGHT_VISIBILITY = "NIGHT_VISIBILITY";
        public const string FONT_TYPE = "FONT_TYPE";
        public const string CLICK_TO_DRAG = "CLICK_TO_DRAG";
        public const string RESOLUTION = "RESOLUTION";
        public const string FULLSCREE_MODE = "FULLSCREE_MODE";
    }
}
