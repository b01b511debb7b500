/*
 * Scrolls a vertical ScrollRect just far enough to bring the row holding a given item index into
 * view, with either a grid or a vertical list layout. Row height comes from whichever layout group
 * is set, positions are measured downward from the top of the content, and the result is written
 * as a normalized scroll value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class ScrollToSelection : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect m_scrollRect;
        [SerializeField]
        private RectTransform m_content;
        [SerializeField]
        private GridLayoutGroup m_gridLayoutGroup;
        [SerializeField]
        private VerticalLayoutGroup m_verticalLayoutGroup;
        [SerializeField]
        private RectTransform m_viewport;
        [SerializeField]
        private int m_columnsAmount = 3;

        private RectTransform m_slot;
        
        private void Start()
        {
            // The first child serves as the row template for the vertical layout, so the content
            // needs at least one child by Start.
            m_slot = m_content.GetChild(0).GetComponent<RectTransform>();
        }
        
        public void ScrollToIndex(int p_index)
        {
            if (p_index < 0)
            {
                return;
            }
            
            // Forces a layout update so the content and viewport sizes are current.
            Canvas.ForceUpdateCanvases();

            // Example: 3 columns and cells 100 high with 20 spacing; index 7 is row 2, with its
            // top at 240 and bottom at 340.
            int l_rowIndex = p_index / m_columnsAmount;
            float l_rowHeight = 0f;
            float l_cellHeight = 1;

            if (m_gridLayoutGroup != null)
            {
                l_cellHeight = m_gridLayoutGroup.cellSize.y;
                l_rowHeight = l_cellHeight + m_gridLayoutGroup.spacing.y;
            }
            else if (m_verticalLayoutGroup != null)
            {
                l_cellHeight = m_slot.rect.height;
                l_rowHeight = m_slot.rect.height + m_verticalLayoutGroup.spacing;
            }

            int l_totalRow = Mathf.FloorToInt(m_content.rect.height / l_rowHeight);
            float l_rowTop = l_rowIndex * l_rowHeight;
            float l_rowBottom = l_rowTop + l_cellHeight;

            // Content no taller than the viewport cannot scroll, so nothing changes.
            float l_scrollableHeight = m_content.rect.height - m_viewport.rect.height;
            if (l_scrollableHeight <= 0)
            {
                return;
            }

            // A normalized position of 1 means the top, so this converts it into a distance from
            // the top of the content. With content 1000 and viewport 300 the scroll range is 700,
            // and at 1 the visible band is 0 to 300.
            float l_visibleTopY = (1 - m_scrollRect.verticalNormalizedPosition) * l_scrollableHeight;
            float l_visibleBottomY = l_visibleTopY + m_viewport.rect.height;
            
            bool l_isAboveView = l_rowTop < l_visibleTopY;
            bool l_isBelowView = l_rowBottom > l_visibleBottomY;
            
            if (!l_isAboveView && !l_isBelowView)
            {
                return;
            }

            float l_targetScrollPositionY;
            // A row above the view is aligned to the viewport top and a row below to its bottom.
            // Row 2's bottom at 340 is below 300, giving a target of 340 - 300 = 40 and a
            // normalized value of 1 - 40/700, about 0.94.
            if (l_isAboveView)
            {
                l_targetScrollPositionY = l_rowTop;
            }
            else
                l_targetScrollPositionY = l_rowBottom - m_viewport.rect.height;

            // Normalizza e imposta la nuova posizione
            float l_normalized = 1f - Mathf.Clamp01(l_targetScrollPositionY / l_scrollableHeight);
            // Rows counted as last by floor(content height / row height) snap fully to the bottom;
            // 1000 / 120 gives 8 rows, so row 7 and beyond go to 0.
            if (l_rowIndex >= l_totalRow - 1)
            {
                l_normalized = 0;
            }
            
            m_scrollRect.verticalNormalizedPosition = l_normalized;
        }
    }
}
