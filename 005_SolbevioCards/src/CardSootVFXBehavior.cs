/*
 * Turns the soot shader keyword on or off together on a card's frame and main art materials.
 */
using UnityEngine;

namespace Solbevio.Cards
{
    public class CardSootVFXBehavior : MonoBehaviour
    {
        [SerializeField] private Renderer m_frameRenderer;
        [SerializeField] private Renderer m_mainArtRenderer;

        #region Methods

        /// <summary>
        /// Only the frame and main art change, through each renderer's own material instance.
        /// Repeated calls with the same flag leave the same state.
        /// </summary>
        public void ActiveSoot(bool p_active)
        {
            if(p_active)
            {
                m_frameRenderer.material.EnableKeyword("_USE_SOOT_VFX");
                m_mainArtRenderer.material.EnableKeyword("_USE_SOOT_VFX");
            }
            else
            {
                m_frameRenderer.material.DisableKeyword("_USE_SOOT_VFX");
                m_mainArtRenderer.material.DisableKeyword("_USE_SOOT_VFX");
            }
        }

        #endregion
    }
}
