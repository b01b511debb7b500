/*
 * Drives the on-screen look of one card: art, frame, name, rarity effects, element and equipment
 * icons, counters, lock, cold and status overlays. ChangeGraphics is the main entry point; it
 * stores the card's config in m_cardDataConfig first, and most other setters read that config
 * afterwards, so they expect ChangeGraphics to have run. Later calls from game code adjust single
 * layers, such as cold, locking, storage or equipment, without rebuilding the card. Background
 * renderers take their texture and saturation through material property blocks, while the border,
 * floor and main art are changed through their own material instances.
 */
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;

namespace Solbevio.Cards
{
    /// <summary>
    /// Extends DraggableGraphic, whose sorting group, shadow and layer-lock state are reused here
    /// for stacking order, locking and reset.
    /// </summary>
    public class CardGraphics : DraggableGraphic
    {
        /// <summary>
        /// Shader property IDs are looked up once and shared by all cards; the cold and crack
        /// setters use these IDs instead of string names.
        /// </summary>
        private static readonly int s_progress = Shader.PropertyToID("_Progress");
        private static readonly int s_freezeParameter = Shader.PropertyToID("_FreezeStrenght");
        private static readonly int s_crackClickParameter = Shader.PropertyToID("_CrackProgress");
        /// <summary>
        /// The stack entry this card belongs to; it supplies the card instance for house slots, use
        /// counts and child sorting.
        /// </summary>
        [SerializeField] private Stackable m_stackable;
        [Header("References")]
        [SerializeField] private GameObject m_cardObject;

        [SerializeField] private IconMatcherConfig m_iconMatcherConfig;
        [SerializeField] private TextMeshPro m_nameTMP;
        [SerializeField] private SpriteRenderer m_border;
        [SerializeField] private SpriteRenderer m_background01;
        [SerializeField] private SpriteRenderer m_background02;
        [SerializeField] private SpriteRenderer m_borderEffect;
        [SerializeField] private SpriteRenderer m_floor;
        [SerializeField] private SpriteRenderer m_mainArt;
        [SerializeField] private SpriteRenderer m_nameContainer;
        [SerializeField] private SpriteRenderer m_nameContainerShadow;
        [SerializeField] private RotateBasedOnMouse m_rotateBasedOnMouse;
        [SerializeField] private CardFoilBehavior m_foilBehavior;
        [SerializeField] private GameObject m_shinyEffect;
        [SerializeField] private CardSootVFXBehavior m_sootEffect;
        [SerializeField] private GameObject m_sellCardSilhouette;
        [SerializeField] private CardGoldenVFXBehavior m_goldenEffect;
        [SerializeField] private SpriteRenderer m_lockedStackBG;
        [SerializeField] private SpriteRenderer m_lockedStackBGBottom;
        [SerializeField] private SpriteRenderer m_cardLockRopeUpper;
        [SerializeField] private SpriteRenderer m_cardLockRopeBottom;
        [SerializeField] private SpriteRenderer m_lockedBG;
        [SerializeField] private ObjectAnimationBehaviour m_shakeCard;
        [SerializeField] private SpriteRenderer m_holdFillSPR;
        [Header("Materials")]
        [SerializeField] private Material m_nameContainerDepletedMTR;
        [SerializeField] private Material m_nameContainerNormalMTR;
        [Header("Coins")]
        [SerializeField] private GameObject m_valuesParent;
        [SerializeField] private SpriteRenderer m_valuesSprite;
        [SerializeField] private TextMeshPro m_valueTMP;
        [Header("Ap")]
        [SerializeField] private GameObject m_apValuesParent;
        [SerializeField] private TextMeshPro m_apValueTMP;
        [Header("Storage")]
        [SerializeField] private GameObject m_storedAmountParent;
        [SerializeField] private TextMeshPro m_storedAmountTMP;
        [SerializeField] private ObjectAnimationBehaviour m_storedItemAnimation;
        [SerializeField] private Vector4 m_storeTextureTillingConfig;
        [SerializeField] private Vector4 m_storeTextureOffsetConfig;
        [SerializeField] private float m_storeTextureRotation;
        [SerializeField] private float m_storeTextureSize;
        [Header("Element")]
        [SerializeField] private GameObject m_elementParent;
        [SerializeField] private SpriteRenderer m_element;
        [SerializeField] private SpriteRenderer m_elementShadow;
        [SerializeField] private SpriteRenderer m_elementWhite;
        [SerializeField] private Sprite m_toolIcon;
        [SerializeField] private Sprite m_wearIcon;
        [SerializeField] private SpriteRenderer m_topEquipmentIconShadow;
        [SerializeField] private SpriteRenderer m_bottomEquipmentIconShadow;
        [SerializeField] private SpriteRenderer m_topEquipmentIcon;
        [SerializeField] private SpriteRenderer m_bottomEquipmentIcon;
        [SerializeField] private ObjectAnimationBehaviour m_rockSlideAnim;
        [SerializeField] private GameObject m_positiveStatusEffectIcon;
        [SerializeField] private GameObject m_negativeStatusEffectIcon;
        [SerializeField] private CardBaseDataConfig m_greyCardBase;
        [SerializeField] private CardBaseDataConfig m_redCardBase;
        [SerializeField] private LocalizedString m_newBlueprintTitle;
        [Header("Cold References")]
        [SerializeField] private SpriteRenderer m_freezeSPR;
        [SerializeField] private GameObject m_freezeSmokeSPR;
        [SerializeField] private SpriteRenderer m_coldIndicator;
        [SerializeField] private GameObject m_coldIndicatorParent;
        [SerializeField] private ParticleSystem m_crackFreezeClickVFX;
        [SerializeField] private ParticleSystem m_crackFreezeFinalVFX;
        [SerializeField] private Transform m_heatOnSnowRouteSPR;

