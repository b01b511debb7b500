/*
 * Shows a pack: it sets the localized title, applies the config's texture to the pack, front,
 * shadow and both VFX renderers, and displays the remaining-card count. The VFX renderers are
 * hidden whenever the object is enabled or Pack resets it.
 */
using I2.Loc;
using Solbevio.SO;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    public class PackGraphics : DraggableGraphic
	{
		[Header("References")]
		[FormerlySerializedAs("_packObject")]
		[SerializeField] private GameObject m_packObject;
		[FormerlySerializedAs("_pack")]
		[SerializeField] private SpriteRenderer m_pack;
		[FormerlySerializedAs("_packFront")]
		[SerializeField] private SpriteRenderer m_packFront;
		[FormerlySerializedAs("_packWhiteVFX")]
		[SerializeField] private SpriteRenderer m_packWhiteVFX;
		[FormerlySerializedAs("_packBlackVFX")]
		[SerializeField] private SpriteRenderer m_packBlackVFX;
		[FormerlySerializedAs("_cardsRemainingTMP")]
		[SerializeField] private TextMeshPro m_cardsRemainingTMP;
		[SerializeField] private Localize m_packNameLocalize;

		public Bounds Bounds => m_pack.bounds;
        private void OnEnable()
        {
			// The pack object is reactivated on every enable, and the VFX renderers are hidden
			// again.
			m_packObject.SetActive(true);
			ResetInstance();
        }

        public void ResetInstance()
        {
			m_packWhiteVFX.gameObject.SetActive(false);
			m_packBlackVFX.gameObject.SetActive(false);
		}

		public void ChangeGraphics(PackDataConfig p_packDataConfig)
        {
			m_packNameLocalize.SetTerm(p_packDataConfig.newTitle.mTerm);
			// Every renderer here reads the texture from the _CardTex shader property. Accessing
			// .material gives each renderer its own material instance. m_shadow is inherited from
			// DraggableGraphic.
			m_pack.material.SetTexture("_CardTex", p_packDataConfig.graphic);
			m_packFront.material.SetTexture("_CardTex", p_packDataConfig.graphic);
			m_shadow.material.SetTexture("_CardTex", p_packDataConfig.graphic);
			// The VFX renderers keep their own effect materials and receive the pack texture too.
			m_packWhiteVFX.material.SetTexture("_CardTex", p_packDataConfig.graphic);
			m_packBlackVFX.material.SetTexture("_CardTex", p_packDataConfig.graphic);
		}

		public void ChangeRemainingCards(int p_cardsRemaining)
        {
			// Pack calls this after setup, after each draw and after Load.
			m_cardsRemainingTMP.text = p_cardsRemaining.ToString();
        }
    }
}
