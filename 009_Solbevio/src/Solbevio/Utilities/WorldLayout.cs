/*
 * Places this object's active children along a line in local space, each m_offset from the last,
 * either starting at the pivot or centred on it. m_originalOrder fixes their order: it is captured
 * from the hierarchy in Awake and extended by AddToLayout. Each Reorganize filters it to active,
 * non-null entries with index-matched targets. Without useAnim, children jump to their targets;
 * with it, a coroutine moves them from their current positions along m_animCurve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Solbevio.Utilities
{
    /// <summary>
    /// This is class works to lay out the object as a List in the world. It just need to be attached on a GameObject to rearanged the children positions.
    /// </summary>
    public class WorldLayout : MonoBehaviour
    {
        private enum Align
        {
            Pivot,
            Center
        }

        /// <summary>
        /// Index-aligned with m_childPosition; GetTotalActive rebuilds both on each Reorganize.
        /// </summary>
        [SerializeField, ReadOnly] private List<Transform> m_activeChild = new List<Transform>();
        [SerializeField, ReadOnly] private List<Vector3> m_childPosition = new List<Vector3>();

        [SerializeField] private Align m_align;

        [SerializeField] private Vector3 m_offset = new Vector3(0f, 1f, 0f);

        /// <summary>
        /// When set, each active child's sibling index becomes its layout index, so active children
        /// come first in the hierarchy.
        /// </summary>
        [SerializeField] private bool m_sortingByActive = true;

        [SerializeField] private bool useAnim;

        /// <summary>
        /// Keeps each child's current local Y and lays out only X and Z.
        /// </summary>
        [SerializeField] private bool ignoreY;

        [SerializeField, ShowIf(nameof(useAnim))] private float m_animDuration;
        [SerializeField, ShowIf(nameof(useAnim))] private AnimationCurve m_animCurve;

        private Coroutine m_animCoroutine;

        private List<Vector3> m_childInitialPositionAnim = new List<Vector3>();

        private int m_totalActive;

        /// <summary>
        /// Stays set after ReorganizeDontAnimThisChild returns, so that child is also kept out of
        /// animation in later Reorganize calls until it is replaced.
        /// </summary>
        private Transform m_childToNotAnim;

        private List<Transform> m_originalOrder = new List<Transform>();

        private void Awake()
        {
            RefreshOriginalOrder();
        }

        /// <summary>
        /// Rebuilds the order from the current hierarchy, dropping any entries added through
        /// AddToLayout that are not children.
        /// </summary>
        public void RefreshOriginalOrder()
        {
            m_originalOrder.Clear();
            for(int i = 0; i < transform.childCount; i++)
            {
                m_originalOrder.Add(transform.GetChild(i));
            }
        }

        public void AddToLayout(Transform p_child)
        {
            if(!m_originalOrder.Contains(p_child))
            {
                m_originalOrder.Add(p_child);
            }
        }

        public void ReorganizeDontAnimThisChild(Transform p_child)
        {
            m_childToNotAnim = p_child;
            Reorganize();
        }

        [Button]
        public void Reorganize()
        {
            // An object inactive in the hierarchy is left untouched, with or without animation.
            if(!gameObject.activeInHierarchy) { return; }

            m_totalActive = GetTotalActive();

            if(m_totalActive > 0)
            {
                if(useAnim)
                {
                    m_childInitialPositionAnim.Clear();
                }
                for(int i = 0; i < m_activeChild.Count; i++)
                {
                    if(m_sortingByActive)
                    {
                        m_activeChild[i].SetSiblingIndex(i);
                    }

                    SetChildPosition(m_activeChild[i], i);
                    if(useAnim)
                    {
                        // The excluded child starts at its target, so the lerp from target to
                        // target places it there on the first frame.
                        if(m_activeChild[i] != m_childToNotAnim)
                        {
                            m_childInitialPositionAnim.Add(m_activeChild[i].localPosition);
                        }
                        else
                        {
                            m_childInitialPositionAnim.Add(m_childPosition[i]);
                        }
                    }
                }
                if(useAnim)
                {
                    // Start positions are read from where the children are now, so an interrupted
                    // animation continues from its current positions.
                    if(m_animCoroutine != null)
                    {
                        StopCoroutine(m_animCoroutine);
                    }
                    if(gameObject.activeInHierarchy)
                    {
                        m_animCoroutine = StartCoroutine(AnimReorder());
                    }
                }
            }
        }

        private void SetChildPosition(Transform p_child, int p_index)
        {
            switch(m_align)
            {
                case Align.Pivot:
                    if(ignoreY)
                    {
                        m_childPosition[p_index] = new Vector3(m_offset.x * p_index, p_child.localPosition.y, m_offset.z * p_index);
                    }
                    else
                    {
                        m_childPosition[p_index] = m_offset * p_index;
                    }
                    break;
                case Align.Center:
                    if(ignoreY)
                    {
                        m_childPosition[p_index] = new Vector3(-((m_totalActive - 1) * m_offset.x / 2f) + m_offset.x * p_index, p_child.localPosition.y, -((m_totalActive - 1) * m_offset.z / 2f) + m_offset.z * p_index);
                    }
                    else
                    {
                        // With three active children and offset (0, 1, 0), the start is -1 ×
                        // offset, giving Y values of -1, 0 and 1.
                        m_childPosition[p_index] = (-(m_totalActive - 1) * m_offset / 2f) + (m_offset * p_index);
                    }
                    break;
            }
            // With animation on, this only records the target, and AnimReorder moves the child.
            if(!useAnim)
            {
                p_child.localPosition = m_childPosition[p_index];
            }
        }

        private IEnumerator AnimReorder()
        {
            // The curve is sampled at elapsed time over duration, and LerpUnclamped lets curve
            // values above 1 overshoot the target.
            for(float l_time = 0f; l_time <= m_animDuration; l_time += Time.deltaTime)
            {
                for(int i = 0; i < m_activeChild.Count; i++)
                {
                    m_activeChild[i].localPosition = Vector3.LerpUnclamped(m_childInitialPositionAnim[i], m_childPosition[i], m_animCurve.Evaluate(l_time / m_animDuration));
                }
                yield return null;
            }
            // The last frame's time can fall short of the duration, so every child is set to its
            // exact target.
            for(int i = 0; i < m_activeChild.Count; i++)
            {
                m_activeChild[i].localPosition = m_childPosition[i];
            }
        }

        private int GetTotalActive()
        {
            m_activeChild.Clear();
            m_childPosition.Clear();
            for(int i = 0; i < m_originalOrder.Count; i++)
            {
                if(m_originalOrder[i] == null) { continue; }

                if(m_originalOrder[i].gameObject.activeInHierarchy)
                {
                    m_activeChild.Add(m_originalOrder[i]);
                    m_childPosition.Add(Vector3.zero);
                }
            }

            return m_activeChild.Count;
        }
    }
}