        [Header("Attracts Thunder References")]
        [SerializeField] private GameObject m_attractsThunderVFX;
        [Header("PopUp References")]
        [SerializeField] private PopUpBehavior m_popUpBehavior;
        [SerializeField] private I2.Loc.LocalizedString m_storageFullText;
        [Header("New")]
        [SerializeField] private ObjectAnimationBehaviour m_newCardIcon;
        [Header("Event")]
        [SerializeField] private ObjectAnimationBehaviour m_eventCardIcon;
        [Header("Shake Loop")]
        [SerializeField] private LoopShakeBehavior m_shakeLoop;
        [Header("Structure Card")]
        [SerializeField] private ObjectAnimationBehaviour m_structureIndicatorAnim;
        [SerializeField] private GameObject m_structureIndicatorBG;
        [SerializeField] private TextMeshPro m_structureIndicatorRemainingUsesTXT;
        [SerializeField] private TextMeshPro m_structureIndicatorTotalUsesTXT;
        [Header("Particles References")]
        [SerializeField] private CardBaseDataConfig m_originalCardBase;
        
        /// <summary>
        /// Set by ChangeGraphics and read by name, element, art, storage and rarity code; those
        /// paths dereference it without a check, except UpdateCardName and EvaluateNewCardIcon.
        /// </summary>
        private CardDataConfig m_cardDataConfig;

        /// <summary>
        /// Pop-up data objects kept as fields and reused on every pop-up call instead of being
        /// created each time.
        /// </summary>
        private PopUpData l_tempPopUpData1 = new PopUpData();
        private PopUpData l_tempPopUpData2 = new PopUpData();
        private System.Collections.Generic.List<PopUpData> l_tempPopUpDataList = new System.Collections.Generic.List<PopUpData>();
        private Color m_whiteColor = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Tint for the name container and border of depleted cards: 70 percent of full brightness,
        /// fully opaque.
        /// </summary>
        private Color m_depletedColor = new Color(0.7f, 0.7f, 0.7f, 1f);

        [SerializeField]
        private CardAudioPlayer m_audioPlayer;
        [SerializeField]
        private GameObject m_houseSlotGraphicsParent;

        public SpriteRenderer GetholdFillSPR => m_holdFillSPR;
        /// <summary>
        /// True while the cold indicator parent is switched on by SetCold.
        /// </summary>
        public bool ColdActive => m_coldIndicatorParent.activeSelf;
        public Bounds Bounds => m_border.bounds;
        public Bounds PriceBounds => m_valuesSprite.bounds;
        [field: SerializeField]
        public System.Collections.Generic.List<HouseSlotGraphic> HouseSlotGraphics { get; private set; }
        public bool IsNewIconActive => m_newCardIcon != null && m_newCardIcon.gameObject.activeSelf;
        /// <summary>
        /// Scratch fields reused between calls; l_tempIconSprite keeps its last value, so
        /// SetEquipmentSlotTypeIcon shows the previous icon for any slot other than TOOL or WEAR.
        /// </summary>
        private int l_apValue;
        private Sprite l_tempIconSprite;
        private RouteDataConfig l_tempRouteConfig;
        /// <summary>
        /// Equipment state per slot, kept across SetEquipped calls so the icon layout can reflect
        /// both slots at once.
        /// </summary>
        private bool m_toolEquipped;
        private bool m_wearEquipped;

        private void Start()
        {
            // Zeroes the raw z component of the local rotation quaternion and keeps x, y and w
            // unchanged.
            transform.localRotation = new Quaternion(transform.localRotation.x, transform.localRotation.y, 0, transform.localRotation.w);
        }
        
        private void OnEnable()
        {
            // Makes the card visual visible again whenever this component is enabled.
            m_cardObject.SetActive(true);

            for (int i = 0; i < HouseSlotGraphics.Count; i++)
            {
                // Each house slot graphic is given the card it belongs to.
                HouseSlotGraphics[i].SetHouseParent(m_stackable.Card);
            }

            if (m_stackable != null && m_stackable.Card != null && m_stackable.Card.CardBehavior != null)
            {
                CardTag tag = m_stackable.Card.CardBehavior.Tag;

                // Only cards whose tag equals Structure or Plant exactly, and whose config allows
                // more than one use, show the use counter; for example 3 uses shows the remaining
                // count over the rarity-adjusted total.
                if (tag == CardTag.Structure || tag == CardTag.Plant)
                {
                    if (m_stackable.Card.CardBehavior.Config.Uses > 1)
                    {
                        m_structureIndicatorAnim.PlayEnteryAnimations();
                        m_structureIndicatorRemainingUsesTXT.text = m_stackable.Card.RemainingUses.ToString();
                        m_structureIndicatorTotalUsesTXT.text = Singleton<CardRarityManager>.Instance.GetCardUses(m_stackable.Card.CardBehavior.Config, m_stackable.Card.Rarity).ToString();
                        // The early return leaves the counter background as it is; every other
                        // case falls through and hides it.
                        return;
                    }
                }
            }

            m_structureIndicatorBG.SetActive(false);
        }

