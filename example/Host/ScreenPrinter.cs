// The host's part: prints what the screen shows: the UI texts that are visible and the cards and packs on each board,
// cards with their stacks. The game's types are read by name, so this builds while a part of the game is left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Example.Host
{
    public static class ScreenPrinter
    {
        private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Print(TextWriter p_out)
        {
            p_out.WriteLine("--- screen (" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ", t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + ") ---");
            foreach (GameObject l_root in SceneWiring.Roots())
            {
                PrintTexts(l_root.transform, p_out);
            }
            PrintBoards(p_out);
            PrintCamera(p_out);
            p_out.WriteLine("---");
        }

        // Where the main camera looks and how far it is zoomed out (its orthographic size), and the UI scale.
        private static void PrintCamera(TextWriter p_out)
        {
            Camera l_cam = Camera.main;
            if (l_cam != null)
            {
                Vector3 l_pos = l_cam.transform.position;
                p_out.WriteLine("camera at (" + l_pos.x.ToString("0.##", CultureInfo.InvariantCulture) + ", " + l_pos.y.ToString("0.##", CultureInfo.InvariantCulture)
                    + ") size " + l_cam.orthographicSize.ToString("0.##", CultureInfo.InvariantCulture));
            }
            // The screens' scale, where the player's UI scale setting has changed it.
            foreach (MonoBehaviour l_scale in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                if (l_scale.GetType().Name == "UserSetUIScale" && l_scale.transform.localScale.x != 1f)
                {
                    p_out.WriteLine("ui scale " + l_scale.transform.localScale.x.ToString("0.##", CultureInfo.InvariantCulture));
                }
            }
        }

        // Enabled texts with some text, in hierarchy order, but none under an inactive object, a CanvasGroup faded
        // out, a canvas turned off or a hidden window; a card's or a pack's own texts are printed with the boards.
        private static void PrintTexts(Transform p_transform, TextWriter p_out)
        {
            if (!p_transform.gameObject.activeInHierarchy)
            {
                return;
            }
            if (IsFaded(p_transform))
            {
                return;
            }
            if (IsOnBoard(p_transform) || IsHiddenWindow(p_transform))
            {
                return;
            }
            foreach (TMP_Text l_text in p_transform.GetComponents<TMP_Text>())
            {
                if (l_text.enabled && !string.IsNullOrEmpty(l_text.text))
                {
                    Selectable l_control = p_transform.GetComponentInParent<Selectable>();
                    string l_state = l_control != null && !l_control.IsInteractable() ? " [disabled]" : "";
                    // As the text draws it: through its preprocessor (a status keyword's tag becomes its name and icon).
                    string l_shown = l_text.textPreprocessor == null ? l_text.text : l_text.textPreprocessor.PreprocessText(l_text.text);
                    p_out.WriteLine(SceneWiring.PathOf(p_transform) + ": " + l_shown.Replace("\n", "\\n") + l_state);
                }
            }
            for (int i = 0; i < p_transform.childCount; i++)
            {
                PrintTexts(p_transform.GetChild(i), p_out);
            }
        }

        /// <summary>
        /// Whether the object is on screen: active, and neither it nor a parent is a faded-out CanvasGroup, a canvas
        /// turned off or a hidden window (the pointer reaches only such objects).
        /// </summary>
        public static bool IsShown(Transform p_transform)
        {
            if (!p_transform.gameObject.activeInHierarchy)
            {
                return false;
            }
            for (Transform l_t = p_transform; l_t != null; l_t = l_t.parent)
            {
                if (IsFaded(l_t) || IsHiddenWindow(l_t))
                {
                    return false;
                }
            }
            return true;
        }

        // A CanvasGroup faded out, or a canvas turned off (as the debug keys' F8 hides the screens), draws nothing.
        private static bool IsFaded(Transform p_transform)
        {
            CanvasGroup l_group = p_transform.GetComponent<CanvasGroup>();
            Canvas l_canvas = p_transform.GetComponent<Canvas>();
            return (l_group != null && l_group.alpha <= 0f) || (l_canvas != null && !l_canvas.enabled);
        }

        private static bool IsOnBoard(Transform p_transform)
        {
            Type l_card = Assets.FindType("Solbevio.Cards.Card");
            Type l_pack = Assets.FindType("Solbevio.Cards.Pack");
            return (l_card != null && p_transform.GetComponent(l_card) != null) || (l_pack != null && p_transform.GetComponent(l_pack) != null);
        }

        // A UIWindow keeps its shown state in IsActive (Show, Hide and ToggleWindow set it; OptionsUI clears it when
        // it closes through its own animation). Two windows don't use it: MenuUI is never opened as a window (the
        // menu is on screen while the flag stays false), and PreparationUI and KnockedOutUI show and hide only by playing their
        // enable/disable animations, so there the animation's state (entry: shown) is the window's state.
        private static bool IsHiddenWindow(Transform p_transform)
        {
            Type l_windowType = Assets.FindType("Solbevio.UI.UIWindow");
            Component l_window = l_windowType != null ? p_transform.GetComponent(l_windowType) : null;
            if (l_window == null)
            {
                return false;
            }
            switch (l_window.GetType().Name)
            {
                case "MenuUI":
                    return false;
                case "PreparationUI":
                case "KnockedOutUI":
                    object l_animations = Read(l_window, "EnableDisableAnimations");
                    return l_animations != null && !Equals(Read(l_animations, "Animating"), true) && Read(l_animations, "m_currentState")?.ToString() != "ENTRY";
                default:
                    return !Equals(Read(l_window, "IsActive"), true);
            }
        }

        // The cards (each stack once, from its head), the packs and the tent, by the board (root object) that holds them.
        private static void PrintBoards(TextWriter p_out)
        {
            Type l_cardType = Assets.FindType("Solbevio.Cards.Card");
            Type l_packType = Assets.FindType("Solbevio.Cards.Pack");
            Type l_tentType = Assets.FindType("Solbevio.Cards.Tent");
            SortedDictionary<string, List<string>> l_byBoard = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            foreach (Transform l_t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID))
            {
                Component l_card = l_cardType != null ? l_t.GetComponent(l_cardType) : null;
                Component l_pack = l_packType != null ? l_t.GetComponent(l_packType) : null;
                string l_line;
                if (l_card != null)
                {
                    // Only the head of each stack starts a line; the rest are listed in its stack.
                    if (Read(Read(l_card, "Stackable"), "Parent") is UnityEngine.Object l_parent && l_parent != null)
                    {
                        continue;
                    }
                    l_line = Describe(l_card) + At(l_t) + Stack(l_card, l_cardType);
                }
                else if (l_tentType != null && l_t.GetComponent(l_tentType) != null)
                {
                    l_line = l_t.name + " tent" + At(l_t);
                }
                else if (l_pack != null)
                {
                    string l_config = Read(l_pack, "PackDataConfig") is UnityEngine.Object l_c && l_c != null ? l_c.name : "?";
                    l_line = l_t.name + " pack " + l_config + " (" + Read(l_pack, "m_remainingCards") + " left)" + At(l_t);
                }
                else
                {
                    continue;
                }
                Transform l_root = l_t;
                while (l_root.parent != null)
                {
                    l_root = l_root.parent;
                }
                string l_board = l_root == l_t ? "(no board)" : l_root.name;
                if (!l_byBoard.TryGetValue(l_board, out List<string> l_lines))
                {
                    l_byBoard[l_board] = l_lines = new List<string>();
                }
                l_lines.Add(l_line);
            }
            foreach (KeyValuePair<string, List<string>> l_board in l_byBoard)
            {
                p_out.WriteLine("board " + l_board.Key + ":");
                foreach (string l_line in l_board.Value)
                {
                    p_out.WriteLine("  " + l_line);
                }
            }
        }

        private static string At(Transform p_transform) => " at (" + F(p_transform.position.x) + ", " + F(p_transform.position.y) + ")";

        // " stack: [<card>, ...]" for the cards stacked under a head, or "".
        private static string Stack(Component p_head, Type p_cardType)
        {
            List<string> l_stack = new List<string>();
            object l_child = Read(Read(p_head, "Stackable"), "Child");
            for (int l_guard = 0; l_child is Component l_c && l_c != null && l_guard < 100; l_guard++)
            {
                // The stack part sits on the card itself or on its "Drag" child.
                Component l_childCard = l_c.GetComponent(p_cardType);
                if (l_childCard == null && l_c.transform.parent != null)
                {
                    l_childCard = l_c.transform.parent.GetComponent(p_cardType);
                }
                l_stack.Add(l_childCard != null ? Describe(l_childCard) : l_c.name);
                l_child = Read(l_c, "Child");
            }
            return l_stack.Count > 0 ? " stack: [" + string.Join(", ", l_stack) + "]" : "";
        }

        // "<object name> <config name> \"<title>\""
        private static string Describe(Component p_card)
        {
            string l_config = Read(Read(p_card, "CardBehavior"), "Config") is UnityEngine.Object l_c && l_c != null ? l_c.name : "?";
            string l_title = (Read(Read(p_card, "Graphics"), "m_nameTMP") as TMP_Text)?.text;
            return p_card.name + " " + l_config + (string.IsNullOrEmpty(l_title) ? "" : " \"" + l_title + "\"") + Fighter(Read(p_card, "Fighter"));
        }

        // " (hp <health>/<max> atk <attack> lv <level> xp <xp>[ fighting][ KO][ <status effect>...])" for a creature
        // card, or "".
        private static string Fighter(object p_fighter)
        {
            if (!(p_fighter is Component l_fighter) || l_fighter == null)
            {
                return "";
            }
            string l_effects = "";
            if (Read(Read(l_fighter, "StatusEffectBehaviour"), "GetStatusEffects") is System.Collections.IEnumerable l_list)
            {
                foreach (object l_effect in l_list)
                {
                    l_effects += " " + Read(Read(l_effect, "Config"), "statusEffectType");
                }
            }
            return " (hp " + Read(l_fighter, "CurrentHealth") + "/" + Read(l_fighter, "CurrentMaxHealth") + " atk " + Read(l_fighter, "AttackPower")
                + " lv " + Read(l_fighter, "Level") + " xp " + Read(l_fighter, "CurrentXp") + (Read(l_fighter, "IsFighting") is true ? " fighting" : "")
                + (Read(l_fighter, "Unconscious") is true ? " KO" : "") + l_effects + ")";
        }

        // A property or field by name; null when the object or the member is missing.
        private static object Read(object p_target, string p_member)
        {
            if (p_target == null || (p_target is UnityEngine.Object l_obj && l_obj == null))
            {
                return null;
            }
            for (Type l_t = p_target.GetType(); l_t != null; l_t = l_t.BaseType)
            {
                PropertyInfo l_property = l_t.GetProperty(p_member, ANY | BindingFlags.DeclaredOnly);
                if (l_property != null && l_property.GetIndexParameters().Length == 0)
                {
                    try
                    {
                        return l_property.GetValue(p_target);
                    }
                    catch (TargetInvocationException)
                    {
                        return null;
                    }
                }
                FieldInfo l_field = l_t.GetField(p_member, ANY | BindingFlags.DeclaredOnly);
                if (l_field != null)
                {
                    return l_field.GetValue(p_target);
                }
            }
            return null;
        }

        private static string F(float p_value) => p_value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
