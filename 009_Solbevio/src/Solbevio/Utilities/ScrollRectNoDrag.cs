using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.Utilities
{
    public class ScrollRectNoDrag : ScrollRect
    {
        /// <summary>
        /// <para>This is the class responsible to stop the drag of the ScrollView. After an hour trying to make it work; I saw a comment of someone who made 
        /// an override in this class, making possible to implement a logic without need to stop the events of Begin, End, Drag.</para>
        /// <para>More info: https://forum.unity.com/threads/disable-scroll-rect-after-change-the-content.549801/</para>
        /// </summary>
        public override void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Each drag stage is emptied so the pointer does not move the content; wheel and scrollbar
        /// scrolling still work.
        /// </summary>
        public override void OnDrag(PointerEventData eventData) { }
        public override void OnEndDrag(PointerEventData eventData) { }
    }
}