        /// <summary>
        /// Refreshes both counter texts after a use is spent; it assumes the card and its behavior
        /// are present, unlike OnEnable.
        /// </summary>
        public void UpdateStructureUses()
        {
            m_structureIndicatorRemainingUsesTXT.text = m_stackable.Card.RemainingUses.ToString();
            m_structureIndicatorTotalUsesTXT.text = Singleton<CardRarityManager>.Instance.GetCardUses(m_stackable.Card.CardBehavior.Config, m_stackable.Card.Rarity).ToString();
        }

        /// <summary>
        /// After the base sort, a card with a child is placed one order below that child, so the
        /// child card is drawn on top of it.
        /// </summary>
        public override void SortingToTop()
        {
            base.SortingToTop();
            if (m_stackable.Child != null)
                m_sortingGroup.sortingOrder = m_stackable.Child.Card.Graphics.SortingGroup.sortingOrder - 1;
        }
        
        /// <summary>
        /// The config must be stored before anything else, because the name, base, element, art,
        /// storage and rarity steps below all read m_cardDataConfig.
        /// </summary>
        public void ChangeGraphics(CardDataConfig p_cardDataConfig, CardRarity p_rarity, Element p_element)
        {
            m_cardDataConfig = p_cardDataConfig;
            ChangeCardName((string)p_cardDataConfig.NewCardName);
            // The card's own base becomes the original, so ChangeCardBaseToOriginal and later grey
            // or red switches can return to it.
            m_originalCardBase = p_cardDataConfig.CardBase;
            ChangeCardBaseToOriginal();

            // The house slot parent is shown when the tag has the House bit set, even combined
            // with other flags.
            m_houseSlotGraphicsParent.SetActive((p_cardDataConfig.Tag & CardTag.House) != 0);

            // All slot graphics are hidden and then the first HouseSlotsAmount are shown; with 4
            // graphics and an amount of 2, indices 0 and 1 end up visible.
            for (int i = 0; i < HouseSlotGraphics.Count; i++)
            {
                HouseSlotGraphics[i].gameObject.SetActive(false);
            }
            
            for (int i = 0; i < p_cardDataConfig.HouseSlotsAmount; i++)
            {
                HouseSlotGraphics[i].gameObject.SetActive(true);
            }
            
            ChangeMainArt(p_cardDataConfig.MainArtTexture);
            // Clearing storage runs after ChangeMainArt; both clears keep an add-on texture the
            // config defines, and SetStoredAmount(0) turns the coin values on before SetRarity
            // decides whether the price is shown.
            SetStoredAmount(0);
            SetStoredItem(null);
            SetElement(p_element);
            SetRarity(p_rarity);

            // Shows or hides the new-card badge for the just-assigned config.
            EvaluateNewCardIcon();

            // Same use-counter rule as OnEnable, but a flag is used instead of returning so the
            // depleted styling below still runs.
            bool l_showUses = false;
            
            if (m_stackable != null && m_stackable.Card != null && m_stackable.Card.CardBehavior != null)
            {
                CardTag tag = m_stackable.Card.CardBehavior.Tag;

                if (tag == CardTag.Structure || tag == CardTag.Plant)
                {
                    if (m_stackable.Card.CardBehavior.Config.Uses > 1)
                    {
                        m_structureIndicatorAnim.PlayEnteryAnimations();
                        m_structureIndicatorRemainingUsesTXT.text = m_stackable.Card.RemainingUses.ToString();
                        m_structureIndicatorTotalUsesTXT.text = Singleton<CardRarityManager>.Instance.GetCardUses(m_stackable.Card.CardBehavior.Config, m_stackable.Card.Rarity).ToString();
                        l_showUses = true;
                    }
                }
            }

            if (l_showUses == false)
            {
                m_structureIndicatorBG.SetActive(false);
            }

            // Runs last because ChangeCardBase replaces the background property blocks, and this
            // step adds saturation on top of the blocks it left.
            DepletedCard(p_cardDataConfig.IsDepletedCard);
        }

