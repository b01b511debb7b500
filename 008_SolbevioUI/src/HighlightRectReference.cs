/*
 * Pairs a HighlightType with the RectTransform it applies to, as a serializable value set through
 * its constructor or in the inspector.
 */
using Solbevio.SO;
using System;
using UnityEngine;

namespace Solbevio.UI
{
    [Serializable]
    public class HighlightRectReference
    {
        public HighlightType type;
        public RectTransform rectTransform;

        public HighlightRectReference(HighlightType p_type, RectTransform p_rectTransform)
        {
            type = p_type;
            rectTransform = p_rectTransform;
        }
    }
}
