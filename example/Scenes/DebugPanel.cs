// The host's part: the Game scene's debug tools, as the scene's inspector sets them: the debug panel (DebugPanelUI:
// F1 spawn lists with their tabs, rows, toggles and tooltip, F2 achievements log) and DebugManager's keys. Debug mode
// (GameManager.m_debugMode and DebugPanelUI.m_activeDebug) is off unless SOLBEVIO_DEBUG is set to 1.
using System;
using System.Collections.Generic;
using Solbevio.Example.Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.Example.Scenes
{
    public static class DebugPanel
    {
        /// <summary>
        /// The host setting that turns the scene's debug mode on, as its inspector would.
        /// </summary>
        public const string SETTING = "SOLBEVIO_DEBUG";

        public static bool DebugMode => Environment.GetEnvironmentVariable(SETTING) == "1";

        public static void Build(Transform p_canvas)
        {
            SceneWiring.Set(GameScene.Part("GameManager"), "m_debugMode", DebugMode);
            Keys(GameScene.Part("DebugManager"));

            GameObject l_go = SceneWiring.Child("DebugPanelUI", p_canvas);
            Component l_panel = SceneWiring.Add(l_go, "Solbevio.DebugTools.DebugPanelUI");
            SceneWiring.Set(l_panel, "m_activeDebug", DebugMode);

            GameObject l_debugPanel = SceneWiring.Child("DebugPanel", l_go.transform);
            GameObject l_f1 = SceneWiring.Child("PanelF1", l_debugPanel.transform);
            GameObject l_achievements = SceneWiring.Child("PanelAchievements", l_debugPanel.transform);
            SceneWiring.Set(l_panel, "m_debugPanel", l_debugPanel);
            SceneWiring.Set(l_panel, "m_panelF1", l_f1);
            SceneWiring.Set(l_panel, "m_panelAchievements", l_achievements);

            foreach (string l_tab in new[] { "Card", "Route", "Recipe" })
            {
                Button l_button = MenuScene.NewButton(l_f1.transform, l_tab + "Tab", out TextMeshProUGUI l_text);
                l_text.text = l_tab + "s";
                SceneWiring.Set(l_panel, "m_" + l_tab.ToLowerInvariant() + "Tab", l_button);
            }
            foreach (string l_toggle in new[] { "Foil", "Shiny", "Friendly", "Soot", "Golden" })
            {
                GameObject l_toggleGo = SceneWiring.Child(l_toggle + "Toggle", l_f1.transform);
                SceneWiring.Set(l_panel, "m_" + l_toggle.ToLowerInvariant() + "Toggle", l_toggleGo.AddComponent<Toggle>());
                MenuScene.NewText(l_toggleGo.transform, "Label", l_toggle);
            }
            foreach (string l_spawn in new[] { "Money", "Coupon", "Essence" })
            {
                SceneWiring.Set(l_panel, "m_spawn" + l_spawn, Row(l_f1.transform, "Spawn" + l_spawn));
            }
            GameObject l_list = SceneWiring.Child("Options", l_f1.transform);
            SceneWiring.Set(l_panel, "m_optionsPool", new List<DebugOptionUI> { Row(l_list.transform, "Option") });

            MenuScene.NewText(l_achievements.transform, "Title", "Achievements");
            SceneWiring.Set(l_panel, "m_achievementsText", MenuScene.NewText(l_achievements.transform, "AchievementsText", ""));
            TextMeshProUGUI l_tooltip = MenuScene.NewText(l_debugPanel.transform, "Tooltip", "");
            l_tooltip.gameObject.SetActive(false);
            SceneWiring.Set(l_panel, "m_tootltip", l_tooltip);
            l_debugPanel.SetActive(false);

            GameData.Ref(l_panel, "m_consumablesRecipesCatalogue", "RCT_Consumables");
            GameData.Ref(l_panel, "m_plantingRecipesCatalogue", "RCT_Planting");
            GameData.Ref(l_panel, "m_resourcesRecipesCatalogue", "RCT_Resources");
            GameData.Ref(l_panel, "m_toolsRecipesCatalogue", "RCT_Tools");
            GameData.Ref(l_panel, "m_allRoutes", "RTC_All");
            GameData.Ref(l_panel, "m_allCards", "CAT_AllCards");
            GameData.Ref(l_panel, "m_missionsCatalogue", "MCS_Missions");
            GameData.Ref(l_panel, "m_moneyCardData", "CRD_Coin");
            GameData.Ref(l_panel, "m_couponCardData", "CRD_Coupon");
            GameData.Ref(l_panel, "m_essenceCardData", "CRD_Essence");
        }

        /// <summary>
        /// A row: its title, the button that it is, a quantity field (1) and the hover events that show its
        /// description in the tooltip.
        /// </summary>
        private static DebugOptionUI Row(Transform p_parent, string p_name)
        {
            GameObject l_go = SceneWiring.Child(p_name, p_parent);
            l_go.AddComponent<Image>();
            DebugOptionUI l_row = l_go.AddComponent<DebugOptionUI>();
            SceneWiring.Set(l_row, "m_text", MenuScene.NewText(l_go.transform, "Text", ""));
            SceneWiring.Set(l_row, "m_button", l_go.AddComponent<Button>());
            TMP_InputField l_quantity = SceneWiring.Child("Quantity", l_go.transform).AddComponent<TMP_InputField>();
            l_quantity.text = "1";
            SceneWiring.Set(l_row, "m_inputField", l_quantity);
            EventTrigger l_trigger = l_go.AddComponent<EventTrigger>();
            l_trigger.triggers.Add(Trigger(EventTriggerType.PointerEnter, l_row.OnHoverAction));
            l_trigger.triggers.Add(Trigger(EventTriggerType.PointerExit, l_row.OnUnhoverAction));
            return l_row;
        }

        private static EventTrigger.Entry Trigger(EventTriggerType p_type, UnityEngine.Events.UnityAction p_action)
        {
            EventTrigger.Entry l_entry = new EventTrigger.Entry { eventID = p_type };
            l_entry.callback.AddVoidPersistentListener(p_action);
            return l_entry;
        }

        /// <summary>
        /// DebugManager's keys (its inspector's KeyCodes): F5 resets, F6/F7 halve and raise the fast-forward speed,
        /// F8 hides the UI, F9 the top buttons, F10 opens the Stackpedia, F11 hides the cursor, F12 the hints.
        /// </summary>
        private static void Keys(Component p_debugManager)
        {
            SceneWiring.Set(p_debugManager, "m_resetKeyCode", KeyCode.F5);
            SceneWiring.Set(p_debugManager, "m_decreaseFastForwardKeyCode", KeyCode.F6);
            SceneWiring.Set(p_debugManager, "m_increaseFastForwardKeyCode", KeyCode.F7);
            SceneWiring.Set(p_debugManager, "m_hideUIKeyCode", KeyCode.F8);
            SceneWiring.Set(p_debugManager, "m_hideTopButtonsKeyCode", KeyCode.F9);
            SceneWiring.Set(p_debugManager, "m_openStackpediaKeyCode", KeyCode.F10);
            SceneWiring.Set(p_debugManager, "m_hideCursorKeyCode", KeyCode.F11);
            SceneWiring.Set(p_debugManager, "m_hideHintsKeyCode", KeyCode.F12);
        }
    }
}