        /// <summary>
        /// Depleted cards are desaturated to 0.3 and tinted grey; other cards get saturation 1 and
        /// white, so calling this again fully reverses the look.
        /// </summary>
        private void DepletedCard(bool p_isDepleted)
        {
            MaterialPropertyBlock l_materialBG = new MaterialPropertyBlock();
            // The current block is read first so the background texture set by ChangeCardBase
            // stays while only _Saturation changes.
            m_background01.GetPropertyBlock(l_materialBG);
            
            if (p_isDepleted)
            {
                m_nameContainer.material = m_nameContainerDepletedMTR;
                m_nameContainer.color = m_depletedColor;
                
                l_materialBG.SetFloat("_Saturation", 0.3f);
                m_background01.SetPropertyBlock(l_materialBG);
                // Both background layers get the same block, so they always share texture and
                // saturation.
                m_background02.SetPropertyBlock(l_materialBG);

                // These renderers are changed through their material property, which in Unity
                // gives each renderer its own material instance rather than changing a shared
                // asset.
                m_floor.material.SetFloat("_Saturation", 0.3f);
                m_mainArt.material.SetFloat("_Saturation", 0.3f);
                
                m_border.material.SetFloat("_Saturation", 0.3f);
                m_border.color = m_depletedColor;
                
                return;
            }

            m_nameContainer.material = m_nameContainerNormalMTR;
            m_nameContainer.color = m_whiteColor;
                
            l_materialBG.SetFloat("_Saturation", 1f);
                
            m_background01.SetPropertyBlock(l_materialBG);
            m_background02.SetPropertyBlock(l_materialBG);

            m_floor.material.SetFloat("_Saturation", 1f);
            m_mainArt.material.SetFloat("_Saturation", 1f);
            
            m_border.material.SetFloat("_Saturation", 1f);
            m_border.color = m_whiteColor;
        }

        public Transform NameTransform()
        {
            return m_nameTMP.transform;
        }

        /// <summary>
        /// Skipped until ChangeGraphics has stored a config, because ChangeCardName reads its tag.
        /// </summary>
        public void UpdateCardName(string p_name)
        {
            if (m_cardDataConfig != null)
            {
                ChangeCardName(p_name);
            }
        }

        /// <summary>
        /// The foil effect is active only for FOIL and the golden effect only for GOLDEN. Each
        /// branch still turns the other effect off, so switching rarity never leaves both effects
        /// on.
        /// </summary>
        public void SetRarity(CardRarity p_rarity)
        {
            if (p_rarity == CardRarity.FOIL)
            {
                m_goldenEffect.ActiveGolden(p_rarity == CardRarity.GOLDEN);

                m_foilBehavior.ActiveFoil(p_rarity == CardRarity.FOIL);
            }
            else if (p_rarity == CardRarity.GOLDEN)
            {
                m_foilBehavior.ActiveFoil(p_rarity == CardRarity.FOIL);

                m_goldenEffect.ActiveGolden(p_rarity == CardRarity.GOLDEN);
            }
            else
            {
                m_foilBehavior.ActiveFoil(false);

                m_goldenEffect.ActiveGolden(false);
            }
            
            // The shine object is active for SHINY and GOLDEN, but not for FOIL.
            m_shinyEffect.SetActive(p_rarity == CardRarity.SHINY || p_rarity == CardRarity.GOLDEN);

            // SHINY art uses shader slot 2 and every other rarity uses slot 1.
            if (p_rarity == CardRarity.SHINY)
            {
                m_mainArt.material.SetInt("_SelectSlot", 2);
            }
            else
            {
                m_mainArt.material.SetInt("_SelectSlot", 1);
            }
            
            // Sell value comes from the rarity manager using both the config and the rarity, so it
            // is refreshed on every rarity change.
            ChangeSellValueVFX(Singleton<CardRarityManager>.Instance.GetCardPrice(m_cardDataConfig, p_rarity));

            // The AP counter is filled from the same price lookup and hidden when that value is
            // zero or negative.
            l_apValue = Singleton<CardRarityManager>.Instance.GetCardPrice(m_cardDataConfig, p_rarity);
            m_apValueTMP.text = l_apValue.ToString();
            m_apValuesParent.SetActive(l_apValue > 0);
        }

        /// <summary>
        /// Catalyst cards return at once, leaving the element icon in whatever state it already
        /// had.
        /// </summary>
        private void SetElement(Element p_element)
        {
            if (m_cardDataConfig.Tag.HasFlag(CardTag.Catalyst))
            {
                return;
            }
            
            // No element, or a tag equal to Equipment exactly, hides the icon; a tag that only
            // includes Equipment among other flags still shows an element.
            if (p_element == Element.None || m_cardDataConfig.Tag == CardTag.Equipment)
            {
                m_elementParent.SetActive(false);
                return;
            }

            // The white, shadow and main element renderers all show the same icon sprite.
            m_elementWhite.sprite = m_iconMatcherConfig.GetIcon(p_element);
            m_elementShadow.sprite = m_elementWhite.sprite;
            m_element.sprite = m_elementWhite.sprite;
            m_elementParent.SetActive(true);
        }

        /// <summary>
        /// Toggles soot, then reapplies the element icon so the icon matches the element passed in.
        /// </summary>
        public void SetSoot(bool p_soot, Element p_element)
        {
            m_sootEffect.ActiveSoot(p_soot);

            SetElement(p_element);
        }

