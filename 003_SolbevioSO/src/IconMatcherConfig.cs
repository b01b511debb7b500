using System.Linq;
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "IconMatcher", menuName = "ScriptableObjects/Battle/Icon Matcher", order = 201)]
    /// <summary>
    /// Simple configuration that defines what is the best color and icon to use for a given element of Solbevio
    /// </summary>
    public class IconMatcherConfig : ScriptableObject
    {
        public ElementIcon[] elementIcons;

        /// <summary>
        /// First throws when no entry has the element, so every Element used needs an entry.
        /// </summary>
        public Sprite GetIcon(Element element) => elementIcons.First(e => e.element == element).sprite;
        public Sprite GetContour(Element element) => elementIcons.First(e => e.element == element).contour;
        public Color GetColor(Element element) => elementIcons.First(e => e.element == element).color;
    }
}
