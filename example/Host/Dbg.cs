// TEMPORARY debug (h3): removed before the report.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Solbevio.Example.Host
{
    public static class Dbg
    {
        private static void Tree(Transform p_t, TextWriter p_out, string p_indent)
        {
            if (p_t == null || p_indent.Length > 12) return;
            string l_comps = "";
            foreach (Component l_c in p_t.GetComponents<Component>()) l_comps += " " + l_c.GetType().Name;
            p_out.WriteLine(p_indent + p_t.name + (p_t.gameObject.activeSelf ? "" : " (off)") + " :" + l_comps);
            for (int i = 0; i < p_t.childCount; i++) Tree(p_t.GetChild(i), p_out, p_indent + "  ");
        }
        public static void Print(TextWriter p_out, string p_expr)
        {
            if (p_expr.Length > 0)
            {
                Tree(SceneWiring.Find(p_expr)?.transform, p_out, "");
                return;
            }
            p_out.WriteLine("dbg IN_DIALOG=" + Solbevio.Utilities.IsInDialog.IN_DIALOG + " SELECTED=" + Solbevio.Utilities.IsSolbevioSelected.SELECTED
                + " IN_INTRO=" + Solbevio.Utilities.Tutorial.IN_INTRO + " CAMLOCK=" + Solbevio.Utilities.CameraFocus.LOCKED + " timeScale=" + Time.timeScale);
            foreach (Solbevio.Cards.Draggable l_d in UnityEngine.Object.FindObjectsByType<Solbevio.Cards.Draggable>(FindObjectsSortMode.InstanceID))
            {
                p_out.WriteLine("  drag " + l_d.name + " at " + l_d.transform.position + " enabled=" + l_d.Enabled);
            }
            p_out.WriteLine("  LOADED=" + Solbevio.Utilities.IsSaveLoading.IS_GAME_LOADED + " MENU_OPEN=" + Solbevio.Utilities.IsMenuOpen.MENU_OPEN
                + " MAP_OPEN=" + Solbevio.Utilities.IsMapOpen.MAP_OPEN + " queue=" + Solbevio.Utilities.QueueGlobal.IsQueueRunning
                + " stackpediaOpen=" + Solbevio.UI.Stackpedia.Open + " quit=" + Application.QuitRequested);
            var l_ui = Solbevio.UI.UIManager.Instance;
            if (l_ui != null)
            {
                p_out.WriteLine("  pause active=" + l_ui.PauseUI.IsActive + " options=" + l_ui.OptionsUI.IsActive + " mapActive=" + l_ui.MapUI.gameObject.activeSelf);
            }
            var l_dm = Solbevio.Cards.DraggableManager.Instance;
            p_out.WriteLine("  held=" + l_dm?.HeldDraggable + " hover=" + SceneWiring.Get(l_dm, "l_tempDraggable"));
            var l_init = UnityEngine.Object.FindObjectsByType<Solbevio.Core.GameInitializer>(FindObjectsSortMode.InstanceID);
            if (l_init.Length > 0)
            {
                p_out.WriteLine("  step=" + SceneWiring.Get(l_init[0], "m_currentIntroStep"));
            }
        }
    }
}
