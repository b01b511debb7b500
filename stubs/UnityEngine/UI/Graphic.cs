// Stand-in for UnityEngine.UI.Graphic and Image (Unity's UI graphics): not Unity's code; they hold what they would draw (colour, material, sprite, fill) and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        private static Material s_DefaultGraphicMaterial;

        /// <summary>The UI material a graphic with none of its own renders with.</summary>
        public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ??= new Material(Shader.Find("UI/Default"));

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set { m_Material = value; SetMaterialDirty(); }
        }

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        // Nothing is drawn, so a mesh or material change needs no rebuild.
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        public virtual void SetNativeSize() { }
    }

    public class VertexHelper
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public int currentVertCount => m_Positions.Count;
        public void Clear() { m_Positions.Clear(); }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Math.Max(0f, Math.Min(1f, value)); }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
        }
    }
}
