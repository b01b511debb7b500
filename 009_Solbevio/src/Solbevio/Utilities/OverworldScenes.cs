/*
 * Static holders for shared overworld state: menu, map, exploration and rift flags, tent, main
 * camera, grid, input mode and credits. Any code reads and writes them directly, and they carry no
 * logic of their own.
 */
namespace Solbevio.Utilities
{
    public static class IsMenuOpen
    {
        public static bool MENU_OPEN;
    }
    public static class IsMapOpen
    {
        public static bool MAP_OPEN;
    }

    public static class IsExploring
    {
        public static bool CORRUPTED;
        public static bool SOOT_RIFT;
        public static bool SOOT_RIFT_DEFAULT;
        public static bool EXPLORING;
        public static bool PURIFICATION_STARTED;
        public static bool ENTERING_RIFT;
        public static bool LEAVING_RIFT;
    }

    public static class IsTentCreated
    {
        public static bool TENT_CREATED;
    }

    public static class MainCamera
    {
        /// <summary>
        /// Null until some code assigns it.
        /// </summary>
        public static UnityEngine.Camera CAMERA;
        public static bool TRANSITION_ANIMATING;
    }

    public static class IsGridEnable
    {
        public static bool IS_GRID_ENABLE;

        /// <summary>
        /// GRID_SIZE is 0 until set.
        /// </summary>
        public static float GRID_SIZE;
    }

    public static class InputModeGlobal
    {
        public enum InputMode
        {
            NONE,
            GAMEPAD,
            KEYBOARD_MOUSE,
            TUTORIAL
        }
        /// <summary>
        /// Starts as NONE, the enum's first value, until assigned.
        /// </summary>
        public static InputMode CURRENT_INPUT_MODE;
    }

    public static class CreditValues
    {
        public static bool FROM_MENU;
    }
}
