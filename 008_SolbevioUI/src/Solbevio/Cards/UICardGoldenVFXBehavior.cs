/*
 * Switches a card's art between a golden look and a normal look. Passing true puts the golden
 * material on the main art and tints the star background with the serialized colour. Passing false
 * restores the normal material and a white tint. Each of the two renderers is optional: if one is
 * unassigned, only the other is changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Cards
{
    public class UICardGoldenVFXBehavior : MonoBehaviour
    {
        [SerializeField] private Material m_goldenMaterial;
        [SerializeField] private Material m_normalMaterial;

        [SerializeField] private Image m_mainArtRenderer;
        [SerializeField] private Image m_shinyStarRendererBG;
        [SerializeField] private Color m_shinyStarRendererColor;

        public void ActiveGolden(bool p_active)
        {
            if (p_active)
            {
                if (m_shinyStarRendererBG != null)
                {
                    m_shinyStarRendererBG.color = m_shinyStarRendererColor;
                }
                if (m_mainArtRenderer != null)
                {
                    m_mainArtRenderer.material = m_goldenMaterial;
                }
            }
            else
            {
                if (m_shinyStarRendererBG != null)
                {
                    m_shinyStarRendererBG.color = Color.white;
                }
                if (m_mainArtRenderer != null)
                {
                    m_mainArtRenderer.material = m_normalMaterial;
                }
            }
        }
    }
}
