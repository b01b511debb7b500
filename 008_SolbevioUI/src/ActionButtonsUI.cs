/*
 * Runs the in-game action bar: hint, store, recipes, pause and fast-forward buttons, plus four
 * key-label texts. Awake attaches click handlers that forward to the UI manager, the store and
 * recipes windows, or the GameTime singleton. It also fills the labels, and they are refilled on
 * every localization event until OnDestroy unsubscribes. Start subscribes to time-scale and
 * window-state changes, and OnEnable replays the current time scale and window states so the
 * highlights match even after the object missed events while disabled. Each highlight is a
 * UIAnimationBehaviour whose entry animation marks a button selected and whose leave animation
 * unselects it.
 */
namespace Solbevio.UI
{
    using FMODUnity;
    using Solbevio.Adaptors;
    using LocalizedString = Solbevio.Adaptors.LocalizedString;
    using Solbevio.Audio;
    using Solbevio.GameMechanics;
    using Solbevio.Utilities;
    using UnityEngine;
    using UnityEngine.UI;
    using I2.Loc;
    using TMPro;

    public class ActionButtonsUI : MonoBehaviour
    {
        [Header("Buttons")]
        [SerializeField] private Button m_hintButton = null;
        [SerializeField] private Button m_storeButton = null;
        [SerializeField] private Button m_recipesButton = null;
        [SerializeField] private Button m_pauseButton = null;
        [SerializeField] private Button m_fastForwardButton = null;

        [Header("References")]
        [SerializeField] private StoresUI m_storesUI = null;

        [SerializeField] private RecipesUI m_recipesUI = null;
        [SerializeField] private InspectCardUI m_inspectCardUI = null;
        [SerializeField] private PauseUI m_pauseUI = null;
        [SerializeField]
        private GameObject m_topButtonsParent = null;
        [Header("Text")]
        [SerializeField]
        private TextMeshProUGUI m_shiftButtonText;
        [SerializeField]
        private LocalizedString m_shiftButtonLocalizedText;

        [SerializeField]
        private TextMeshProUGUI m_tabButtonText;
        [SerializeField]
        private LocalizedString m_tabButtonLocalizedText;

        [SerializeField]
        private TextMeshProUGUI m_spaceButtonText;
        [SerializeField]
        private LocalizedString m_spaceButtonLocalizedText;

        [SerializeField]
        private TextMeshProUGUI m_altButtonText;
        [SerializeField]
        private LocalizedString m_altButtonLocalizedText;
        [Header("Audio")]
        [SerializeField] private bool m_is3DAudio = false;

        [SerializeField] private EventReference m_appearActionButtonsSound = default;
        [SerializeField] private EventReference m_disappearActionButtonsSound = default;

        [Header("Hint button")]
        [SerializeField] private float m_hintButtonStandardYPosition = 0.0f;

        [SerializeField] private float m_hintButtonExplorationYPosition = 0.0f;
        [SerializeField] private RectTransform m_hintButtonRect = null;

        [Header("Animations")]
        [SerializeField] private UIAnimationBehaviour m_actionButtonsAnimations = null;

        [SerializeField] private UIAnimationBehaviour m_selectUnselectPauseButtonAnimations = null;
        [SerializeField] private UIAnimationBehaviour m_selectUnselectFastForwardButtonAnimations = null;
        [SerializeField] private UIAnimationBehaviour m_selectUnselectStoreButtonAnimations = null;
        [SerializeField] private UIAnimationBehaviour m_selectUnselectRecipesButtonAnimations = null;

        private Vector3 l_soundPos;

        /// <summary>
        /// Returns the object's world position projected onto the z = 0 plane, so (3, 2, -10)
        /// becomes (3, 2, 0); the backing field is overwritten on every read.
        /// </summary>
        public Vector3 SoundPos
        {
            get
            {
                l_soundPos = transform.position;
                l_soundPos.z = 0.0f;

                return l_soundPos;
            }
        }

