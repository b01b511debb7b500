/*
 * Stores the designer-set data for one kind of card as a Unity asset: tags, element, localized
 * texts, art, stacking rules, value, uses and sounds. Most fields are read through getters.
 * Several fields are shown or hidden in the inspector by NaughtyAttributes, depending on the
 * card's tags or whether the asset is a BattleCardDataConfig. Art is supplied as textures and
 * turned into sprites, either in OnValidate when the asset is edited or lazily in MainArt and
 * AddOnMainArt. A texture wider than MAX_TEXTURE_WIDTH is read as a strip whose second and third
 * quarters hold the normal and shiny art.
 */
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.Utilities;
using System;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CardData", menuName = "ScriptableObjects/Cards/Card Data", order = 1)]
    [Serializable]
    public class CardDataConfig : ScriptableObject
    {
        /// <summary>
        /// Widths above this mark a texture as a horizontal strip to be sliced into quarters rather
        /// than used whole; a width of exactly 2048 still counts as a single image.
        /// </summary>
        private const int MAX_TEXTURE_WIDTH = 2048;

        #region Properties

        [field: SerializeField]
        public bool IsInfoCard { get; private set; }

        /// <summary>
        /// Shown in the inspector only when the tags include House.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(m_isHouse))]
        public int HouseSlotsAmount { get; private set; }

        #region Private Properties

        [SerializeField] private CardBaseDataConfig cardBase;
        [SerializeField] private CardTag tags;
        [SerializeField] private Element element;
        [SerializeField] private bool preventItFromBeingFoil;
        [SerializeField] private bool isTallGrass;
        [SerializeField] private bool notDraggable;
        [SerializeField] private bool isCapturableStacka;
        [SerializeField] private bool isDepletedCard;
        [SerializeField] private bool isXPCard;


        /// <summary>
        /// Equipment-tagged cards hide these text fields and the value in the inspector; HideIf
        /// only affects the inspector, so the data stays serialized either way.
        /// </summary>
        [SerializeField, HideIf(nameof(m_isEquipment))]
        private LocalizedString newCardName;

        [SerializeField, HideIf(nameof(m_isEquipment))]
        private LocalizedString newDescription;

        [SerializeField, HideIf(nameof(m_isEquipment))]
        private LocalizedString newDescriptionGamepad;

        [SerializeField, HideIf(nameof(m_isEquipment))]
        private InputActionReference[] hasSpecificButtonOnDescription;


        [SerializeField, HideIf(nameof(m_isEquipment))]
        private LocalizedString newFlavourText;

        [SerializeField]
        private LocalizedString newInactiveText;

        [SerializeField]
        private Texture mainArtTexture;

        [SerializeField]
        private Texture addOnMainArtTexture;

        [SerializeField, ShowIf(nameof(m_isHouse))]
        private Texture mainArtOccupied;
        /// <summary>
        /// Serialized but read-only in the inspector, because MainArt, AddOnMainArt and OnValidate
        /// produce these sprites from the textures.
        /// </summary>
        [SerializeField, ReadOnly, ShowAssetPreview(128, 128)] private Sprite mainArt;
        [SerializeField, ReadOnly, ShowAssetPreview(128, 128)] private Sprite shinyMainArt;
        [SerializeField, ReadOnly, ShowAssetPreview(128, 128)] private Sprite addOnMainArt;
        [SerializeField, ShowAssetPreview(256, 256)] private Texture bgArtTexture;
        [SerializeField, ShowAssetPreview(256, 256)] private Texture m_enemyBgArtTexture;
        public bool IsUsingPlaceholderArt;

        [SerializeField] private Vector2 mainArtOffset;

        [SerializeField] private bool canStackInCombat;
        [SerializeField] private bool canStackDisabledSolbevio;

        [SerializeField, HideIf(nameof(m_isEquipment))]
        private int value;


        [SerializeField, ShowIf(nameof(m_isStorage))]
        private StorageConfig m_storageConfig;


        [SerializeField] private int apValue;
        [SerializeField] private bool showUsesOnHint;
        [SerializeField] private bool dontAutoUpdateStack;
        [SerializeField] private bool shouldSpawnAnotherCardAfterDespawn;

        /// <summary>
        /// Shown only when shouldSpawnAnotherCardAfterDespawn is set, and exposed through
        /// CardsToSpawnAfterDespawn.
        /// </summary>
        [SerializeField, ShowIf(nameof(shouldSpawnAnotherCardAfterDespawn))]
        private List<CardDataConfig> cardsToSpawnAfterThisDespawn;

        [Header("Route Mechanics")]
        [SerializeField] private bool m_isFireSource;
        [SerializeField] private bool m_attractsThunder;

        [Header("Audio")]

        [SerializeField] private EventReference m_useSound;

        /// <summary>
        /// Battle card configs show m_solbevioSound instead of m_cardSound; both fields stay
        /// serialized and readable through their getters.
        /// </summary>
        [SerializeField, HideIf(nameof(m_isBattleCardConfig))]
        private EventReference m_cardSound;

        [SerializeField, ShowIf(nameof(m_isBattleCardConfig))]
        private EventReference m_solbevioSound;

        [SerializeField] private bool shouldPlayNotifyTaskSound = false;

        /// <summary>
        /// Conditions used by the ShowIf/HideIf attributes above; because HasFlag is used, a card
        /// with several tags can match more than one of them.
        /// </summary>
        private bool m_isEquipment => tags.HasFlag(CardTag.Equipment);
        private bool m_isHouse => tags.HasFlag(CardTag.House);
        private bool m_isStorage => tags.HasFlag(CardTag.CardStorage);
        private bool m_isBattleCardConfig => this is BattleCardDataConfig;

        #endregion

        #region Getters

        public EventReference UseSound => m_useSound;
        public EventReference CardSound => m_cardSound;
        public EventReference SolbevioSound => m_solbevioSound;

        public bool IsCapturableStacka => isCapturableStacka;
        public InputActionReference[] GetHasSpecificButtonOnDescription => hasSpecificButtonOnDescription;

        public LocalizedString NewCardName => newCardName;

        /// <summary>
        /// The gamepad text is used only while the global input mode is GAMEPAD and the gamepad
        /// string converts to a non-null value; in every other case it falls back to
        /// newDescription.
        /// </summary>
        public LocalizedString NewDescription =>
            InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD && (string)newDescriptionGamepad != null
                ? newDescriptionGamepad
                : newDescription;

        public bool ShouldPlayNotifyTaskSound => shouldPlayNotifyTaskSound;
        public CardTag Tag => tags;
        public CardBaseDataConfig CardBase => cardBase;
        public Element Element => element;
        public LocalizedString NewFlavourText => newFlavourText;

        public LocalizedString NewInactiveText => newInactiveText;

        public bool IsXPCard => isXPCard;
        public bool ShouldSpawnAnotherCardAfterDespawn => shouldSpawnAnotherCardAfterDespawn;

        public bool GetPreventItFromBeingFoil => preventItFromBeingFoil;

        public List<CardDataConfig> CardsToSpawnAfterDespawn => cardsToSpawnAfterThisDespawn;

        public bool ListResultsOnMapUI => listResultOnMapUI;

        /// <summary>
        /// Textures wider than the limit are sliced. With width 4096 each quarter is 1024 px, so
        /// the normal sprite covers x 1024 to 2048 and the shiny one x 2048 to 3072, both full
        /// height, with a centered pivot and 100 pixels per unit. Wide slices are built once and
        /// reused. A narrower texture is rebuilt into one whole-image sprite on every call, and
        /// that sprite serves both rarities. The texture must be a Texture2D for the casts.
        /// </summary>
        public Sprite MainArt(CardRarity p_rarity = CardRarity.NORMAL)
        {
            if (mainArtTexture != null)
            {
                if (mainArtTexture.width > MAX_TEXTURE_WIDTH)
                {
                    if (mainArt == null)
                    {
                        mainArt = Sprite.Create((Texture2D)mainArtTexture,
                            new Rect(mainArtTexture.width / 4f, 0, mainArtTexture.width / 4f, mainArtTexture.height),
                            new Vector2(0.5f, 0.5f), 100f);
                    }

                    if (shinyMainArt == null)
                    {
                        shinyMainArt = Sprite.Create((Texture2D)mainArtTexture,
                            new Rect(mainArtTexture.width / 4f * 2f, 0, mainArtTexture.width / 4f,
                                mainArtTexture.height), new Vector2(0.5f, 0.5f), 100f);
                    }
                }
                else
                {
                    mainArt = Sprite.Create((Texture2D)mainArtTexture, new Rect(0, 0, mainArtTexture.width, mainArtTexture.height), new Vector2(.5f, .5f), 100f);
                    shinyMainArt = mainArt;
                }
            }

            // Only SHINY rarity gets the foil slice; every other rarity gets the normal art. With
            // no texture set this returns whatever sprites are already stored, which may be null.
            return p_rarity == CardRarity.SHINY ? shinyMainArt : mainArt;
        }

        /// <summary>
        /// Builds the add-on sprite from the whole add-on texture the first time it is needed and
        /// returns the cached sprite afterwards; when no texture is set it returns whatever sprite
        /// is stored.
        /// </summary>
        public Sprite AddOnMainArt()
        {
            if (addOnMainArtTexture != null && addOnMainArt == null)
            {
                addOnMainArt = Sprite.Create((Texture2D)addOnMainArtTexture,
                    new Rect(0, 0, addOnMainArtTexture.width, addOnMainArtTexture.height), new Vector2(.5f, .5f), 100f);
            }

            return addOnMainArt;
        }

        /// <summary>
        /// Prefers the assigned texture and otherwise falls back to the texture behind the stored
        /// main art sprite.
        /// </summary>
        public Texture MainArtTexture => mainArtTexture != null ? mainArtTexture : mainArt.texture;
        public Texture AddOnMainArtTexture => addOnMainArtTexture;
        public Texture MainArtOccupiedTexture => mainArtOccupied;
        public Vector2 MainArtOffset => mainArtOffset;
        public Texture BGArtTexture => bgArtTexture;
        public Texture EnemyBGArtTexture => m_enemyBgArtTexture;
        public bool CanStackInCombat => canStackInCombat;
        public bool CanStackDisabledSolbevio => canStackDisabledSolbevio;
        public bool Sellable => sellable;
        public int Value => value;
        public int ApValue => apValue;
        public int Uses => uses;
        public bool ShowUsesOnHint => showUsesOnHint;
        public IReadOnlyList<CardDataConfig> CanStackUnder => canStackUnder;
        public IReadOnlyList<CardTag> CanStackUnderTags => canStackUnderTags;
        public bool IsTallGrass => isTallGrass;
        public bool NotDraggable => notDraggable;
        public bool IsFireSource => m_isFireSource;
        public bool AttractsThunder => m_attractsThunder;
        public StorageConfig StorageConfig => m_storageConfig;
        public bool IsDepletedCard => isDepletedCard;

        #endregion

        #region External properties

        /// <summary>
        /// These fields are read through the getters above. Sellable and listResultOnMapUI default
        /// to true, uses defaults to 1, and the stacking lists start empty for a new asset.
        /// </summary>
        [SerializeField] private bool sellable = true;
        [SerializeField] private int uses = 1;
        [SerializeField] private List<CardDataConfig> canStackUnder = new();
        [SerializeField] private List<CardTag> canStackUnderTags = new();
        [SerializeField] private bool listResultOnMapUI = true;

        #endregion

        #endregion

        #region Behaviours

        #region Private methods

        /// <summary>
        /// Unity calls this in the editor when the asset loads or a value changes. A wide texture
        /// always regenerates both slices with the same rectangles as MainArt, so texture edits
        /// show at once; narrow textures are left to MainArt. If the texture field is empty but a
        /// sprite remains, the texture is recovered from that sprite, so MainArtTexture still has a
        /// source. The add-on sprite is built only when none is stored yet.
        /// </summary>
        private void OnValidate()
        {
            if (mainArtTexture != null && mainArtTexture.width > MAX_TEXTURE_WIDTH)
            {
                mainArt = Sprite.Create((Texture2D)mainArtTexture,
                    new Rect(mainArtTexture.width / 4f, 0, mainArtTexture.width / 4f, mainArtTexture.height),
                    new Vector2(.5f, .5f), 100f);
                shinyMainArt = Sprite.Create((Texture2D)mainArtTexture,
                    new Rect(mainArtTexture.width / 4f * 2f, 0, mainArtTexture.width / 4f, mainArtTexture.height),
                    new Vector2(.5f, .5f), 100f);
            }
            else if (mainArtTexture == null && mainArt != null)
            {
                mainArtTexture = mainArt.texture;
            }

            if (addOnMainArtTexture != null && addOnMainArt == null)
            {
                addOnMainArt = Sprite.Create((Texture2D)addOnMainArtTexture,
                    new Rect(0, 0, addOnMainArtTexture.width, addOnMainArtTexture.height), new Vector2(.5f, .5f), 100f);
            }
        }

        #endregion

        #endregion
    }
}
