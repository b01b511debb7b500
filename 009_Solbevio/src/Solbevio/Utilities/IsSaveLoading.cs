/*
 * Static flags for game-loaded and saving state, shared by all code.
 */
namespace Solbevio.Utilities
{
    public static class IsSaveLoading
    {
        public static bool IS_GAME_LOADED;
        public static bool IS_GAME_SAVING;
    }
}
