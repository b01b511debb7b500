/*
 * Resizes a list of RectTransforms to follow a source size. The three overloads take the size from
 * a Vector2, a given rect or the serialized source, and each passes that size to ApplySizeToTarget
 * for every non-null target. Each adjusted axis becomes source × multiplier + padding, never below
 * the minimum. Axes that are not adjusted keep their current value.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.UI
{
    /// <summary>
    /// This is for icons and scalable things that have same dimensions
    /// </summary>
    [ExecuteAlways]
    public class MultiElementSizeMatcher : MonoBehaviour
    {
        [Header("Source")]
        public RectTransform m_sourceTransform;

        [Header("Targets")]
        public List<RectTransform> m_targetTransforms;

        [Header("Settings")]
        public AdjustmentMode m_adjustmentMode = AdjustmentMode.Both;
        /// <summary>
        /// Per-axis scale, applied before padding.
        /// </summary>
        public Vector2 m_sizeMultiplier = Vector2.one;
        public Vector2 m_padding = Vector2.zero;
        /// <summary>
        /// A per-axis lower bound on the computed size, applied after multiplier and padding.
        /// </summary>
        public Vector2 m_minSize = Vector2.zero;

        public enum AdjustmentMode
        {
            None,
            Width,
            Height,
            Both
        }

        /// <summary>
        /// Method to call when Source size has changed
        /// </summary>
        public void UpdateAllTargetSizes(Vector2 p_size)
        {
            Vector2 l_sourceSize = p_size;

            foreach (var target in m_targetTransforms)
            {
                if (target == null) continue;
                ApplySizeToTarget(target, l_sourceSize);
            }
        }

        /// <summary>
        /// Method to call when Source size has changed
        /// </summary>
        public void UpdateAllTargetSizes(RectTransform p_sourceRect)
        {
            Vector2 l_sourceSize = p_sourceRect.rect.size;

            foreach (var target in m_targetTransforms)
            {
                if (target == null) continue;
                ApplySizeToTarget(target, l_sourceSize);
            }
        }

        /// <summary>
        /// Method to call when Source size has changed
        /// </summary>
        [Button]
        public void UpdateAllTargetSizes()
        {
            // Exits quietly when the source is missing or there are no targets, which keeps the
            // inspector button from throwing.
            if (m_sourceTransform == null || m_targetTransforms == null || m_targetTransforms.Count == 0)
                return;

            Vector2 l_sourceSize = m_sourceTransform.rect.size;

            foreach (var target in m_targetTransforms)
            {
                if (target == null) continue;
                ApplySizeToTarget(target, l_sourceSize);
            }
        }

        /// <summary>
        /// Method to apply the needed size
        /// </summary>
        private void ApplySizeToTarget(RectTransform target, Vector2 sourceSize)
        {
            // Starting from the current sizeDelta lets an axis the mode skips, such as height in
            // Width mode, keep its value. In None mode nothing changes.
            Vector2 l_newSize = target.sizeDelta;

            if (m_adjustmentMode == AdjustmentMode.Width ||
                m_adjustmentMode == AdjustmentMode.Both)
            {
                // Example: source width 100, multiplier 1.2 and padding 10 give 130. With a
                // minimum of 150 the width becomes 150 instead.
                float l_newWidth = (sourceSize.x * m_sizeMultiplier.x) + m_padding.x;

                if (l_newWidth >= m_minSize.x)
                {
                    l_newSize.x = l_newWidth;
                }
                else
                {
                    l_newSize.x = m_minSize.x;
                }
            }

            if (m_adjustmentMode == AdjustmentMode.Height ||
                m_adjustmentMode == AdjustmentMode.Both)
            {
                float l_newHeight = (sourceSize.y * m_sizeMultiplier.y) + m_padding.y;

                if (l_newHeight >= m_minSize.y)
                {
                    l_newSize.y = l_newHeight;
                }
                else
                {
                    l_newSize.y = m_minSize.y;
                }
            }

            // The write is skipped when nothing changed. sizeDelta equals the visible size only
            // when the target's anchors meet at a single point.
            if (target.sizeDelta != l_newSize)
            {
                target.sizeDelta = l_newSize;
            }
        }
    }
}
