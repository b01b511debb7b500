// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer (Unity's UI module): not Unity's code; they hold their settings and draw nothing.
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        // Canvases are not drawn, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public sealed class CanvasRenderer : Component
    {
        /// <summary>The material its Graphic renders with (index 0), or null.</summary>
        public Material GetMaterial(int index)
        {
            Graphic graphic = GetComponent<Graphic>();
            return index == 0 && graphic != null ? graphic.material : null;
        }
    }
}
