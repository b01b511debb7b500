// Stand-in for the Unity engine (the old Input class): not Unity's code; reads the Input System stand-in's keyboard and mouse.
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>The mouse's position on the screen; a locked cursor stays at the screen's centre.</summary>
        public static Vector3 mousePosition
        {
            get
            {
                if (Cursor.lockState == CursorLockMode.Locked) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                Vector2 l_position = Mouse.current != null ? Mouse.current.position.ReadValue() : new Vector2(0f, 0f);
                return new Vector3(l_position.x, l_position.y, 0f);
            }
        }

        public static bool anyKeyDown =>
            (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
            || GetMouseButtonDown(0) || GetMouseButtonDown(1) || GetMouseButtonDown(2);

        public static bool GetKeyDown(KeyCode p_key) => KeyButton(p_key)?.wasPressedThisFrame ?? false;

        public static bool GetMouseButtonDown(int p_button) => MouseButton(p_button)?.wasPressedThisFrame ?? false;

        public static bool GetMouseButtonUp(int p_button) => MouseButton(p_button)?.wasReleasedThisFrame ?? false;

        private static ButtonControl MouseButton(int p_button)
        {
            Mouse l_mouse = Mouse.current;
            if (l_mouse == null) return null;
            switch (p_button)
            {
                case 0: return l_mouse.leftButton;
                case 1: return l_mouse.rightButton;
                case 2: return l_mouse.middleButton;
                default: return null;
            }
        }

        /// <summary>The keyboard key (or mouse button for Mouse0-2) of a KeyCode, by name: Alpha1 is "1", Return is "enter", LeftControl is "leftCtrl".</summary>
        private static ButtonControl KeyButton(KeyCode p_key)
        {
            string l_name = p_key.ToString();
            if (l_name.StartsWith("Mouse") && int.TryParse(l_name.Substring(5), out int l_button)) return MouseButton(l_button);
            if (Keyboard.current == null || p_key == KeyCode.None) return null;
            if (l_name.StartsWith("Alpha")) l_name = l_name.Substring(5);
            else if (l_name.StartsWith("Keypad")) l_name = "numpad" + l_name.Substring(6);
            else if (l_name == "Return") l_name = "enter";
            else if (l_name == "BackQuote") l_name = "backquote";
            else if (l_name.EndsWith("Control")) l_name = l_name.Replace("Control", "Ctrl");
            l_name = char.ToLowerInvariant(l_name[0]) + l_name.Substring(1);
            return Keyboard.current.TryGetChildControl(l_name) as ButtonControl;
        }
    }
}