        /// <summary>
        /// Floor and main art use the same texture; the add-on layer is switched on only when the
        /// config provides one.
        /// </summary>
        public void ChangeMainArt(Texture p_mainArtTexture)
        {
            m_floor.material.SetTexture("_CardTex", p_mainArtTexture);

            m_mainArt.material.SetTexture("_CardTex", p_mainArtTexture);

            if (m_cardDataConfig.AddOnMainArtTexture != null)
            {
                m_mainArt.material.SetInt("_UseAddTex", 1);
                m_mainArt.material.SetTexture("_AddTex", m_cardDataConfig.AddOnMainArtTexture);
            }
            else
            {
                m_mainArt.material.SetInt("_UseAddTex", 0);
            }
        }

        /// <summary>
        /// Reuses the element icon slot to show a tool or wear icon instead of an element.
        /// </summary>
        public void SetEquipmentSlotTypeIcon(EquipmentSlot p_equipmentSlot)
        {
            if (p_equipmentSlot == EquipmentSlot.TOOL)
            {
                l_tempIconSprite = m_toolIcon;
            }
            else if (p_equipmentSlot == EquipmentSlot.WEAR)
            {
                l_tempIconSprite = m_wearIcon;
            }

            m_elementWhite.sprite = l_tempIconSprite;
            m_elementShadow.sprite = l_tempIconSprite;
            m_element.sprite = l_tempIconSprite;
            m_elementParent.SetActive(true);
        }

        /// <summary>
        /// An empty name is ignored and the current text stays.
        /// </summary>
        public void ChangeCardName(string p_newName)
        {
            if(p_newName != "")
            {
                // Blueprint is checked before Route, so a card with both flags gets the blueprint
                // title: localized title in upper case, a colon, then the given name.
                if (m_cardDataConfig.Tag.HasFlag(CardTag.Blueprint))
                {
                    m_nameTMP.text = m_newBlueprintTitle.ToUpper() + ": " + p_newName;
                }
                else if (m_cardDataConfig.Tag.HasFlag(CardTag.Route))
                {
                    // Route cards ignore the given name and use the formatted name from the route
                    // catalogue entry for this card.
                    l_tempRouteConfig = Singleton<CardCreator>.Instance.RouteCatalogue.GetRouteByCard(m_cardDataConfig);

                    if (l_tempRouteConfig != null)
                    {
                        m_nameTMP.text = l_tempRouteConfig.FormatedRouteName;
                    }
                    else
                    {
                        // Without a catalogue entry the previous name text is kept and only an
                        // error is logged.
                        Debug.LogError("Cannot set card name, the card should be added into route catalogue");
                    }
                }
                else
                {
                    m_nameTMP.text = p_newName;
                }
            }
        }

        /// <summary>
        /// Border, name container, its shadow and name color always follow the new base; the
        /// background texture changes only in the branches below.
        /// </summary>
        private void ChangeCardBase(CardBaseDataConfig p_cardBase)
        {
            m_border.sprite = p_cardBase.Border;
            m_nameContainer.sprite = p_cardBase.NameContainer;
            m_nameContainerShadow.sprite = p_cardBase.NameContainer;
            m_nameTMP.color = p_cardBase.NameColor;

            // A new, empty block replaces whatever the backgrounds had, so a saturation set
            // earlier by DepletedCard is dropped when a branch applies it.
            MaterialPropertyBlock l_materialBG = new MaterialPropertyBlock();
            // Original and grey bases use the normal background art; red uses the enemy art only
            // when the config has it, and otherwise the backgrounds keep their previous block.
            if (p_cardBase == m_originalCardBase || p_cardBase == m_greyCardBase)
            {
                l_materialBG.SetTexture("_CardTex", m_cardDataConfig.BGArtTexture);
                m_background01.SetPropertyBlock(l_materialBG);
                m_background02.SetPropertyBlock(l_materialBG);
            }
            else if (p_cardBase == m_redCardBase && m_cardDataConfig.EnemyBGArtTexture != null)
            {
                l_materialBG.SetTexture("_CardTex", m_cardDataConfig.EnemyBGArtTexture);
                m_background01.SetPropertyBlock(l_materialBG);
                m_background02.SetPropertyBlock(l_materialBG);
            }
        }

        public void ChangeCardBaseToOriginal()
        {
            ChangeCardBase(m_originalCardBase);
        }

        public void ChangeCardBaseToGrey()
        {
            ChangeCardBase(m_greyCardBase);
        }

        public void ChangeCardBaseToRed()
        {
            ChangeCardBase(m_redCardBase);
        }

        /// <summary>
        /// Only the main art changes; the floor keeps the texture from ChangeMainArt.
        /// </summary>
        public void SetAsOccupiedHouse(bool p_occupied)
        {
            if (p_occupied)
            {
                m_mainArt.material.SetTexture("_CardTex", m_cardDataConfig.MainArtOccupiedTexture);
            }
            else
            {
                m_mainArt.material.SetTexture("_CardTex", m_cardDataConfig.MainArtTexture);
            }
        }

