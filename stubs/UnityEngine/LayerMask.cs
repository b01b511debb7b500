// Stand-in for the Unity engine (LayerMask): not Unity's code; masks over a named layer table that the host can fill.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Layer names by index; an empty or null entry is an unnamed layer.
        public static readonly string[] LayerNames = CreateTable();

        private static string[] CreateTable()
        {
            string[] l_names = new string[32];
            l_names[0] = "Default";
            l_names[1] = "TransparentFX";
            l_names[2] = "Ignore Raycast";
            l_names[4] = "Water";
            l_names[5] = "UI";
            return l_names;
        }

        private int m_mask;

        public int value { get => m_mask; set => m_mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(LayerNames, layerName);
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? LayerNames[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int l_mask = 0;
            foreach (string l_name in layerNames)
            {
                int l_layer = NameToLayer(l_name);
                if (l_layer != -1) l_mask |= 1 << l_layer;
            }
            return l_mask;
        }
    }
}
