// The host's part: prints what the screen shows: the UI texts that are visible and the cards on each board with
// their stacks. Cards are read through the game's Card/Stackable API by name, so this builds while Card is left out.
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
            PrintCards(p_out);
            p_out.WriteLine("---");
        }

        // Texts active in the hierarchy with some text, not under a CanvasGroup faded out, in hierarchy order.
        private static void PrintTexts(Transform p_transform, TextWriter p_out)
        {
            if (!p_transform.gameObject.activeInHierarchy)
            {
                return;
            }
            CanvasGroup l_group = p_transform.GetComponent<CanvasGroup>();
            if (l_group != null && l_group.alpha <= 0f)
            {
                return;
            }
            // A card's own texts are printed with the cards.
            Type l_cardType = Assets.FindType("Solbevio.Cards.Card");
            if (l_cardType != null && p_transform.GetComponent(l_cardType) != null)
            {
                return;
            }
            foreach (TMP_Text l_text in p_transform.GetComponents<TMP_Text>())
            {
                if (l_text.enabled && !string.IsNullOrEmpty(l_text.text))
                {
                    Selectable l_control = p_transform.GetComponentInParent<Selectable>();
                    string l_state = l_control != null && !l_control.IsInteractable() ? " [disabled]" : "";
                    p_out.WriteLine(SceneWiring.PathOf(p_transform) + ": " + l_text.text.Replace("\n", "\\n") + l_state);
                }
            }
            for (int i = 0; i < p_transform.childCount; i++)
            {
                PrintTexts(p_transform.GetChild(i), p_out);
            }
        }

        private static void PrintCards(TextWriter p_out)
        {
            Type l_cardType = Assets.FindType("Solbevio.Cards.Card");
            if (l_cardType == null)
            {
                return;
            }
            SortedDictionary<string, List<Component>> l_byBoard = new SortedDictionary<string, List<Component>>(StringComparer.Ordinal);
            foreach (Transform l_t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID))
            {
                Component l_card = l_t.GetComponent(l_cardType);
                if (l_card == null)
                {
                    continue;
                }
                // Only the head of each stack starts a line; the rest are listed in its stack.
                object l_stackable = Read(l_card, "Stackable");
                if (Read(l_stackable, "Parent") is UnityEngine.Object l_parent && l_parent != null)
                {
                    continue;
                }
                Transform l_root = l_t;
                while (l_root.parent != null)
                {
                    l_root = l_root.parent;
                }
                string l_board = l_root == l_t ? "(no board)" : l_root.name;
                if (!l_byBoard.TryGetValue(l_board, out List<Component> l_list))
                {
                    l_byBoard[l_board] = l_list = new List<Component>();
                }
                l_list.Add(l_card);
            }
            foreach (KeyValuePair<string, List<Component>> l_board in l_byBoard)
            {
                p_out.WriteLine("board " + l_board.Key + ":");
                foreach (Component l_card in l_board.Value)
                {
                    Vector3 l_pos = l_card.transform.position;
                    string l_line = "  " + Describe(l_card) + " at (" + F(l_pos.x) + ", " + F(l_pos.y) + ")";
                    List<string> l_stack = new List<string>();
                    object l_child = Read(Read(l_card, "Stackable"), "Child");
                    for (int l_guard = 0; l_child is Component l_c && l_c != null && l_guard < 100; l_guard++)
                    {
                        Component l_childCard = l_c.GetComponent(l_cardType);
                        l_stack.Add(l_childCard != null ? Describe(l_childCard) : l_c.name);
                        l_child = Read(l_c, "Child");
                    }
                    if (l_stack.Count > 0)
                    {
                        l_line += " stack: [" + string.Join(", ", l_stack) + "]";
                    }
                    p_out.WriteLine(l_line);
                }
            }
        }

        // "<object name> <config name> \"<title>\""
        private static string Describe(Component p_card)
        {
            string l_config = Read(Read(p_card, "CardBehavior"), "Config") is UnityEngine.Object l_c && l_c != null ? l_c.name : "?";
            string l_title = (Read(Read(p_card, "Graphics"), "m_nameTMP") as TMP_Text)?.text;
            return p_card.name + " " + l_config + (string.IsNullOrEmpty(l_title) ? "" : " \"" + l_title + "\"");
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
