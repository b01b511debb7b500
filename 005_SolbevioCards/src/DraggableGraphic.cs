/*
 * Base for a draggable object's visuals. It switches the object between a top sorting layer and
 * render layer and its defaults, and moves its shadow between resting and drag placements. Awake
 * records the shadow's resting local position and scale, which RepositionShadowToDefault restores.
 * IsLayerChangeLocked freezes both sorting changes, and the graphic's own local position is reset
 * to zero on enable, on disable and on request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    public abstract class DraggableGraphic : MonoBehaviour
    {
        [HeaderAttribute("Drag Design")]
        [FormerlySerializedAs("_shadowDragPosition")]
        [SerializeField] private Vector2 m_shadowDragPosition;
        [FormerlySerializedAs("_shadowDragScale")]
        [SerializeField] private Vector2 m_shadowDragScale;

        /// <summary>
        /// While true, SortingToTop and SortingToDefault return without changing anything.
        /// </summary>
        [HeaderAttribute("State")]
        public bool IsLayerChangeLocked;

        [HeaderAttribute("Drag References")]
        [FormerlySerializedAs("_topSorting")]
        [SerializeField] protected SortingGroup m_topSorting;
        [FormerlySerializedAs("_defaultSorting")]
        [SerializeField] private SortingGroup m_defaultSorting;
        [FormerlySerializedAs("_shadow")]
        [SerializeField] protected SpriteRenderer m_shadow;
        [SerializeField] protected SortingGroup m_sortingGroup;

        [HeaderAttribute("Layer References")]
        [FormerlySerializedAs("_normalLayer")]
        [SerializeField] private string m_normalLayer;
        [FormerlySerializedAs("_topLayer")]
        [SerializeField] protected string m_topLayer;
        [FormerlySerializedAs("_objectsToChangeLayer")]
        [SerializeField] protected Transform[] m_objectsToChangeLayer;
        /// <summary>
        /// Transforms listed here are skipped by layer changes, together with all their children.
        /// </summary>
        [FormerlySerializedAs("_objectsToMaintainLayer")]
        [SerializeField] protected List<Transform> m_objectsToMaintainLayer = new List<Transform>();

        private Vector2 m_shadowDefaultPosition;
        private Vector2 m_shadowDefaultScale;
        public SortingGroup SortingGroup { get { return m_sortingGroup; } }

        /// <summary>
        /// Overrides must call this base method, or the recorded shadow defaults stay at zero.
        /// </summary>
        protected virtual void Awake()
        {
            m_shadowDefaultPosition = m_shadow.transform.localPosition;
            m_shadowDefaultScale = m_shadow.transform.localScale;
        }

        private void OnEnable()
        {
            // Resetting on both enable and disable puts the graphic back at its parent's origin
            // whenever it is toggled.
            ResetLocalPosition();
        }
        private void OnDisable()
        {
            ResetLocalPosition();
        }
        public virtual void SortingToTop()
        {
            if (IsLayerChangeLocked)
            {
                return;
            }

            // Only the layer ID is copied and sortingOrder is left as it is, whereas
            // SortingToDefault resets it to 0.
            m_sortingGroup.sortingLayerID = m_topSorting.sortingLayerID;
            for (int i = 0; i < m_objectsToChangeLayer.Length; i++)
            {
                SetObjectAndChildLayer(m_objectsToChangeLayer[i], m_topLayer);
            }
        }

        public void SortingToDefault()
        {
            if (IsLayerChangeLocked)
            {
                return;
            }
            
            m_sortingGroup.sortingLayerID = m_defaultSorting.sortingLayerID;
            m_sortingGroup.sortingOrder = 0;

            for (int i = 0; i < m_objectsToChangeLayer.Length; i++)
            {
                SetObjectAndChildLayer(m_objectsToChangeLayer[i], m_normalLayer);
            }
        }

        public void RepositionShadowToDefault()
        {
            m_shadow.transform.localPosition = m_shadowDefaultPosition;
            m_shadow.transform.localScale = m_shadowDefaultScale;
        }

        public void RepositionShadowToDrag()
        {
            m_shadow.transform.localPosition = m_shadowDragPosition;
            m_shadow.transform.localScale = m_shadowDragScale;
        }

        /// <summary>
        /// Recurses depth-first through children; reaching a maintained transform stops the
        /// recursion for its whole subtree.
        /// </summary>
        protected void SetObjectAndChildLayer(Transform p_object, string p_layer)
        {
            if (m_objectsToMaintainLayer.Contains(p_object))
            {
                return;
            }
            p_object.gameObject.layer = LayerMask.NameToLayer(p_layer);
            for (int i = 0; i < p_object.childCount; i++)
            {
                SetObjectAndChildLayer(p_object.GetChild(i), p_layer);
            }
        }

        public void ResetLocalPosition()
        {
            transform.localPosition = Vector3.zero;
        }
    }
}
