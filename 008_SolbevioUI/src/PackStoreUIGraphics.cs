/*
 * Fills one store pack's visual card from a StoreDataConfig. Setup first notifies OnSetup
 * listeners, then sets the title through UpdateUnlocked, then swaps the sprites and moves the
 * price text and the buy elements to heights taken from the config. The title depends on the
 * Unlocked flag at the moment of the call, so set Unlocked before calling Setup, or call
 * UpdateUnlocked again after changing it.
 */
using Solbevio.Localization;
using Solbevio.SO;
using Solbevio.Utilities;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class PackStoreUIGraphics : MonoBehaviour
	{
        [Header("References")]
		[SerializeField] private StoreID m_storeID;
		[SerializeField] private Localize m_titleLocalize;
		[SerializeField] private TextMeshProUGUI m_titleText;
		[SerializeField] private TextMeshProUGUI m_priceText;
		[SerializeField] private Image m_frontImage;
		[SerializeField] private Image m_bottomImage;
		[SerializeField] private Image m_dividerImage;
		[SerializeField] private RectTransform m_buyElementsParent;

		public System.Action<StoreDataConfig> OnSetup;
        
		public RectTransform FrontImageRect => m_frontImage.rectTransform;
		public bool Unlocked { get; set; }
		
		
		/// <summary>
		/// OnSetup fires before any visual is changed, so listeners still see the previous config's
		/// graphics.
		/// </summary>
		public void Setup(StoreDataConfig p_config)
		{
			OnSetup?.Invoke( p_config );
			UpdateUnlocked( p_config );
            
			m_frontImage.sprite = p_config.frontImage;
			m_bottomImage.sprite = p_config.bottomImage;
			// A config with no divider sprite hides the divider by tinting it fully transparent
			// rather than deactivating it. White leaves an assigned sprite untinted.
			m_dividerImage.color = p_config.dividerImage == null ? Color.clear : Color.white;
			m_dividerImage.sprite = p_config.dividerImage;
			// Only the y of anchoredPosition comes from the config; x keeps its layout value. For
			// example, priceYPosition -40 moves the price to (x, -40).
			m_priceText.rectTransform.anchoredPosition = new Vector2( m_priceText.rectTransform.anchoredPosition.x, p_config.priceYPosition );
			m_buyElementsParent.anchoredPosition = new Vector2( m_buyElementsParent.anchoredPosition.x, p_config.buyElementsYPosition );
		}

		public void UpdateUnlocked( StoreDataConfig p_config )
		{
			if ( p_config == null )
				return;
			
			// The Localize component is disabled in the locked case so that it cannot overwrite
			// the "???" written straight to the text. It is re-enabled before SetTerm so it takes
			// over the title again.
			if ( Unlocked )
			{
				m_titleLocalize.enabled = true;
                m_titleLocalize.SetTerm( p_config.newStoreName.mTerm );
            }
			else
			{
				m_titleLocalize.enabled = false;
				m_titleText.text = "???";
			}
		}
		public bool IsPreviousPackInCarousel { get; set; }
		public bool IsNextPackInCarousel { get; set; }
	}
}
