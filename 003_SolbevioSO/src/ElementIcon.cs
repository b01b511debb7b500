using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public class ElementIcon
    {
        public Element element;
        public Sprite sprite;
        public Sprite contour;
        public Color color;
    }
}