        /// <summary>
        /// No sound plays until the save-loading flag reports the game as loaded, so cards created
        /// before that point appear silently.
        /// </summary>
        public void PlayCreationVFX()
        {
            if (IsSaveLoading.IS_GAME_LOADED == false)
            {
                return;
            }

            m_audioPlayer.Play(SFX.CardAppear);
        }

        /// <summary>
        /// A zero or negative value hides the coin display; the text is still updated.
        /// </summary>
        public void ChangeSellValueVFX(int p_value)
        {
            m_valueTMP.text = p_value.ToString();

            m_valuesParent.SetActive(p_value > 0);
        }

        public void ActiveRockSlideObject()
        {
            m_rockSlideAnim.gameObject.SetActive(true);
        }

        public void PlayRockSlideWarningAnim()
        {
            m_rockSlideAnim.PlayEnteryAnimations();
        }

        /// <summary>
        /// Records only the slot passed in and keeps the other slot's earlier state; any other slot
        /// value changes nothing but still redraws the icons.
        /// </summary>
        public void SetEquipped(bool p_equipped, EquipmentSlot p_equipSlot)
        {
            switch (p_equipSlot)
            {
                case EquipmentSlot.TOOL:
                {
                    m_toolEquipped = p_equipped;
                    break;
                }
                case EquipmentSlot.WEAR:
                {
                    m_wearEquipped = p_equipped;
                    break;
                }
            }

            // One equipped item goes in the top position; with both, tool is on top and wear
            // below; with none, both are hidden. Only the shadow renderers' objects are switched
            // on or off.
            if (m_toolEquipped && m_wearEquipped == false)
            {
                m_topEquipmentIconShadow.sprite = m_toolIcon;
                m_topEquipmentIcon.sprite = m_toolIcon;
                m_bottomEquipmentIconShadow.gameObject.SetActive(false);
                m_topEquipmentIconShadow.gameObject.SetActive(true);
            }
            else if (m_toolEquipped == false && m_wearEquipped)
            {
                m_topEquipmentIconShadow.sprite = m_wearIcon;
                m_topEquipmentIcon.sprite = m_wearIcon;
                m_bottomEquipmentIconShadow.gameObject.SetActive(false);
                m_topEquipmentIconShadow.gameObject.SetActive(true);
            }
            else if (m_toolEquipped && m_wearEquipped)
            {
                m_topEquipmentIconShadow.sprite = m_toolIcon;
                m_topEquipmentIcon.sprite = m_toolIcon;
                m_bottomEquipmentIconShadow.sprite = m_wearIcon;
                m_bottomEquipmentIcon.sprite = m_wearIcon;
                m_topEquipmentIconShadow.gameObject.SetActive(true);
                m_bottomEquipmentIconShadow.gameObject.SetActive(true);
            }
            else
            {
                m_topEquipmentIconShadow.gameObject.SetActive(false);
                m_bottomEquipmentIconShadow.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Null removes the stored item overlay unless the card config has its own add-on texture;
        /// a stored item replaces any add-on texture with its first main art sprite.
        /// </summary>
        public void SetStoredItem(CardDataConfig p_cardDataConfig)
        {
            if (p_cardDataConfig == null)
            {
                if (m_cardDataConfig.AddOnMainArtTexture == null)
                {
                    m_mainArt.material.SetInt("_UseAddTex", 0);
                    m_mainArt.material.SetTexture("_AddTex", null);
                }
            }
            else
            {
                m_mainArt.material.SetInt("_UseAddTex", 1);
                m_mainArt.material.SetTexture("_AddTex", p_cardDataConfig.MainArt(0).texture);
                // Placement of the stored item art comes from the serialized tiling, offset, size
                // and rotation values.
                m_mainArt.material.SetVector("_AddTexTilingOffset", m_storeTextureTillingConfig);
                m_mainArt.material.SetVector("_AddTexFinalOffsetWobbleStrength", m_storeTextureOffsetConfig);
                m_mainArt.material.SetFloat("_AddTexSize", m_storeTextureSize);
                m_mainArt.material.SetFloat("_AddTexRotation", m_storeTextureRotation);
            }
        }

        /// <summary>
        /// Zero or less hides the count and turns the coin values back on; a positive amount shows
        /// the count, hides the coin values and plays the storage animation.
        /// </summary>
        public void SetStoredAmount(int p_amount)
        {
            if(p_amount <= 0)
            {
                // The add-on layer is cleared only if the card has no add-on texture of its own,
                // so that texture is never removed here.
                if (m_cardDataConfig.AddOnMainArtTexture == null)
                {
                    m_mainArt.material.SetInt("_UseAddTex", 0);
                    m_mainArt.material.SetTexture("_AddTex", null);
                }

                m_storedAmountTMP.text = "";
                m_storedAmountParent.SetActive(false);
                m_valuesParent.SetActive(true);
            }
            else
            {
                m_storedAmountTMP.text = p_amount.ToString();
                m_storedAmountParent.SetActive(true);
                m_valuesParent.SetActive(false);
                
                m_storedItemAnimation.PlayEnteryAnimations();
            }
        }

        public void SetRotateBasedOnMouseState(bool p_state)
        {
            m_rotateBasedOnMouse.gameObject.SetActive(p_state);
        }

        /// <summary>
        /// Locking hides the drop shadow; unlocking hides all five lock visuals.
        /// </summary>
        public void SetLocked(bool p_state, Stackable p_stackable)
        {
            m_shadow.gameObject.SetActive(!p_state);

            if(p_state == false)
            {
                m_lockedStackBG.gameObject.SetActive(false);
                m_lockedStackBGBottom.gameObject.SetActive(false);
                m_cardLockRopeUpper.gameObject.SetActive(false);
                m_cardLockRopeBottom.gameObject.SetActive(false);
                m_lockedBG.gameObject.SetActive(false);
            }
            else
            {
                // In a stack of more than one card, the head shows the upper stack background and
                // the tip shows the bottom background and ropes; cards between them are not
                // changed.
                if (p_stackable.GetAllInStack().Count > 1)
                {
                    if (p_stackable == p_stackable.GetHeadOfStack())
                    {
                        m_lockedStackBG.gameObject.SetActive(p_state);
                        m_lockedStackBGBottom.gameObject.SetActive(false);
                        m_cardLockRopeUpper.gameObject.SetActive(false);
                        m_cardLockRopeBottom.gameObject.SetActive(false);
                        m_lockedBG.gameObject.SetActive(false);
                    }
                    if (p_stackable == p_stackable.GetTipOfStack())
                    {
                        m_lockedStackBG.gameObject.SetActive(false);
                        m_lockedStackBGBottom.gameObject.SetActive(p_state);
                        m_cardLockRopeUpper.gameObject.SetActive(p_state);
                        m_cardLockRopeBottom.gameObject.SetActive(p_state);
                        m_lockedBG.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // A card alone in its stack shows the ropes and the single-card locked
                    // background.
                    m_lockedStackBG.gameObject.SetActive(false);
                    m_lockedStackBGBottom.gameObject.SetActive(false);
                    m_cardLockRopeUpper.gameObject.SetActive(p_state);
                    m_cardLockRopeBottom.gameObject.SetActive(p_state);
                    m_lockedBG.gameObject.SetActive(p_state);
                }
            }
        }

        /// <summary>
        /// Progress drives both the cold indicator fill and the freeze strength of the ice sprite.
        /// </summary>
        public void SetColdProgress(float p_progress)
        {
            m_coldIndicator.material.SetFloat(s_progress, p_progress);
            m_freezeSPR.material.SetFloat(s_freezeParameter, p_progress);
            
            // Above 0.98 the frost smoke appears; dropping below 0.98 while it is showing shakes
            // the card, resets the crack effect and hides the smoke. A value of exactly 0.98
            // changes neither.
            if (m_freezeSmokeSPR.activeInHierarchy == false && p_progress > 0.98f)
            {
                m_freezeSmokeSPR.SetActive(true);
            }
            else if (m_freezeSmokeSPR.activeInHierarchy && p_progress < 0.98f)
            {
                UnfreezeClick(0);
                m_freezeSmokeSPR.SetActive(false);
            }
        }

        /// <summary>
        /// NaughtyAttributes shows this method as a button in the Unity inspector.
        /// </summary>
        [Button]
        public void PlayStorageFullPopUp()
        {
            l_tempPopUpData2.IgnoreGameTimeScale = true;
            // The storage-full message uses the localized text and the reused pop-up data field.
            l_tempPopUpData1.SetMessage(PopUpType.STORAGE_FULL, m_storageFullText.ToString());
            m_popUpBehavior.Play(l_tempPopUpData1);
        }

        public void PlayTaskSpeedAttributePopUp(Attributes p_attributes)
        {
            l_tempPopUpData2.IgnoreGameTimeScale = true;
            // Shows the task speed value from the given attributes in a reused attribute pop-up.
            l_tempPopUpData2.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.TaskSpeed, p_attributes.taskSpeed, 1.3f);
            m_popUpBehavior.Play(l_tempPopUpData2);
        }

        /// <summary>
        /// Switches the cold indicator and the ice overlay together; ColdActive reports the
        /// indicator part.
        /// </summary>
        public void SetCold(bool p_state) 
        {
            m_coldIndicatorParent.SetActive(p_state);
            m_freezeSPR.gameObject.SetActive(p_state);
        }

        /// <summary>
        /// Every call shakes the card; progress of 1 or more plays the final crack burst and resets
        /// the crack parameter to 0, while smaller values set the crack parameter to the progress,
        /// for example 0.4.
        /// </summary>
        public void UnfreezeClick(float p_progress)
        {
            m_shakeCard.PlayEnteryAnimations();
            
            if (p_progress >= 1)
            {
                m_crackFreezeFinalVFX.Play();
                m_crackFreezeClickVFX.Play();

                m_freezeSPR.material.SetFloat(s_crackClickParameter, 0f);
            }
            else
            {
                m_freezeSPR.material.SetFloat(s_crackClickParameter, p_progress);
                m_crackFreezeClickVFX.Play();
            }
        }

        /// <summary>
        /// The heat marker is scaled to 13 times the given scale, so 2 gives 26; switching it off
        /// resets the scale to 13.
        /// </summary>
        public void ActiveFreezeHeat(bool p_state, float p_scale)
        {
            if (p_state == false)
            {
                p_scale = 1;
            }
            
            m_heatOnSnowRouteSPR.gameObject.SetActive(p_state);
            m_heatOnSnowRouteSPR.localScale = Vector3.one * p_scale * 13;
        }

        public void SetAttractsThunder(bool p_active)
        {
            m_attractsThunderVFX.SetActive(p_active);
        }

        /// <summary>
        /// Returns overlays to defaults: counter, rock slide, sell silhouette and equipment icons
        /// hidden, shadow shown, layer unlocked and default sorting restored.
        /// </summary>
        public void ResetInstance()
        {
            m_structureIndicatorBG.SetActive(false);
            m_rockSlideAnim.gameObject.SetActive(false);
            m_sellCardSilhouette.gameObject.SetActive(false);
            m_shadow.gameObject.SetActive(true);
            m_topEquipmentIconShadow.gameObject.SetActive(false);
            m_bottomEquipmentIconShadow.gameObject.SetActive(false);

            // Status effect icons are optional references and are skipped when not assigned.
            if (m_positiveStatusEffectIcon != null)
            {
                m_positiveStatusEffectIcon.SetActive(false);
            }
            if (m_negativeStatusEffectIcon != null)
            {
                m_negativeStatusEffectIcon.SetActive(false);
            }
            
            
            IsLayerChangeLocked = false;
            SortingToDefault();
        }

        /// <summary>
        /// Turns the unlink hover animation on for every house slot graphic, including hidden ones.
        /// </summary>
        public void SetupHouseHoverUnlink()
        {
            for (int i = 0; i < HouseSlotGraphics.Count; i++)
            {
                HouseSlotGraphics[i].SetUnlinkAnimation(true);
            }
        }

        /// <summary>
        /// Turns the unlink hover animation off for every house slot graphic.
        /// </summary>
        public void SetupHouseHoverStandard()
        {
            for (int i = 0; i < HouseSlotGraphics.Count; i++)
            {
                HouseSlotGraphics[i].SetUnlinkAnimation(false);
            }
        }

        /// <summary>
        /// Does nothing without a badge or a config; during the intro the card is only registered
        /// as seen and the badge is left as it is.
        /// </summary>
        public void EvaluateNewCardIcon()
        {
            if (m_newCardIcon != null && m_cardDataConfig != null)
            {
                if (Tutorial.IN_INTRO)
                {
                    Singleton<GameDataManager>.Instance.RegisterSeenCard(m_cardDataConfig);
                }
                else
                {
                    // Unseen cards get the badge reset to its start transforms and played in; seen
                    // cards have it hidden at once.
                    if (Singleton<GameDataManager>.Instance.HasSeenCard(m_cardDataConfig) == false)
                    {
                        m_newCardIcon.SetInitialTransforms();
                        m_newCardIcon.gameObject.SetActive(true);
                        m_newCardIcon.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                    }
                    else
                    {
                        m_newCardIcon.gameObject.SetActive(false);
                    }
                }
            }
        }

        public void SetCardAsSeen()
        {
            if (m_newCardIcon != null)
            {
                // Acts only on a visible badge that is not animating; it then plays the exit
                // animation, hides the badge when it ends, and registers the card as seen.
                if (m_newCardIcon.gameObject.activeSelf && m_newCardIcon.Animating == false)
                {
                    m_newCardIcon.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                    {
                        m_newCardIcon.gameObject.SetActive(false);
                    });
                
                    Singleton<GameDataManager>.Instance.RegisterSeenCard(m_cardDataConfig);
                }
            }
            
            // The event warning is always asked to clear here, even when the badge was not
            // touched.
            SetEventWarning(false);
        }

        public void PlayShakeOnce()
        {
            m_shakeCard.PlayEnteryAnimations();
        }

        /// <summary>
        /// Starts or stops the looping shake; PlayShakeOnce plays a single shake instead.
        /// </summary>
        public void PlayShakeLoop(bool p_state)
        {
            if (p_state)
            {
                m_shakeLoop.PlayLoopShake();
            }
            else
            {
                m_shakeLoop.StopLoopShake();
            }
        }

        /// <summary>
        /// Without an event icon reference the call is ignored.
        /// </summary>
        public void SetEventWarning(bool p_state)
        {
            if (m_eventCardIcon == null)
            {
                return;
            }
            
            // Showing resets and replays the entry animation on every call, even if the icon is
            // already visible.
            if (p_state)
            {
                m_eventCardIcon.SetInitialTransforms();
                m_eventCardIcon.gameObject.SetActive(true);
                m_eventCardIcon.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            }
            else
            {
                // Hiding runs only if the icon is visible and idle; it plays the exit animation
                // and deactivates the icon when that finishes, so a hide during an animation is
                // skipped.
                if (m_eventCardIcon.gameObject.activeSelf && m_eventCardIcon.Animating == false)
                {
                    m_eventCardIcon.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                    {
                        m_eventCardIcon.gameObject.SetActive(false);
                    });
                }
            }
        }
    }
}
