/*
 * Switches a card between its normal and golden look. It does this by tinting two star sprites and
 * by turning shader keywords on or off on the background, frame art and main art materials. The
 * main art is the only renderer that also gets the golden keyword on top of the reflexive toon
 * keyword.
 */
using UnityEngine;

namespace Solbevio.Cards
{
    public class CardGoldenVFXBehavior : MonoBehaviour
    {
        [SerializeField] private Renderer m_bgRenderer;
        [SerializeField] private Renderer m_frameArtRenderer;
        [SerializeField] private Renderer m_mainArtRenderer;
        [SerializeField] private SpriteRenderer m_shinyStarRendererBG;
        [SerializeField] private SpriteRenderer m_shinyStarRendererFront;
        [SerializeField] private Color m_shinyStarRendererColor;

        #region Methods

        /// <summary>
        /// Both branches change the same four keyword slots, so calling with the same flag twice
        /// ends in the same state. Keywords are set through Renderer.material, which acts on each
        /// renderer's own material instance.
        /// </summary>
        public void ActiveGolden(bool p_active)
        {
            if (p_active)
            {
                m_shinyStarRendererBG.color = m_shinyStarRendererColor;
                m_shinyStarRendererFront.color = m_shinyStarRendererColor;

                m_bgRenderer.material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
                m_frameArtRenderer.material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
                m_mainArtRenderer.material.EnableKeyword("_USE_GOLDEN_VFX");
                m_mainArtRenderer.material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
            }
            else
            {
                // Turning the effect off writes white, not a saved earlier color, so any tint set
                // elsewhere on the stars is replaced.
                m_shinyStarRendererBG.color = Color.white;
                m_shinyStarRendererFront.color = Color.white;

                m_bgRenderer.material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
                m_frameArtRenderer.material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
                m_mainArtRenderer.material.DisableKeyword("_USE_GOLDEN_VFX");
                m_mainArtRenderer.material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
            }
        }

        #endregion
    }
}