        private void Awake()
        {
            // The static event would keep calling this component after it is destroyed, which is
            // why OnDestroy removes the same handler.
            LocalizationManager.OnLocalizeEvent += SetupActionButtonsTexts;
            m_hintButton.onClick.AddListener(() =>
            {
                Singleton<UIManager>.Instance.OpenStackpediaViaHintBTN();
            });

            m_storeButton.onClick.AddListener(() =>
            {
                // Clicks are ignored while the store's open/close animation is still running, so a
                // second click cannot toggle the window mid-transition; they are also ignored
                // while the shared STORE_BLOCKED flag is set.
                if (m_storesUI.EnableDisableAnimations.Animating || CanOpenUIWindow.STORE_BLOCKED) { return; }

                m_storesUI.ToggleWindow();
            });

            m_recipesButton.onClick.AddListener(() =>
            {
                // Same guard as the store button, using the recipes window's animation state and
                // RECIPES_BLOCKED.
                if (m_recipesUI.EnableDisableAnimations.Animating || CanOpenUIWindow.RECIPES_BLOCKED) { return; }

                m_recipesUI.ToggleWindow();
            });

            m_pauseButton.onClick.AddListener(() =>
            {
                Singleton<GameTime>.Instance.ToggleTimePauseSpeed();
            });

            m_fastForwardButton.onClick.AddListener(() =>
            {
                Singleton<GameTime>.Instance.ToggleTimeAccelerateSpeed();
            });
            // Fills the labels now rather than waiting for the first localize event.
            SetupActionButtonsTexts();
        }
        private void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= SetupActionButtonsTexts;

        }
        private void Start()
        {
            // Unity runs OnEnable before Start on first activation, so the initial highlight state
            // is already applied before these change events can arrive.
            Singleton<GameTime>.Instance.onTimeScaleChange += OnTimeChange;
            m_recipesUI.OnUIWindowStateChanged += TriggerRecipesButtonClickedAnimation;
            m_storesUI.OnUIWindowStateChanged += TriggerStoreButtonClickedAnimation;
        }

        private void OnEnable()
        {
            // Passes the current time scale as if it had just changed; OnTimeChange ignores the
            // preparation-UI argument.
            OnTimeChange(GameTime.TimeScale, false);
            TriggerRecipesButtonClickedAnimation(m_recipesUI.IsActive);
            TriggerStoreButtonClickedAnimation(m_storesUI.IsActive);
        }


        /// <summary>
        /// Each LocalizedString is assigned directly to a string property, relying on its
        /// conversion to the current language's text.
        /// </summary>
        private void SetupActionButtonsTexts()
        {
            m_shiftButtonText.text = m_shiftButtonLocalizedText;
            m_altButtonText.text = m_altButtonLocalizedText;
            m_spaceButtonText.text = m_spaceButtonLocalizedText;
            m_tabButtonText.text = m_tabButtonLocalizedText;

        }
        /// <summary>
        /// Maps the time scale to highlights: 0 selects pause and unselects fast-forward, and
        /// exactly 1 unselects both. Any other positive value, such as 2, unselects pause and
        /// selects fast-forward. Negative values change nothing.
        /// </summary>
        private void OnTimeChange(float p_time, bool p_showPreparationUI)
        {
            if (p_time == 0)
            {
                m_selectUnselectPauseButtonAnimations.PlayEnteryAnimations();
                m_selectUnselectFastForwardButtonAnimations.PlayLeaveAnimations();
            }
            else if (p_time > 0)
            {
                m_selectUnselectPauseButtonAnimations.PlayLeaveAnimations();
                if (p_time == 1)
                {
                    m_selectUnselectFastForwardButtonAnimations.PlayLeaveAnimations();
                }
                else
                {
                    m_selectUnselectFastForwardButtonAnimations.PlayEnteryAnimations();
                }
            }
        }

        /// <summary>
        /// Handles the store window's state event and the OnEnable resync: true plays the ENTRY
        /// (selected) animation, false plays the LEAVE one.
        /// </summary>
        public void TriggerStoreButtonClickedAnimation(bool p_active)
        {
            if (!p_active)
            {
                m_selectUnselectStoreButtonAnimations.PlayAnimations(UIAnimationType.LEAVE, null);
            }
            else
            {
                m_selectUnselectStoreButtonAnimations.PlayAnimations(UIAnimationType.ENTRY, null);
            }
        }

        /// <summary>
        /// Recipes counterpart of TriggerStoreButtonClickedAnimation, driven by the recipes
        /// window's state event.
        /// </summary>
        public void TriggerRecipesButtonClickedAnimation(bool p_active)
        {
            if (!p_active)
            {
                m_selectUnselectRecipesButtonAnimations.PlayAnimations(UIAnimationType.LEAVE, null);
            }
            else
            {
                m_selectUnselectRecipesButtonAnimations.PlayAnimations(UIAnimationType.ENTRY, null);
            }
        }

        public void SetupHintButtonStandardPosition()
        {
        }

        public void SetupHintButtonExplorationPosition()
        {
        }

        /// <summary>
        /// Flips the hint button and the top-button group independently based on activeInHierarchy.
        /// An object hidden only because an ancestor is inactive is therefore set active, not
        /// hidden.
        /// </summary>
        public void HideShwoTopButtons()
        {
            m_hintButtonRect.gameObject.SetActive(!m_hintButtonRect.gameObject.activeInHierarchy);
            m_topButtonsParent.SetActive(!m_topButtonsParent.activeInHierarchy);
        }
    }
}
