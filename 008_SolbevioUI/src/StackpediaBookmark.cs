/*
 * A bookmark tab tied to one Element. Selecting it replays the hover entry animation when that
 * animation was last left in the leave state, and HasNewSolbevio toggles its new-entry marker.
 */
using UnityEngine;

namespace Solbevio.UI
{
    public class StackpediaBookmark : UITab
    {
        [SerializeField]
        private Solbevio.SO.Element m_element;
        public GameObject newSolbevio;

        public Solbevio.SO.Element GetElement => m_element;

        public override void Select()
        {
            base.Select();

            // This keeps a selected tab from staying visually collapsed after a pointer hover
            // ended.
            if (m_hoverUnhoverAnimations.m_currentState.Equals(UIAnimationType.LEAVE))
            {
                m_hoverUnhoverAnimations.PlayAnimations(UIAnimationType.ENTRY, null);
            }
        }

        public void HasNewSolbevio(bool p_has) {
            newSolbevio.SetActive(p_has);
        }
    }
}
