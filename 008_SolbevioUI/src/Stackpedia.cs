/*
 * Keeps the game's catalogue of creatures, medals and tutorial entries, records which ones were
 * seen, captured or unlocked, and draws them as a two-page book. At startup the catalogue config
 * becomes a list of entries sorted by Id. The entries are grouped by element into pages the size
 * of the entry UI, with medal pages sorted last, and the tutorial states are split into pages of
 * twelve. m_currentPage indexes the creature and medal pages, while m_currentPageType records when
 * the tutorial section is shown instead. Capture, unlock and recoup calls change entry flags and
 * then refresh the seen and captured counts, which go out through onUpdateStackpedia. Page turns
 * snapshot both pages with cameras, play a flip animation and fill the new page one frame later,
 * and progress is saved per entry position through SaveHandlerManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using FMODUnity;
using LZTween;
using Solbevio.Adaptors;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Solbevio.SO;
using Solbevio.Cards;
using Solbevio.Audio;
using Solbevio.Save;
using Solbevio.Utilities;
using Solbevio.Localization;
using Solbevio.InputSystem;

namespace Solbevio.UI
{
    public class Stackpedia : MonoBehaviour, ISaveAndLoad
    {
        #region Sub Classes
        
        /// <summary>
        /// A page of entries that all share one element. Medal pages use Element.None.
        /// </summary>
        [System.Serializable]
        private class Page
        {
            /// <summary>
            /// BuildPages sets this from the first entry's tag: Badge gives MEDALS, anything else
            /// gives SOLBEVIO. A Page never holds TUTORIAL, because the tutorial section is kept
            /// separately in m_tutorialPages.
            /// </summary>
            public StackpediaPageType pageType;
            public Element element;
            public List<StackpediaEntry> entries;
        }
        
        [Serializable]
        public class StackpediaPage
        {
            public int pageNumber;
            public Element element;
            public List<StackpediaEntry> m_entries = new List<StackpediaEntry>();
        }

        #endregion Sub Classes

        #region Datas

        #region Anim

        [Header("Anim")]
        [SerializeField] private ExecuteInOrderAnim m_openAnim;
        [SerializeField] private ExecuteInOrderAnim m_closeAnim;

        #endregion Anim

        #region References

        [Header("References")]
        [SerializeField] private RectTransform m_parentCanvasRectTransform;
        [SerializeField] private CanvasGroup m_canvasGroup;
        /// <summary>
        /// Source of the creature entries, medal badges and tutorial entries read once by
        /// InitializeStackpedia.
        /// </summary>
        [SerializeField] private StackpediaCatalogueConfig m_stackpediaCatalogue;
        /// <summary>
        /// The number of these slots is the page size, through EntriesByPage, so changing the slot
        /// count changes how many entries each page holds and how many pages are built.
        /// </summary>
        [SerializeField] private List<StackpediaEntryUI> m_entriesUI;
        [SerializeField] private Button m_nextPageButton;
        [SerializeField] private Button m_previousPageButton;
        [SerializeField] private LocalizedString m_habitatsWord;
        [SerializeField] private LocalizedString m_abilitiesWord;
        [SerializeField] private ElementalAffinitiesConfig m_elementalAffinitiesConfig;
        [SerializeField] private IconMatcherConfig m_iconMatcherConfig;
        /// <summary>
        /// Looked up by GetElementOnPage to find the element sprite shown on a creature's page.
        /// </summary>
        [SerializeField] private ElementOnPage[] m_elementOnPage;
        [SerializeField] private EventReference m_openSound;
        [SerializeField] private EventReference m_closeSound;
        [SerializeField] private EventReference m_turnRightSound;
        [SerializeField] private EventReference m_turnLeftSound;
        [SerializeField] private UIAnimationBehaviour m_switchStackShiny;
        [SerializeField] private UIAnimationBehaviour m_captureAnim;
        [SerializeField] private GameObject m_solbevioContentPRT;
        [SerializeField] private GameObject m_medalsContentPRT;
        [SerializeField] private GameObject m_tutorialContentPRT;
        [SerializeField] private GameObject m_commonLeftPagePRT;
        [SerializeField] private GameObject m_tutorialLeftPagePRT;
        [SerializeField] private GameObject m_commonRightPagePRT;
        [SerializeField] private GameObject m_tutorialRightPagePRT;
        /// <summary>
        /// Cards whose entries TryRecoupInitials unlocks; they are matched to catalogue entries by
        /// reference.
        /// </summary>
        [SerializeField] private CardsCatalogueConfig m_initialSolbevios;

        #endregion References

        #region Tutorial

        [Header("Tutorial")]
        [SerializeField, ReadOnly] private List<StackpediaTutorialState> m_tutorialStates = new List<StackpediaTutorialState>();
        [SerializeField] private List<StackpediaTutorialEntryUI> m_tutorialEntriesUI;
        [SerializeField] private TextMeshProUGUI m_tutorialDescriptionTMP;
        [SerializeField, ReadOnly] private StackpediaTutorialState m_currentTutorialState;
        /// <summary>
        /// Rebuilt by BuildTutorialPages. After any build it holds at least one page, even if that
        /// page is empty, so index 0 is always valid.
        /// </summary>
        private List<List<StackpediaTutorialState>> m_tutorialPages = new List<List<StackpediaTutorialState>>();
        /// <summary>
        /// Index into m_tutorialPages. SetTutorialPage clamps it to the current page count.
        /// </summary>
        [SerializeField, ReadOnly] private int m_currentTutorialPage = 0;

        #endregion Tutorial

        #region Overview

        [Header("Overview")]
        [SerializeField] private TextMeshProUGUI m_catalogueTMP;
        [Header("Overview")]
        [SerializeField] private TextMeshProUGUI m_seenQTDTMP;
        [SerializeField] private TextMeshProUGUI m_capturedQTDTMP;

        #endregion Overview

        #region Advantages

        [Header("Advantages")]
        [SerializeField] private Image[] m_advantagesIMG;
        [SerializeField] private Image[] m_disvantagesIMG;

        #endregion Advantages

        #region Content

        [Header("Content UI References")]
        [SerializeField] private TextMeshProUGUI m_solbevioNameTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioDescriptionTMP;
        [SerializeField] private Image m_descriptionMask;
        [SerializeField] private Image m_solbevioArtIMG;
        [SerializeField] private GameObject m_capturedIconGO;
        [SerializeField] private GameObject m_foilIconGO;
        [SerializeField] private GameObject m_shinyIconGO;
        [SerializeField] private GameObject m_goldenIconGO;
        [SerializeField] private TextMeshProUGUI m_solbevioHabitatTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioAbilitiesTMP;
        [SerializeField] private Image m_solbevioElementIconIMG;
        /// <summary>
        /// Pixels trimmed from each side of the art, rounded to a whole number in SetSolbevioArt.
        /// </summary>
        [SerializeField] private float m_solbevioArtHorizontalCrop = 10f;

        #endregion Content

        #region Other

        [Header("Other")]
        [SerializeField, ReadOnly] private List<StackpediaEntry> m_stackpedia = new List<StackpediaEntry>();
        [SerializeField, ReadOnly] private List<StackpediaPage> m_stackpediaPages;
        /// <summary>
        /// Index into m_pages. It keeps its last value while the tutorial section is shown, so the
        /// tutorial branches read m_currentPageType instead.
        /// </summary>
        [SerializeField, ReadOnly] private int m_currentPage = default;
        [SerializeField, ReadOnly] private Element m_currentElement = default;

        #endregion Other

        #region Tabs

        [Header("Tabs")]
        [SerializeField] private List<Element> m_bookmarkElements;
        /// <summary>
        /// Needs at least two bookmarks, because InitializeStackpedia touches indexes 0 and 1. Each
        /// bookmark's element must also have a group in stackpediaCatalogueGroups.
        /// </summary>
        [SerializeField] private StackpediaBookmark[] m_tabs;
        [SerializeField] private StackpediaBookmark m_selectedTab;

        #endregion Tabs

        #region Bottom Tabs

        [Header("BottomTabs")]
        [SerializeField] private Image[] m_bottomTabs;
        [SerializeField] private AnimationCurve m_bottomTabsAnimCurve;
        [SerializeField] private float m_bottomTabsDefaultY;
        [SerializeField] private float m_bottomTabsDistanceToMove;
        /// <summary>
        /// Which bottom tab is raised: SOLBEVIO, TUTORIAL or MEDALS. This is the only state that
        /// records that the tutorial section is on screen.
        /// </summary>
        [SerializeField, ReadOnly] private StackpediaPageType m_currentPageType;
        [SerializeField] private float m_bottomTabsAnimDuration = 0.2f;

        #endregion Bottom Tabs

        #region Change Pages

        [Header("Change Page")]
        [SerializeField] private Camera m_leftPageCamera;
        [SerializeField] private Camera m_rightPageCamera;
        /// <summary>
        /// The turning page's snapshot goes into this texture, while the page cameras then go back
        /// to the left and right textures.
        /// </summary>
        [SerializeField] private RenderTexture m_waitTexture;
        [SerializeField] private RenderTexture m_leftTexture;
        [SerializeField] private RenderTexture m_rightTexture;
        [SerializeField] private ExecuteInOrderAnim m_animFlipPageToLeft;
        [SerializeField] private ExecuteInOrderAnim m_animFlipPageToRight;

        #endregion Change Pages

        #region Routes and Abilities

        [Header("Routes and Abilities")]
        [SerializeField] private UIStackpediaRouteSlot[] m_routeSlots;
        [SerializeField] private UIStackpediaAbilitySlot[] m_abilitiesSlots;

        #endregion Routes and Abilities

        #region Hover Hint

        [Header("Hover Hint")]
        [SerializeField] private HoverHintManager m_hoverHintManager;

        #endregion Hover Hint

        #region Medals Config

        [Header("Medals")]
        [SerializeField] private LocalizedString m_medalPageText;
        [SerializeField] private TextMeshProUGUI m_medalDescriptionTMP;
        [SerializeField] private GameObject m_medalDescriptionSeparator1;
        [SerializeField] private GameObject m_medalDescriptionSeparator2;
        [SerializeField] private UIAnimationBehaviour m_onMedalPageAnim;
        [SerializeField] private ExecuteInOrderAnim m_openOnMedals;
        [SerializeField] private ExecuteInOrderAnim m_closeOnMedals;
        /// <summary>
        /// Built once from the catalogue badges by whichever of CreateMedalPages or FillMedals runs
        /// first. FillMedals rewrites the flags later.
        /// </summary>
        [SerializeField, ReadOnly] private List<StackpediaEntry> m_medals = new List<StackpediaEntry>();
        /// <summary>
        /// True while the normal art is shown and false after SwitchStackArtShiny shows the shiny
        /// art. SetContent sets it back to true.
        /// </summary>
        private bool l_normalArt = true;
        /// <summary>
        /// Card configs found in the loaded save. RecoupSolbevio skips these unless it is forced.
        /// </summary>
        private List<CardDataConfig> l_loadedEntries = new List<CardDataConfig>(); 

        #endregion Medals Config

        #region Misc

        public int CurrentPage => m_currentPage;
        /// <summary>
        /// Static, so it is shared by every instance. It becomes true as soon as OpenClose opens
        /// the book, and false only once the close animation has finished.
        /// </summary>
        public static bool Open { get; set; }
        /// <summary>
        /// Page size for BuildPages, equal to the number of entry UI slots.
        /// </summary>
        private int EntriesByPage => m_entriesUI.Count;
        [field: SerializeField, ReadOnly] public StackpediaEntry CurrentEntry { get; private set; }
        /// <summary>
        /// Awake subscribes FillMedals, so other code invokes this with the badges it currently
        /// holds.
        /// </summary>
        public Action<List<CardDataConfig>> OnGetCurrentBadges;
        private bool m_fromInspect = default;
        private bool m_fromCapture = false;
        /// <summary>
        /// Entries keyed by element. Creature entries use their card's element and medals all share
        /// Element.None. Bookmarks and BuildPages both read from it.
        /// </summary>
        private Dictionary<Element, List<StackpediaEntry>> stackpediaCatalogueGroups;
        public static Action<CardDataConfig> OnCapturedSolbevio;
        public static Action OnCapturedInitialSolbevio;
        public static Action<BattleCardDataConfig> onUnlockSolbevio;
        /// <summary>
        /// Arguments are seen, captured and capturedOnly, in that order.
        /// </summary>
        public static Action<int, int, int> onUpdateStackpedia;
        public static Action<List<StackpediaTutorialEntryConfig>> OnUnlockTutorialEntries;
        /// <summary>
        /// Linear search by reference over the creature entries. Returns the first match, or null
        /// when the card has no entry.
        /// </summary>
        public StackpediaEntry GetStackpediaEntry(BattleCardDataConfig p_battleCardConfig)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_battleCardConfig)
                {
                    return m_stackpedia[i];
                }
            }

            return null;
        }
        private StackpediaEntry l_tempEntry;
        /// <summary>
        /// Count of unlocked creature entries, recalculated by UpdateSolbeviosCounting.
        /// </summary>
        private int m_seen;
        /// <summary>
        /// Count of creature entries whose captured flag is set, recalculated by
        /// UpdateSolbeviosCounting.
        /// </summary>
        private int m_capturedAndEvolved;
        /// <summary>
        /// Unlike the two counters above, this one is never recalculated from the entries. It only
        /// goes up, or is restored by Load.
        /// </summary>
        private int m_capturedOnly;
        private Affinity l_affinity;
        private Coroutine l_bottomTabsAnim;
        private Vector3 l_tempBottomTabsPosition;
        private float[] l_initialBottomTabYPosition;
        private Vector3 l_soundPos;

        private bool m_debugDisableCrop;
        private string l_tempText;

        /// <summary>
        /// The catalogue has to be built before the counts are taken, so InitializeStackpedia runs
        /// first. Awake registers the input listeners, and OnEnable registers them again after
        /// removing them.
        /// </summary>
        private void Awake()
        {
            OnGetCurrentBadges += FillMedals;
            OnUnlockTutorialEntries += UnlockTutorialEntries;

            InitializeStackpedia();
            UpdateSolbeviosCounting();

            OnCapturedInitialSolbevio += FirstSolbevioCaptured;

            InputManager.ON_NEXT_TAB_INPUT.AddListener(NextPage);
            InputManager.ON_PREVIOUS_TAB_INPUT.AddListener(PreviousPage);
        }

        /// <summary>
        /// Removes the tutorial unlock handler and the page-turn input listeners that Awake added.
        /// </summary>
        private void OnDestroy()
        {
            OnUnlockTutorialEntries -= UnlockTutorialEntries;

            InputManager.ON_NEXT_TAB_INPUT.RemoveListener(NextPage);
            InputManager.ON_PREVIOUS_TAB_INPUT.RemoveListener(PreviousPage);
        }

        /// <summary>
        /// Raised through OnCapturedInitialSolbevio. It bumps only the captured-only counter and
        /// leaves every entry unchanged.
        /// </summary>
        private void FirstSolbevioCaptured()
        {
            m_capturedOnly++;
        }
        
        /// <summary>
        /// Builds the whole catalogue in a fixed order: entries, element groups, medals, tutorial
        /// states and tutorial pages, then the creature and medal pages. After that it shows page 0
        /// and selects the first bookmark. Both page sorts need the groups to be filled first.
        /// </summary>
        private void InitializeStackpedia()
        {
            for (int i = 0; i < m_stackpediaCatalogue.entries.Count; i++)
            {
                l_tempEntry = new StackpediaEntry(m_stackpediaCatalogue.entries[i]);
                m_stackpedia.Add(l_tempEntry);
            }
            // Drops entries without a card config. Stepping i back keeps the loop from skipping
            // the element that slides into the removed slot.
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i]  == null || m_stackpedia[i].battleCardConfig == null)
                {
                    m_stackpedia.RemoveAt(i);
                    i--;
                }
            }
            // Orders entries by card Id, ascending. The cast assumes every entry's config is a
            // BattleCardDataConfig.
            m_stackpedia.Sort((StackpediaEntry a, StackpediaEntry b) => ((a.battleCardConfig as BattleCardDataConfig).Id).CompareTo((b.battleCardConfig as BattleCardDataConfig).Id));

            AddToStackpediaCatalogueGroups(m_stackpedia, StackpediaPageType.SOLBEVIO);
            CreateMedalPages();
            InitializeTutorialStates();
            BuildTutorialPages();

            m_pages = BuildPages(EntriesByPage);

            // Sort key: 1000 for a medal page, otherwise the Id of the page's first card. With
            // creature pages starting at Ids 1, 13 and 25, all three come before any medal page. A
            // creature Id above 1000 would sort after the medals.
            m_pages.Sort((Page a, Page b) => (a.entries[0].battleCardConfig.Tag == CardTag.Badge ? 1000 : (a.entries[0].battleCardConfig as BattleCardDataConfig).Id).CompareTo(b.entries[0].battleCardConfig.Tag == CardTag.Badge ? 1000 : (b.entries[0].battleCardConfig as BattleCardDataConfig).Id));

            m_currentPage = 0;
            // The tutorial section is not entered at startup, so SetPage shows the first creature
            // or medal page.
            m_currentElement = m_bookmarkElements[0];
            SetPage(m_currentPage);

            // Marks tab 1 as selected so that the SelectTab call for tab 0 below passes its
            // equal-tab check. It then deselects tab 1 and runs the full affinity setup for tab 0.
            m_selectedTab = m_tabs[1];

            InitializeTabs();
            SelectTab(m_tabs[0]);
        }

        /// <summary>
        /// Fills the medal list only when it is empty, because FillMedals may already have built it
        /// through OnGetCurrentBadges. It then groups all medals under Element.None.
        /// </summary>
        private void CreateMedalPages()
        {
            if (m_medals.Count == 0)
            {
                for (int i = 0; i < m_stackpediaCatalogue.badges.Count; i++)
                {
                    l_tempEntry = new StackpediaEntry(m_stackpediaCatalogue.badges[i].battleCardConfig);
                    m_medals.Add(l_tempEntry);
                }
            }

            AddToStackpediaCatalogueGroups(m_medals, StackpediaPageType.MEDALS);
        }

        /// <summary>
        /// Turns each medal fully on (seen, unlocked and captured) when its card is in p_medals,
        /// and fully off otherwise. A medal's state therefore always matches the latest badge list
        /// passed in.
        /// </summary>
        private void FillMedals(List<CardDataConfig> p_medals)
        {
            if (m_medals.Count == 0)
            {
                for (int i = 0; i < m_stackpediaCatalogue.badges.Count; i++)
                {
                    l_tempEntry = new StackpediaEntry(m_stackpediaCatalogue.badges[i].battleCardConfig);
                    m_medals.Add(l_tempEntry);
                }
            }

            for (int i = 0; i < m_medals.Count; i++)
            {
                if (p_medals.Contains(m_medals[i].battleCardConfig))
                {
                    m_medals[i].alreadyBeenSeen = true;
                    m_medals[i].isUnlocked = true;
                    m_medals[i].hasBeenCaptured = true;
                }
                else
                {
                    m_medals[i].alreadyBeenSeen = false;
                    m_medals[i].isUnlocked = false;
                    m_medals[i].hasBeenCaptured = false;
                }
            }
        }

        /// <summary>
        /// Hooks the entry slots, page buttons and ability hovers. It also chains the tutorial slot
        /// buttons for up and down navigation, where slot i points up to i-1 and down to i+1. The
        /// first and last slots keep whatever up or down target they already have.
        /// </summary>
        private void OnEnable()
        {
            for (int i = 0; i < m_entriesUI.Count; i++)
            {
                m_entriesUI[i].OnClickEntry += SetContent;
            }
            for (int i = 0; i < m_tutorialEntriesUI.Count; i++)
            {
                m_tutorialEntriesUI[i].OnClickEntry += SetTutorialContent;

                Navigation l_tempNavigation = m_tutorialEntriesUI[i].GetButton.navigation;
                if (i > 0)
                {
                    l_tempNavigation.selectOnUp = m_tutorialEntriesUI[i - 1].GetButton;
                }
                if (i < m_tutorialEntriesUI.Count - 1)
                {
                    l_tempNavigation.selectOnDown = m_tutorialEntriesUI[i + 1].GetButton;
                }

                m_tutorialEntriesUI[i].GetButton.navigation = l_tempNavigation;
            }

            m_nextPageButton.onClick.AddListener(NextPage);
            m_previousPageButton.onClick.AddListener(PreviousPage);

            for (int i = 0; i < m_abilitiesSlots.Length; i++)
            {
                m_abilitiesSlots[i].OnHoverAbility += ShowAbilityHint;
                m_abilitiesSlots[i].OnHoverExit += HidHint;
            }

            // Removing before adding leaves exactly one registration from this component, even
            // though Awake has already added the same listeners.
            InputManager.ON_NEXT_TAB_INPUT.RemoveListener(NextPage);
            InputManager.ON_PREVIOUS_TAB_INPUT.RemoveListener(PreviousPage);
            InputManager.ON_NEXT_TAB_INPUT.AddListener(NextPage);
            InputManager.ON_PREVIOUS_TAB_INPUT.AddListener(PreviousPage);
        } 

        /// <summary>
        /// Undoes every subscription made in OnEnable, including the input listeners.
        /// </summary>
        private void OnDisable()
        {
            for (int i = 0; i < m_entriesUI.Count; i++)
            {
                m_entriesUI[i].OnClickEntry -= SetContent;
            }
            for (int i = 0; i < m_tutorialEntriesUI.Count; i++)
            {
                m_tutorialEntriesUI[i].OnClickEntry -= SetTutorialContent;
            }

            m_nextPageButton.onClick.RemoveListener(NextPage);
            m_previousPageButton.onClick.RemoveListener(PreviousPage);

            for (int i = 0; i < m_abilitiesSlots.Length; i++)
            {
                m_abilitiesSlots[i].OnHoverAbility -= ShowAbilityHint;
                m_abilitiesSlots[i].OnHoverExit -= HidHint;
            }

            InputManager.ON_NEXT_TAB_INPUT.RemoveListener(NextPage);
            InputManager.ON_PREVIOUS_TAB_INPUT.RemoveListener(PreviousPage);
        }

        /// <summary>
        /// Closes the book with no callback; does nothing when it is already closed.
        /// </summary>
        public void HandleUIReturnInput()
        {
            if (!Open)
            {
                return;
            }

            OpenClose(false, null);
        }

        /// <summary>
        /// Opening marks the book open at once, refreshes the bookmark badges and counters, and
        /// plays the medal or normal opening animation depending on the current page. Closing plays
        /// the matching close animation. Only when that animation finishes does it run p_action,
        /// end an inspect session if the book was opened from one, and clear Open.
        /// </summary>
        public void OpenClose(bool p_open, Action p_action, bool p_fromInspect = false, bool p_fromCaptureScreen = false)
        {
            if (p_open)
            {
                Open = true;
                UIManager.Instance?.OnOpenAnyUI?.Invoke();
                GameUINavigationManager.Instance.RefreshNavigation();
                m_fromCapture = p_fromCaptureScreen;

                AudioManager.Instance.Play(m_openSound);
                m_fromInspect = p_fromInspect;
                // The camera size grows in proportion to the canvas's vertical scale: doubling
                // localScale.y doubles the orthographic size of both page cameras.
                float l_fixCamSize = m_parentCanvasRectTransform.localScale.y * 4f / 0.0111111f;
                m_leftPageCamera.orthographicSize = l_fixCamSize;
                m_rightPageCamera.orthographicSize = l_fixCamSize;
                
                // Each bookmark shows a new marker when its element has an unlocked, uncaptured
                // and unseen entry.
                for (int i = 0; i < m_tabs.Length; i++)
                {
                    ThereIsAnUnseenSolbevio(m_tabs[i]);
                }

                UpdateSolbeviosCounting();
                // Both counters are shown against the total number of creature entries; medals are
                // not counted.
                m_seenQTDTMP.text = $"{m_seen}/{m_stackpedia.Count}";
                m_capturedQTDTMP.text = $"{m_capturedAndEvolved}/{m_stackpedia.Count}";
                // When the book reopens on a medal page, the medal opening animation plays
                // instead, and p_action is not passed to it.
                if (m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS)
                {
                    m_openOnMedals.PlayList();
                }
                else
                {
                    m_openAnim.PlayListCoroutine(p_action);
                }
            }
            else
            {
                // Cleared so that a capture animation requested earlier cannot play after the book
                // closes.
                m_fromCapture = false;

                AudioManager.Instance.Play(m_closeSound);
                if (m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS)
                {
                    m_closeOnMedals.PlayListCoroutine(() => {
                        p_action?.Invoke();

                        if (m_fromInspect)
                        {
                            UIManager.Instance.InspectCardUI.FinishCardInspect(false);
                            UIManager.Instance.OnInspectUnfocus?.Invoke();
                        }

                        // Open stays true while the close animation plays, so page turns and entry
                        // selection keep responding until it ends.
                        Open = false;
                        UIManager.Instance?.CheckIfEveryUIClosed();

                        GameUINavigationManager.Instance.RefreshNavigation();
                    });
                }
                else
                {
                    m_closeAnim.PlayListCoroutine(() => {
                        p_action?.Invoke();

                        if (m_fromInspect)
                        {
                            UIManager.Instance.InspectCardUI.FinishCardInspect(false);
                            UIManager.Instance.OnInspectUnfocus?.Invoke();
                        }

                        Open = false;
                        UIManager.Instance?.CheckIfEveryUIClosed();

                        GameUINavigationManager.Instance.RefreshNavigation();
                    });
                }
            }
        }

        /// <summary>
        /// Recounts from the entries before returning, so the value is current even if no count has
        /// run since the last change.
        /// </summary>
        public int GetSolbeviosCapturedAndEvolved()
        {
            UpdateSolbeviosCounting();
            return m_capturedAndEvolved;
        }

        /// <summary>
        /// Counts unlocked entries as seen and entries with the captured flag as captured, then
        /// broadcasts both together with the separate captured-only counter. For 3 unlocked entries
        /// of which 2 are captured, it reports (3, 2, capturedOnly).
        /// </summary>
        private void UpdateSolbeviosCounting()
        {
            m_seen = 0;
            m_capturedAndEvolved = 0;

            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].isUnlocked)
                {
                    m_seen++;
                }
                if (m_stackpedia[i].hasBeenCaptured)
                {
                    m_capturedAndEvolved++;
                }
            }

            onUpdateStackpedia?.Invoke(m_seen, m_capturedAndEvolved, m_capturedOnly);
        }

        /// <summary>
        /// Subscribes every bookmark's click to BookmarkClick. It runs once during initialization
        /// and is never undone in the shown code.
        /// </summary>
        private void InitializeTabs()
        {
            for (int i = 0; i < m_tabs.Length; i++)
            {
                m_tabs[i].onClick += BookmarkClick;
            }
        }

        /// <summary>
        /// Ignores input while the book is closed, so controller tab input does nothing outside it.
        /// </summary>
        private void NextPage()
        {
            if (!Open) { return; }

            StartCoroutine(NextPageCoroutine());
        }

        /// <summary>
        /// Forward order is creature pages, then the tutorial section, then medal pages, and it
        /// wraps from the last page back to page 0. The page content changes one frame after the
        /// flip starts, and the left camera renders again one frame later so the page under the
        /// flip shows the new content.
        /// </summary>
        private IEnumerator NextPageCoroutine()
        {
            AudioManager.Instance.Play(m_turnLeftSound);

            // The left camera renders the current page into the wait texture first, to be used by
            // the flip animation. It is then pointed back at its normal texture, and the right
            // camera renders its page.
            m_leftPageCamera.targetTexture = m_waitTexture;
            m_leftPageCamera.Render();
            m_leftPageCamera.targetTexture = m_leftTexture;
            m_rightPageCamera.Render();

            m_animFlipPageToLeft.PlayList();

            yield return null;

            // Inside the tutorial the turn stays on tutorial pages until the last one. From there
            // it jumps to the first medal page.
            if (m_currentPageType == StackpediaPageType.TUTORIAL)
            {
                if (m_currentTutorialPage < m_tutorialPages.Count - 1)
                {
                    SetTutorialPage(m_currentTutorialPage + 1);
                }
                else
                {
                    for (int i = 0; i < m_pages.Count; i++)
                    {
                        if (m_pages[i].pageType == StackpediaPageType.MEDALS)
                        {
                            SetPage(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                // The tutorial is entered only from the last creature page, meaning the current
                // page is a creature page and no creature page follows it.
                bool l_goToTutorial = m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO;
                if (l_goToTutorial)
                {
                    for (int i = m_currentPage + 1; i < m_pages.Count; i++)
                    {
                        if (m_pages[i].pageType == StackpediaPageType.SOLBEVIO)
                        {
                            l_goToTutorial = false;
                            break;
                        }
                    }
                }

                if (l_goToTutorial)
                {
                    ShowTutorialTab();
                }
                else
                {
                    // Wraps around: on the last of 5 pages (index 4), the next page is 0.
                    int l_newPage = ((m_currentPage + 1) == m_pages.Count) ? 0 : (m_currentPage + 1);
                    SetPage(l_newPage);
                }
            }

            // Waits a frame so the new page's UI is laid out before the left camera captures it.
            yield return null;

            m_leftPageCamera.Render();
        }

        /// <summary>
        /// In the tutorial section this re-selects the current tutorial state; otherwise it shows
        /// the first entry of the current page, which must not be empty.
        /// </summary>
        public void SelectFirstEntry()
        {
            if (m_currentPageType == StackpediaPageType.TUTORIAL)
            {
                NavigateToTutorialEntry(0, true);
            }
            else
            {
                SetContent(m_pages[m_currentPage].entries[0]);
            }
        }

        private void PreviousPage()
        {
            if (!Open) { return; }

            StartCoroutine(PreviousPageCoroutine());
        }

        /// <summary>
        /// Mirror of NextPageCoroutine. Backward order goes from the medals into the tutorial
        /// section, and from there back to the last creature page. The right camera's snapshot goes
        /// to the wait texture and the left page is rendered before the flip.
        /// </summary>
        private IEnumerator PreviousPageCoroutine()
        {
            AudioManager.Instance.Play(m_turnRightSound);

            m_rightPageCamera.targetTexture = m_waitTexture;
            m_rightPageCamera.Render();
            m_rightPageCamera.targetTexture = m_rightTexture;
            m_leftPageCamera.Render();

            m_animFlipPageToRight.PlayList();

            yield return null;

            if (m_currentPageType == StackpediaPageType.TUTORIAL)
            {
                if (m_currentTutorialPage > 0)
                {
                    SetTutorialPage(m_currentTutorialPage - 1);
                }
                else
                {
                    // Searches from the end of the list, so leaving the tutorial backward lands on
                    // the last creature page.
                    for (int i = m_pages.Count - 1; i >= 0; i--)
                    {
                        if (m_pages[i].pageType == StackpediaPageType.SOLBEVIO)
                        {
                            SetPage(i);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Only the first medal page leads back into the tutorial section; any later medal
                // page steps to the previous medal page.
                bool l_goToTutorial = m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS;
                if (l_goToTutorial)
                {
                    for (int i = m_currentPage - 1; i >= 0; i--)
                    {
                        if (m_pages[i].pageType == StackpediaPageType.MEDALS)
                        {
                            l_goToTutorial = false;
                            break;
                        }
                    }
                }

                if (l_goToTutorial)
                {
                    ShowTutorialTab(true);
                }
                else
                {
                    // Wraps around: from page 0 it goes to the last page, which the sort makes a
                    // medal page, so this step bypasses the tutorial section.
                    int l_newPage = (m_currentPage == 0) ? m_pages.Count - 1 : (m_currentPage - 1);
                    SetPage(l_newPage);
                }
            }

            yield return null;

            m_rightPageCamera.Render();
        }

        void GoToNextTab()
        {
            if (!Open) { return; }

            // Modulo keeps the index in range: with 4 tabs, index 3 goes to (3+1)%4 = 0. If the
            // selected tab is not in the array, IndexOf returns -1 and the result is tab 0.
            int l_newIndex = (Array.IndexOf(m_tabs, m_selectedTab) + 1) % m_tabs.Length;
            SelectTab(m_tabs[l_newIndex]);
        }

        void GoToPreviousTab()
        {
            if (!Open) { return; }

            // Adding the length before the modulo avoids a negative result: with 4 tabs, index 0
            // goes to (0-1+4)%4 = 3.
            int l_newIndex = (Array.IndexOf(m_tabs, m_selectedTab) - 1 + m_tabs.Length) % m_tabs.Length;
            SelectTab(m_tabs[l_newIndex]);
        }

        /// <summary>
        /// Looks up the bookmark's element group directly, so that element must have a key in
        /// stackpediaCatalogueGroups or the lookup throws. The marker is shown only for an entry
        /// that is unlocked, not captured and not yet viewed.
        /// </summary>
        private void ThereIsAnUnseenSolbevio(StackpediaBookmark p_bookmark)
        {
            bool l_hadUnseen = false;

            for (int i = 0; i < stackpediaCatalogueGroups[p_bookmark.GetElement].Count; i++)
            {
                if (stackpediaCatalogueGroups[p_bookmark.GetElement][i].isUnlocked 
                    && !stackpediaCatalogueGroups[p_bookmark.GetElement][i].hasBeenCaptured 
                    && !stackpediaCatalogueGroups[p_bookmark.GetElement][i].alreadyBeenSeen)
                {
                    l_hadUnseen = true;
                    break;
                }
            }

            p_bookmark.HasNewSolbevio(l_hadUnseen);
        }

        /// <summary>
        /// Public entry point for bookmark clicks, wired in InitializeTabs; the turn runs as a
        /// coroutine.
        /// </summary>
        public void BookmarkClick(UITab p_tab)
        {
            StartCoroutine(BookmarkClickCoroutine(p_tab));
        }

        /// <summary>
        /// Uses the same forward flip as NextPageCoroutine whichever direction the new page lies
        /// in. It then jumps to the first page with the bookmark's element.
        /// </summary>
        private IEnumerator BookmarkClickCoroutine(UITab p_tab)
        {
            AudioManager.Instance.Play(m_turnLeftSound);

            m_leftPageCamera.targetTexture = m_waitTexture;
            m_leftPageCamera.Render();
            m_leftPageCamera.targetTexture = m_leftTexture;
            m_rightPageCamera.Render();

            m_animFlipPageToLeft.PlayList();

            yield return null;

            // Jumps to the first page whose element matches the bookmark; if none matches, the
            // page does not change.
            SetPage(((StackpediaBookmark)p_tab).GetElement);
            SelectTab((StackpediaBookmark)p_tab);

            yield return null;

            m_leftPageCamera.Render();
        }

        public void BottomTabClick(Image p_tab)
        {
            StartCoroutine(BottomTabClickCoroutine(p_tab));
        }

        /// <summary>
        /// Same forward flip as NextPageCoroutine, followed by a jump to the first page of the
        /// clicked section. For the tutorial section it calls ShowTutorialTab instead.
        /// </summary>
        private IEnumerator BottomTabClickCoroutine(Image p_tab)
        {
            AudioManager.Instance.Play(m_turnLeftSound);

            m_leftPageCamera.targetTexture = m_waitTexture;
            m_leftPageCamera.Render();
            m_leftPageCamera.targetTexture = m_leftTexture;
            m_rightPageCamera.Render();

            m_animFlipPageToLeft.PlayList();

            yield return null;

            for (int i = 0; i < m_bottomTabs.Length; i++)
            {
                if (p_tab == m_bottomTabs[i])
                {
                    // The index of a bottom tab in m_bottomTabs is cast straight to
                    // StackpediaPageType, so the array has to follow the enum order: SOLBEVIO,
                    // then TUTORIAL, then MEDALS.
                    StackpediaPageType l_type = (StackpediaPageType)i;
                    if (l_type == StackpediaPageType.TUTORIAL)
                    {
                        ShowTutorialTab();
                    }
                    else
                    {
                        for (int j = 0; j < m_pages.Count; j++)
                        {
                            if (m_pages[j].pageType == l_type)
                            {
                                SetPage(j);
                                break;
                            }
                        }
                    }
                }
            }

            yield return null;

            m_leftPageCamera.Render();
        }

        /// <summary>
        /// Swaps which bookmark is highlighted and rebuilds the advantage and disadvantage icons
        /// from the affinity config for that tab's element. If no affinity matches the element, the
        /// icons from the previous tab stay as they were.
        /// </summary>
        private void SelectTab(StackpediaBookmark p_newTab)
        {
            // Selecting the already selected tab does nothing, including not rebuilding the icons.
            if (m_selectedTab == p_newTab)
            {
                return;
            }

            m_selectedTab?.Deselect();

            m_selectedTab = p_newTab;
            m_selectedTab.Select();

            // Only the first affinity whose element matches is used.
            l_affinity = m_elementalAffinitiesConfig.affinities.FirstOrDefault(a => a.element == m_selectedTab.GetElement);
            if (l_affinity != null)
            {
                for (int i = 0; i < m_advantagesIMG.Length; i++)
                {
                    m_advantagesIMG[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < m_disvantagesIMG.Length; i++)
                {
                    m_disvantagesIMG[i].gameObject.SetActive(false);
                }

                // strongAgainst is a bit mask. Every icon whose element bit is set fills the next
                // image slot from 0 upward, so the icon arrays must have at least as many images
                // as there are matching elements. For example, a mask with two matching bits fills
                // slots 0 and 1 and leaves the rest hidden.
                int l_count = 0;
                for (int i = 0; i < m_iconMatcherConfig.elementIcons.Length; i++)
                {
                    if ((l_affinity.strongAgainst & m_iconMatcherConfig.elementIcons[i].element) != 0)
                    {
                        m_advantagesIMG[l_count].gameObject.SetActive(true);
                        m_advantagesIMG[l_count].sprite = m_iconMatcherConfig.elementIcons[i].sprite;
                        l_count++;
                    }
                }

                l_count = 0;
                for (int i = 0; i < m_iconMatcherConfig.elementIcons.Length; i++)
                {
                    if ((l_affinity.weakAgainst & m_iconMatcherConfig.elementIcons[i].element) != 0)
                    {
                        m_disvantagesIMG[l_count].gameObject.SetActive(true);
                        m_disvantagesIMG[l_count].sprite = m_iconMatcherConfig.elementIcons[i].sprite;
                        l_count++;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the first bookmark for the element. An element with no bookmark leaves the
        /// current selection unchanged.
        /// </summary>
        private void SelectTab(Element p_element)
        {
            for (int i = 0; i < m_tabs.Length; i++)
            {
                if (m_tabs[i].GetElement == p_element)
                {
                    SelectTab(m_tabs[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the raise animation only when the section actually changes. Any animation still
        /// running is stopped first, so two never move the tabs at once.
        /// </summary>
        private void SelectBottomTab(StackpediaPageType p_type)
        {
            if (m_currentPageType != p_type)
            {
                m_currentPageType = p_type;

                if (l_bottomTabsAnim != null)
                {
                    StopCoroutine(l_bottomTabsAnim);
                }

                l_bottomTabsAnim = StartCoroutine(BottomTabsAnim(p_type));
            }
        }

        /// <summary>
        /// Moves the tabs over m_bottomTabsAnimDuration seconds. The selected tab rises to the
        /// default Y plus the move distance and the others settle at the default Y, each starting
        /// from wherever it was when the animation began.
        /// </summary>
        private IEnumerator BottomTabsAnim(StackpediaPageType p_type)
        {
            // The enum value is used as the array index, which follows the same order rule as
            // BottomTabClickCoroutine.
            int l_selected = (int)p_type;

            // The buffer is reused between runs and only grown when there are more tabs than it
            // holds.
            if (l_initialBottomTabYPosition == null || l_initialBottomTabYPosition.Length < m_bottomTabs.Length)
            {
                l_initialBottomTabYPosition = new float[m_bottomTabs.Length];
            }

            for (int i = 0; i < m_bottomTabs.Length; i++)
            {
                l_initialBottomTabYPosition[i] = m_bottomTabs[i].transform.localPosition.y;
                if (l_selected == i)
                {
                    // The raised tab stops taking clicks, so only the other sections can be
                    // clicked.
                    m_bottomTabs[i].raycastTarget = false;
                }
                else
                {
                    m_bottomTabs[i].raycastTarget = true;
                }
            }

            // The curve is sampled at elapsed time divided by duration. With a duration of 0.2 and
            // 0.05 s elapsed, it is evaluated at 0.25.
            for (float l_time = 0; l_time < m_bottomTabsAnimDuration; l_time += Time.deltaTime)
            {
                for (int i = 0; i < m_bottomTabs.Length; i++)
                {
                    l_tempBottomTabsPosition = m_bottomTabs[i].transform.localPosition;

                    if (i == l_selected)
                    {
                        l_tempBottomTabsPosition.y = Mathf.Lerp(l_initialBottomTabYPosition[i], m_bottomTabsDefaultY + m_bottomTabsDistanceToMove, m_bottomTabsAnimCurve.Evaluate(l_time / m_bottomTabsAnimDuration));
                    }
                    else
                    {
                        l_tempBottomTabsPosition.y = Mathf.Lerp(l_initialBottomTabYPosition[i], m_bottomTabsDefaultY, m_bottomTabsAnimCurve.Evaluate(l_time / m_bottomTabsAnimDuration));
                    }

                    m_bottomTabs[i].transform.localPosition = l_tempBottomTabsPosition;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Shows one entry in the detail area. Text, art tint and icons depend on the entry's flags
        /// and on whether the current page holds creatures or medals, and habitats and abilities
        /// are filled only on creature pages. It is called on entry clicks, page changes and jumps
        /// by card.
        /// </summary>
        public void SetContent(StackpediaEntry p_entry)
        {
            CurrentEntry = p_entry;

            // The first view of an unlocked entry marks it seen and rechecks its element's
            // bookmark, which can clear that bookmark's new marker.
            if (p_entry.isUnlocked && !p_entry.alreadyBeenSeen)
            {
                p_entry.SetAlreadyBeenSeen();

                for (int i = 0; i < m_tabs.Length; i++)
                {
                    if (m_tabs[i].GetElement == p_entry.battleCardConfig.Element)
                    {
                        ThereIsAnUnseenSolbevio(m_tabs[i]);
                        break;
                    }
                }
            }

            // Stops the shiny-switch animation and resets the art scale so nothing from the
            // previously shown entry carries over.
            m_switchStackShiny.StopAllAnimations();
            m_solbevioArtIMG.transform.localScale = Vector3.one;

            l_normalArt = true;
            if (m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO)
            {
                // The description stays hidden as "???" until the creature is captured, not merely
                // unlocked.
                m_solbevioDescriptionTMP.text = p_entry.hasBeenCaptured ? $"{p_entry.battleCardConfig.NewDescription}" : "???";
            }
            else if (m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS)
            {
                bool l_captured = p_entry.hasBeenCaptured;
                m_medalDescriptionTMP.text = l_captured ? $"{p_entry.battleCardConfig.NewFlavourText}" : "???";
                m_medalDescriptionSeparator1?.SetActive(l_captured);
                m_medalDescriptionSeparator2?.SetActive(l_captured);
            }
            m_solbevioNameTMP.text = p_entry.SolbevioNameText;

            SetSolbevioArt(p_entry.battleCardConfig.MainArt(CardRarity.NORMAL));

            // Entries that are not unlocked show their art as a black silhouette.
            m_solbevioArtIMG.color = p_entry.isUnlocked ? Color.white : Color.black;

            // The captured icon appears only on creature pages, even for medals, which are always
            // flagged as captured when earned.
            m_capturedIconGO.SetActive(p_entry.hasBeenCaptured && m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO);
            m_foilIconGO.SetActive(p_entry.hasFoil);
            m_shinyIconGO.SetActive(p_entry.hasShiny);
            m_goldenIconGO.SetActive(p_entry.hasGolden);

            m_solbevioElementIconIMG.gameObject.SetActive(m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO);
            if (m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO)
            {
                m_solbevioElementIconIMG.sprite = GetElementOnPage(p_entry.battleCardConfig.Element);
                m_solbevioHabitatTMP.text = m_habitatsWord;
                m_solbevioAbilitiesTMP.text = m_abilitiesWord;

                if (p_entry.hasShiny)
                {
                    m_switchStackShiny.PlayEnteryAnimations();
                }

                // Habitat slots show one route each, and any slots beyond the entry's count are
                // hidden. With no habitats, only slot 0 stays visible and shows the no-record
                // state.
                if (p_entry.habitats.Count > 0)
                {
                    for (int i = 0; i < m_routeSlots.Length; i++)
                    {
                        if (i < p_entry.habitats.Count)
                        {
                            m_routeSlots[i].gameObject.SetActive(true);
                            m_routeSlots[i].SetRoute(p_entry.habitats[i]);
                        }
                        else
                        {
                            m_routeSlots[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    m_routeSlots[0].gameObject.SetActive(true);
                    m_routeSlots[0].SetNoRecord();
                    for (int i = 1; i < m_routeSlots.Length; i++)
                    {
                        m_routeSlots[i].gameObject.SetActive(false);
                    }
                }

                // Each ability slot shows the ability when it is unlocked and a placeholder when
                // it is not; slots beyond the entry's ability count are hidden.
                for (int i = 0; i < m_abilitiesSlots.Length; i++)
                {
                    if (i < p_entry.abilities.Count)
                    {
                        m_abilitiesSlots[i].gameObject.SetActive(true);
                        if (p_entry.abilities[i].isUnlocked)
                        {
                            m_abilitiesSlots[i].SetKnowAbility(p_entry.abilities[i]);
                        }
                        else
                        {
                            m_abilitiesSlots[i].SetUnknowAbility();
                        }
                    }
                    else
                    {
                        m_abilitiesSlots[i].gameObject.SetActive(false);
                    }
                }
            }

            // Highlights the slot that holds this entry; this does nothing while the book is
            // closed.
            SelectEntryUI(p_entry);

            // When the book was opened from the capture screen, the captured icon is hidden and
            // then played back in with its animation and sound. The flag is cleared so that only
            // the first entry shown does this.
            if (m_fromCapture)
            {
                m_capturedIconGO.SetActive(false);
                m_captureAnim.PlayAnimations(UIAnimationType.LEAVE, () => {
                    m_captureAnim.PlayAnimations(UIAnimationType.ENTRY, () => {
                        AudioManager.Instance.Play(SFX.StackpediaNewCapture, CapturePos);
                    });
                });
                m_fromCapture = false;
            }
            else
            {
                // On every other display, _Dissolve is set to 1 on the description mask's
                // material.
                m_descriptionMask.material.SetFloat("_Dissolve", 1);
            }
        }

        /// <summary>
        /// The sound position is the captured icon's world position, with z forced to 0.
        /// </summary>
        private Vector3 CapturePos { get { l_soundPos = m_capturedIconGO.transform.position; l_soundPos.z = 0; return l_soundPos; } }

        /// <summary>
        /// Toggles the current entry's art between normal and shiny. CurrentEntry must already have
        /// been set by SetContent.
        /// </summary>
        public void SwitchStackArtShiny()
        {
            if (l_normalArt)
            {
                SetSolbevioArt(CurrentEntry.battleCardConfig.MainArt(CardRarity.SHINY));
            }
            else
            {
                SetSolbevioArt(CurrentEntry.battleCardConfig.MainArt(CardRarity.NORMAL));
            }
            l_normalArt = !l_normalArt;
        }

        /// <summary>
        /// Editor button that switches cropping on or off and redraws the current art with the same
        /// rarity so the change shows at once.
        /// </summary>
        [Button]
        private void DebugToggleCrop()
        {
            m_debugDisableCrop = !m_debugDisableCrop;
            if (CurrentEntry?.battleCardConfig == null)
            {
                return;
            }
            CardRarity l_rarity = l_normalArt ? CardRarity.NORMAL : CardRarity.SHINY;
            SetSolbevioArt(CurrentEntry.battleCardConfig.MainArt(l_rarity));
            Debug.Log($"[Stackpedia] Crop {(m_debugDisableCrop ? "DISABLED" : "ENABLED")} — crop = {m_solbevioArtHorizontalCrop}px per side");
        }

        /// <summary>
        /// Shows the sprite with m_solbevioArtHorizontalCrop pixels removed from the left and right
        /// edges, by building a new sprite on the same texture. With the debug flag set, it shows
        /// the sprite unchanged.
        /// </summary>
        private void SetSolbevioArt(Sprite p_sprite)
        {
            if (p_sprite == null)
            {
                m_solbevioArtIMG.sprite = null;
                return;
            }

            if (m_debugDisableCrop)
            {
                m_solbevioArtIMG.sprite = p_sprite;
                return;
            }

            // Example: with crop 10 and a texture rect at x 0 and width 256, the new rect starts
            // at x 10 and is 236 wide. A crop of half the width or more leaves a width of zero or
            // less.
            int l_crop = Mathf.RoundToInt(m_solbevioArtHorizontalCrop);

            Rect l_originalRect = p_sprite.textureRect;
            Rect l_croppedRect = new Rect(
                l_originalRect.x + l_crop,
                l_originalRect.y,
                l_originalRect.width - l_crop * 2,
                l_originalRect.height
            );

            // A new Sprite is created on every call, pivoted at its centre and keeping the
            // original pixels per unit.
            m_solbevioArtIMG.sprite = Sprite.Create(
                p_sprite.texture,
                l_croppedRect,
                new Vector2(0.5f, 0.5f),
                p_sprite.pixelsPerUnit
            );
        }

        /// <summary>
        /// Highlights the entry slot whose entry is p_entry by reference and clears all the others.
        /// </summary>
        private void SelectEntryUI(StackpediaEntry p_entry)
        {
            if (!Open)
            {
                return;
            }

            for (int i = 0; i < m_entriesUI.Count; i++)
            {
                if (m_entriesUI[i].CurrentEntry == p_entry)
                {
                    m_entriesUI[i].SetAsSelected(true);
                }
                else
                {
                    m_entriesUI[i].SetAsSelected(false);
                }
            }
        }

        /// <summary>
        /// Unlocks and captures every entry whose card matches, and records the capture's rarity
        /// when it is golden, shiny or foil and not yet set. It then raises OnCapturedSolbevio and
        /// recounts once for each matching entry.
        /// </summary>
        public void CapturedSolbevio(BattleCardDataConfig p_battleCardConfig, CardRarity p_rarity, bool p_capturedOnly)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_battleCardConfig)
                {
                    m_stackpedia[i].UnlockEntry();
                    m_stackpedia[i].CaptureSolbevio();

                    if (!m_stackpedia[i].hasGolden && p_rarity == CardRarity.GOLDEN)
                    {
                        m_stackpedia[i].SetHasGolden();
                    }

                    if (!m_stackpedia[i].hasShiny && p_rarity == CardRarity.SHINY)
                    {
                        m_stackpedia[i].SetHasShiny();
                    }

                    if (!m_stackpedia[i].hasFoil && p_rarity == CardRarity.FOIL)
                    {
                        m_stackpedia[i].SetHasFoil();
                    }

                    // m_capturedOnly is a separate counter from captured entries. It rises only
                    // when the caller says so, or through OnCapturedInitialSolbevio.
                    if (p_capturedOnly)
                    {
                        m_capturedOnly++;
                    }

                    OnCapturedSolbevio?.Invoke(p_battleCardConfig);
                    UpdateSolbeviosCounting();
                }
            }
        }
        
        /// <summary>
        /// Records only the rarity flags on matching entries, without unlocking or capturing them
        /// and without recounting.
        /// </summary>
        public void SetCapturedSolbevioRarity(BattleCardDataConfig p_battleCardConfig, CardRarity p_rarity)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_battleCardConfig)
                {
                    if (!m_stackpedia[i].hasGolden && p_rarity == CardRarity.GOLDEN)
                    {
                        m_stackpedia[i].SetHasGolden();
                    }

                    if (!m_stackpedia[i].hasShiny && p_rarity == CardRarity.SHINY)
                    {
                        m_stackpedia[i].SetHasShiny();
                    }

                    if (!m_stackpedia[i].hasFoil && p_rarity == CardRarity.FOIL)
                    {
                        m_stackpedia[i].SetHasFoil();
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks matching entries and passes the route, which may be null, to TryUnlockHabitat.
        /// It then raises onUnlockSolbevio and recounts.
        /// </summary>
        public void Unlock(BattleCardDataConfig p_battleCardConfig, RouteDataConfig p_routeConfig = null)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_battleCardConfig)
                {
                    m_stackpedia[i].UnlockEntry();
                    m_stackpedia[i].TryUnlockHabitat(p_routeConfig);

                    onUnlockSolbevio?.Invoke(p_battleCardConfig);
                    UpdateSolbeviosCounting();
                }
            }
        }

        /// <summary>
        /// Unlocks one ability on each entry whose card matches; no counts change.
        /// </summary>
        public void UnlockAbility(BattleCardDataConfig p_battleCardConfig, AbilityConfig p_abilityConfig)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_battleCardConfig)
                {
                    m_stackpedia[i].UnlockAbility(p_abilityConfig);
                }
            }
        }

        /// <summary>
        /// Switches both pages to the tutorial layout and raises the tutorial bottom tab. It
        /// rebuilds the tutorial pages first, because visibility depends on the current input mode
        /// and on unlocks, and then opens the first or the last entry.
        /// </summary>
        public void ShowTutorialTab(bool p_goToLastEntry = false)
        {
            m_solbevioContentPRT.SetActive(false);
            m_medalsContentPRT.SetActive(false);
            m_tutorialContentPRT.SetActive(true);

            m_commonLeftPagePRT.SetActive(false);
            m_tutorialLeftPagePRT.SetActive(true);
            m_commonRightPagePRT.SetActive(false);
            m_tutorialRightPagePRT.SetActive(true);

            // The medal page layout animation plays on entry unless the book is coming from a
            // medal page, where it is already showing.
            if (m_currentPageType != StackpediaPageType.MEDALS)
            {
                m_onMedalPageAnim.PlayEnteryAnimations();
            }

            SelectBottomTab(StackpediaPageType.TUTORIAL);

            BuildTutorialPages();
            // Going backward opens the last entry, so the tutorial reads in reverse from the medal
            // side. With 0 entries the index is -1, which Mathf.Max turns into 0, and then nothing
            // is selected.
            int l_targetEntry = p_goToLastEntry ? GetTutorialTotalEntries() - 1 : 0;
            NavigateToTutorialEntry(Mathf.Max(0, l_targetEntry), false);
        }

        /// <summary>
        /// Rebuilds the tutorial states from scratch, with every state starting locked; Load
        /// restores the unlocked flags afterwards.
        /// </summary>
        private void InitializeTutorialStates()
        {
            m_tutorialStates.Clear();
            for (int i = 0; i < m_stackpediaCatalogue.tutorialEntries.Count; i++)
            {
                if (m_stackpediaCatalogue.tutorialEntries[i] == null) { continue; }
                m_tutorialStates.Add(new StackpediaTutorialState { config = m_stackpediaCatalogue.tutorialEntries[i] });
            }
        }

        /// <summary>
        /// Entries tied to one input mode are shown only while that mode is active; any other mode
        /// is always shown.
        /// </summary>
        private bool IsTutorialEntryVisibleForInput(StackpediaTutorialState p_state)
        {
            switch (p_state.config.InputMode)
            {
                case TutorialEntryInputMode.GamepadOnly: return InputManager.InGamepadMode;
                case TutorialEntryInputMode.KeyboardMouseOnly: return !InputManager.InGamepadMode;
                default: return true;
            }
        }

        /// <summary>
        /// Lists the visible unlocked entries first and the visible locked ones after them, each
        /// group in catalogue order. It then cuts that list into pages of 12. For example, 25
        /// visible entries make pages of 12, 12 and 1.
        /// </summary>
        private void BuildTutorialPages()
        {
            m_tutorialPages = new List<List<StackpediaTutorialState>>();
            List<StackpediaTutorialState> l_visible = new List<StackpediaTutorialState>();
            for (int i = 0; i < m_tutorialStates.Count; i++)
            {
                if (m_tutorialStates[i].isUnlocked && IsTutorialEntryVisibleForInput(m_tutorialStates[i]))
                    l_visible.Add(m_tutorialStates[i]);
            }
            for (int i = 0; i < m_tutorialStates.Count; i++)
            {
                if (!m_tutorialStates[i].isUnlocked && IsTutorialEntryVisibleForInput(m_tutorialStates[i]))
                    l_visible.Add(m_tutorialStates[i]);
            }
            for (int i = 0; i < l_visible.Count; i += 12)
            {
                List<StackpediaTutorialState> l_page = new List<StackpediaTutorialState>();
                for (int j = i; j < i + 12 && j < l_visible.Count; j++)
                    l_page.Add(l_visible[j]);
                m_tutorialPages.Add(l_page);
            }
            // An empty result still gets one empty page, so page 0 always exists.
            if (m_tutorialPages.Count == 0)
                m_tutorialPages.Add(new List<StackpediaTutorialState>());
        }

        /// <summary>
        /// Fills the tutorial slots from the chosen page, clearing slots past its end with null.
        /// With p_setContent it then shows the first unlocked entry on the page, or the first entry
        /// if none is unlocked.
        /// </summary>
        private void SetTutorialPage(int p_page, bool p_setContent = true)
        {
            if (m_tutorialPages.Count == 0) { return; }
            m_currentTutorialPage = Mathf.Clamp(p_page, 0, m_tutorialPages.Count - 1);
            List<StackpediaTutorialState> l_page = m_tutorialPages[m_currentTutorialPage];
            for (int i = 0; i < m_tutorialEntriesUI.Count; i++)
                m_tutorialEntriesUI[i].Setup(i < l_page.Count ? l_page[i] : null);
            if (!p_setContent) { return; }
            StackpediaTutorialState l_first = null;
            for (int i = 0; i < l_page.Count; i++) { if (l_page[i].isUnlocked) { l_first = l_page[i]; break; } }
            if (l_first == null && l_page.Count > 0) { l_first = l_page[0]; }
            if (l_first != null) { SetTutorialContent(l_first); }
        }

        /// <summary>
        /// Position of a state counted across all pages in order: for example, the 3rd entry of
        /// page 1 is 12 + 2 = 14. Returns -1 if the state is on no page.
        /// </summary>
        private int GetTutorialFlatIndex(StackpediaTutorialState p_state)
        {
            int l_index = 0;
            for (int i = 0; i < m_tutorialPages.Count; i++)
            {
                for (int j = 0; j < m_tutorialPages[i].Count; j++)
                {
                    if (m_tutorialPages[i][j] == p_state) { return l_index; }
                    l_index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sums the entries on all tutorial pages, which is one more than the last valid flat
        /// index.
        /// </summary>
        private int GetTutorialTotalEntries()
        {
            int l_total = 0;
            for (int i = 0; i < m_tutorialPages.Count; i++) { l_total += m_tutorialPages[i].Count; }
            return l_total;
        }

        /// <summary>
        /// Without p_selectCurrent it goes to the entry at the flat index. With it, it goes to the
        /// page holding m_currentTutorialState and shows that state again. If no match is found,
        /// nothing changes.
        /// </summary>
        private void NavigateToTutorialEntry(int p_flatIndex, bool p_selectCurrent = false)
        {
            int l_flat = 0;
            for (int i = 0; i < m_tutorialPages.Count; i++)
            {
                for (int j = 0; j < m_tutorialPages[i].Count; j++)
                {
                    if (!p_selectCurrent)
                    {
                        if (l_flat == p_flatIndex)
                        {
                            SetTutorialPage(i, false);
                            SetTutorialContent(m_tutorialPages[i][j]);
                            return;
                        }
                        l_flat++;
                    }
                    else if (m_tutorialPages[i][j] == m_currentTutorialState)
                    {
                        SetTutorialPage(i, false);
                        SetTutorialContent(m_tutorialPages[i][j]);
                        return;
                    }
                }
            }
        }
        
        /// <summary>
        /// Locked entries show "???"; the input sprite matcher may then rewrite the text in place
        /// to insert input icons. The slot showing this state is highlighted and the others are
        /// cleared.
        /// </summary>
        private void SetTutorialContent(StackpediaTutorialState p_state)
        {
            m_currentTutorialState = p_state;
            l_tempText = p_state.isUnlocked ? (string)p_state.config.Description : "???";
            InputSpriteMatcher.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(p_state.config.hasSpecificButton, ref l_tempText);
            m_tutorialDescriptionTMP.text = l_tempText;
            for (int i = 0; i < m_tutorialEntriesUI.Count; i++)
                m_tutorialEntriesUI[i].SetAsSelected(m_tutorialEntriesUI[i].CurrentState == p_state);
        }

        /// <summary>
        /// Unlocks the states whose config is in the list and skips those already unlocked. The
        /// pages are rebuilt only while the tutorial is on screen; otherwise ShowTutorialTab
        /// rebuilds them the next time it opens.
        /// </summary>
        public void UnlockTutorialEntries(List<StackpediaTutorialEntryConfig> p_entries)
        {
            bool l_changed = false;
            for (int i = 0; i < p_entries.Count; i++)
            {
                for (int j = 0; j < m_tutorialStates.Count; j++)
                {
                    if (m_tutorialStates[j].config == p_entries[i] && !m_tutorialStates[j].isUnlocked)
                    {
                        m_tutorialStates[j].isUnlocked = true;
                        l_changed = true;
                    }
                }
            }
            // Rebuilding moves newly unlocked entries ahead of locked ones, so the current page is
            // redrawn at its clamped index.
            if (l_changed && m_currentPageType == StackpediaPageType.TUTORIAL)
            {
                BuildTutorialPages();
                SetTutorialPage(m_currentTutorialPage);
            }
        }

        /// <summary>
        /// Adds entries to the element groups, creating a group the first time its key is seen.
        /// Null entries and entries without a card are skipped.
        /// </summary>
        public void AddToStackpediaCatalogueGroups(List<StackpediaEntry> p_allEntries, StackpediaPageType p_pageType)
        {
            if (stackpediaCatalogueGroups == null)
            {
                stackpediaCatalogueGroups = new Dictionary<Element, List<StackpediaEntry>>();
            }
            for (int i = 0; i < p_allEntries.Count; i++)
            {
                if (p_allEntries[i] == null) { continue; }
                if (p_allEntries[i].battleCardConfig == null) { continue; }
                if (p_pageType == StackpediaPageType.SOLBEVIO)
                {
                    if (!stackpediaCatalogueGroups.ContainsKey(p_allEntries[i].battleCardConfig.Element))
                    {
                        stackpediaCatalogueGroups[p_allEntries[i].battleCardConfig.Element] = new List<StackpediaEntry>();
                    }
                    stackpediaCatalogueGroups[p_allEntries[i].battleCardConfig.Element].Add(p_allEntries[i]);
                }
                else
                {
                    // Every non-creature entry goes under Element.None, whatever element its card
                    // has.
                    if (!stackpediaCatalogueGroups.ContainsKey(Element.None))
                    {
                        stackpediaCatalogueGroups[Element.None] = new List<StackpediaEntry>();
                    }
                    stackpediaCatalogueGroups[Element.None].Add(p_allEntries[i]);
                }
            }
        }

        /// <summary>
        /// Cuts each element's group into pages of p_pageSize. For example, 30 entries with a size
        /// of 12 give pages of 12, 12 and 6, all tagged with that element.
        /// </summary>
        private List<Page> BuildPages(int p_pageSize)
        {
            List<Page> l_pages = new List<Page>();
            // Pages follow the declared order of the Element enum. Medals are grouped under
            // Element.None, so where None sits in the enum decides where the medal pages land
            // before the Id sort runs.
            Element[] l_elements = (Element[])Enum.GetValues(typeof(Element));
            foreach (Element l_element in l_elements)
            {
                if (!stackpediaCatalogueGroups.ContainsKey(l_element)) { continue; }
                List<StackpediaEntry> l_entries = stackpediaCatalogueGroups[l_element];
                for (int i = 0; i < l_entries.Count; i += p_pageSize)
                {
                    List<StackpediaEntry> l_page = new List<StackpediaEntry>();
                    for (int j = i; j < i + p_pageSize && j < l_entries.Count; j++)
                    {
                        l_page.Add(l_entries[j]);
                    }
                    // A page's type comes from its first entry's tag.
                    l_pages.Add(new Page { element = l_element, entries = l_page, pageType = l_page[0].battleCardConfig.Tag == CardTag.Badge ? StackpediaPageType.MEDALS : StackpediaPageType.SOLBEVIO });
                }
                // The last page added for this element gets its pageType set again here.
                // If an element has no entries, its list exists but no page is added,
                // and this indexing throws or tags a page that belongs to an earlier element.
                if (l_pages[l_pages.Count - 1].entries[0].battleCardConfig.Tag == CardTag.Badge)
                {
                    l_pages[l_pages.Count - 1].pageType = StackpediaPageType.MEDALS;
                }
                else
                {
                    l_pages[l_pages.Count - 1].pageType = StackpediaPageType.SOLBEVIO;
                }
            }
            return l_pages;
        }

        /// <summary>
        /// Finds the first page that holds the card, turns to it and shows that entry. An unknown
        /// card does nothing.
        /// </summary>
        public void GoToPageByEntry(BattleCardDataConfig p_battleCardConfig)
        {
            for (int i = 0; i < m_pages.Count; i++)
            {
                for (int j = 0; j < m_pages[i].entries.Count; j++)
                {
                    if (m_pages[i].entries[j].battleCardConfig == p_battleCardConfig)
                    {
                        SetPage(i);
                        SetContent(m_pages[i].entries[j]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an index outside m_pages, which makes SetPage return without changing
        /// anything.
        /// </summary>
        private List<StackpediaEntry> GetPage(int p_index)
        {
            if (p_index < 0 || p_index >= m_pages.Count)
            {
                return null;
            }
            return m_pages[p_index].entries;
        }

        /// <summary>
        /// Editor button that jumps to the page index set in the inspector field.
        /// </summary>
        [Button]
        private void DebugSetPage()
        {
            SetPage(m_debugPageIndex);
        }
        
        private void DebugSetPageByElement()
        {
            SetPage(m_debugPageElement);
        }

        /// <summary>
        /// Turns to the first page whose element matches; nothing happens if no page has that
        /// element.
        /// </summary>
        private void SetPage(Element p_element)
        {
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (m_pages[i].element == p_element)
                {
                    SetPage(i);
                    return;
                }
            }
        }

        [SerializeField] private int m_debugPageIndex = default;
        [SerializeField] private Element m_debugPageElement = default;
        [SerializeField] private List<Page> m_pages;
        private List<StackpediaEntry> l_tempPage;
        /// <summary>
        /// Shows page p_pageIndex: it plays the medal layout transition when the section changes
        /// and restores the common page layout. It then fills the header and the entry slots, shows
        /// the first entry when p_setContent is true, and raises the bottom tab for the page's
        /// type.
        /// </summary>
        public void SetPage(int p_pageIndex, bool p_setContent = true)
        {
            l_tempPage = GetPage(p_pageIndex);
            if (l_tempPage == null)
            {
                return;
            }
            
            // The medal and tutorial checks read the state from before the switch, so they must
            // come before m_currentPage changes below.
            bool l_toMedalPage = m_pages[p_pageIndex].pageType == StackpediaPageType.MEDALS;
            bool l_fromMedalPage = m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS;
            bool l_fromTutorialPage = m_currentPageType == StackpediaPageType.TUTORIAL;

            // Entering a medal page from creatures plays the medal layout entry. Coming from the
            // tutorial it skips the entry, since the tutorial already uses that layout.
            if (l_toMedalPage && !l_fromTutorialPage)
            {
                m_onMedalPageAnim.PlayEnteryAnimations();
            }
            else if (!l_toMedalPage && (l_fromMedalPage | l_fromTutorialPage))
            {
                // The bookmark is chosen only after the leave animation finishes, and it uses the
                // first entry's element.
                m_onMedalPageAnim.PlayAnimations(UIAnimationType.LEAVE, () => { 
                    SelectTab(l_tempPage[0].battleCardConfig.Element); 
                });
            }

            // Hides the tutorial layout and brings back the common left and right pages, which
            // covers arriving from the tutorial.
            m_tutorialContentPRT.SetActive(false);

            m_tutorialLeftPagePRT.SetActive(false);
            m_commonLeftPagePRT.SetActive(true);
            m_tutorialRightPagePRT.SetActive(false);
            m_commonRightPagePRT.SetActive(true);

            m_medalsContentPRT.SetActive(m_pages[p_pageIndex].pageType == StackpediaPageType.MEDALS);
            m_solbevioContentPRT.SetActive(m_pages[p_pageIndex].pageType == StackpediaPageType.SOLBEVIO);

            m_currentPage = p_pageIndex;
            if (m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO)
            {
                m_catalogueTMP.text = ItemConfigsLocalizationManager.Instance.GetSolbevioElement(l_tempPage[0].battleCardConfig.Element);
            }
            else if (m_pages[m_currentPage].pageType == StackpediaPageType.MEDALS)
            {
                m_catalogueTMP.text = m_medalPageText;
            }

            // Fills the slots in page order and clears the rest. On creature pages SelectTab runs
            // for each entry, and since a page's entries all share one element, the page's own
            // bookmark ends up selected.
            for (int i = 0; i < m_entriesUI.Count; i++)
            {
                if (i < l_tempPage.Count)
                {
                    m_entriesUI[i].Setup(l_tempPage[i]);
                    if (m_pages[m_currentPage].pageType == StackpediaPageType.SOLBEVIO)
                    {
                        SelectTab(l_tempPage[i].battleCardConfig.Element);
                    }
                }
                else
                {
                    m_entriesUI[i].Setup(null);
                }
            }

            // Needs a non-empty page, since entry 0 is read.
            if (p_setContent)
            {
                SetContent(l_tempPage[0]);
            }

            // The raised bottom tab also sets m_currentPageType, which is how leaving the tutorial
            // is recorded.
            if (l_tempPage[0].battleCardConfig.Tag == CardTag.Badge)
            {
                SelectBottomTab(StackpediaPageType.MEDALS);
            }
            else
            {
                SelectBottomTab(StackpediaPageType.SOLBEVIO);
            }
        }

        /// <summary>
        /// Returns the sprite of the first matching pair, or null when the element has none.
        /// </summary>
        public Sprite GetElementOnPage(Element p_element)
        {
            for (int i = 0; i < m_elementOnPage.Length; i++)
            {
                if (m_elementOnPage[i].element == p_element)
                {
                    return m_elementOnPage[i].sprite;
                }
            }

            return null;
        }

        /// <summary>
        /// A null ability means the slot is locked, so the hint gets the localized unknown title
        /// and description instead.
        /// </summary>
        public void ShowAbilityHint(AbilityConfig p_ability)
        {
            if (p_ability != null)
            {
                m_hoverHintManager.ShowAbilityHint(p_ability, string.Empty, string.Empty);
            }
            else
            {
                m_hoverHintManager.ShowAbilityHint(p_ability, LocalizationManager.Instance.GetAbilityUnknownTitle, LocalizationManager.Instance.GetAbilityUnknownDesc);
            }
        }

        public void ShowSampleHint(string p_title, string p_description)
        {
            m_hoverHintManager.ShowAbilityHint(null, p_title, p_description);
        }

        /// <summary>
        /// Hides the hover hint window; this is the ability slots' hover-exit handler.
        /// </summary>
        public void HidHint()
        {
            m_hoverHintManager.HideWindow(null);
        }

        /// <summary>
        /// Editor button that unlocks and captures every creature entry along with all its
        /// abilities and habitats, then redraws the current page and entry.
        /// </summary>
        [Button]
        private void DebugUnlockAndCaptureAll()
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                m_stackpedia[i].UnlockEntry();
                m_stackpedia[i].CaptureSolbevio();
                for (int j = 0; j < m_stackpedia[i].abilities.Count; j++)
                {
                    m_stackpedia[i].UnlockAbility(m_stackpedia[i].abilities[j].ability);
                }
                for (int j = 0; j < m_stackpedia[i].habitats.Count; j++)
                {
                    m_stackpedia[i].TryUnlockHabitat(m_stackpedia[i].habitats[j].route);
                }
            }

            SetPage(m_currentPage);
            SetContent(CurrentEntry);
        }

        /// <summary>
        /// Index into the Id-sorted creature list used by CaptureDebug; it is not range checked.
        /// </summary>
        [Header("Index (-1 stackpedia id)")]
        public int l_debugSolbevioIndex;
        [Button]
        public void CaptureDebug()
        {
            m_stackpedia[l_debugSolbevioIndex].UnlockEntry();
            m_stackpedia[l_debugSolbevioIndex].CaptureSolbevio();
            m_stackpedia[l_debugSolbevioIndex].UnlockAllAbilities();
            UpdateSolbeviosCounting();
        }

        #region Save Handler

        private int l_stackpediaCount; 
        private SaveReference l_reference;
        /// <summary>
        /// Position of this component in the save system's load ordering.
        /// </summary>
        public int LoadOrder => 2;

        /// <summary>
        /// Writes each creature entry under keys ending in its list index, then the entry count,
        /// the counters and each tutorial flag keyed by config name. The count and the two counters
        /// are also written to PlayerPrefs with the save index as a prefix.
        /// </summary>
        public void Save()
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                SaveEntry(m_stackpedia[i], i);
            }
            
            // Load reads this count back to know how many indexed entries to look for.
            Singleton<SaveHandlerManager>.Instance.Save("STACKPEDIA_CATALOGUE_COUNT", m_stackpedia.Count);
            Singleton<SaveHandlerManager>.Instance.Save("STACKPEDIA_CATALOGUE_SEEN", m_seen);
            Singleton<SaveHandlerManager>.Instance.Save("STACKPEDIA_CATALOGUE_CAPTURED", m_capturedAndEvolved);
            Singleton<SaveHandlerManager>.Instance.Save("CAPTURED_ONLY", m_capturedOnly);

            for (int i = 0; i < m_tutorialStates.Count; i++)
            {
                Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_TUTORIAL_{m_tutorialStates[i].config.name}", m_tutorialStates[i].isUnlocked);
            }
            
            PlayerPrefs.SetInt($"{Singleton<SaveHandlerManager>.Instance.m_saveIndex}STACKPEDIA_CATALOGUE_COUNT", m_stackpedia.Count);
            PlayerPrefs.SetInt($"{Singleton<SaveHandlerManager>.Instance.m_saveIndex}STACKPEDIA_CATALOGUE_SEEN", m_seen);
            PlayerPrefs.SetInt($"{Singleton<SaveHandlerManager>.Instance.m_saveIndex}STACKPEDIA_CATALOGUE_CAPTURED", m_capturedAndEvolved);
        }

        /// <summary>
        /// Reads the saved entry count and then, for each index, the saved card reference. The
        /// flags are applied to the current entry with the same card, so matching goes by card
        /// rather than by position. Counts are recalculated from the loaded flags, tutorial flags
        /// are restored and the tutorial pages are rebuilt.
        /// </summary>
        public IEnumerator Load()
        {
            Singleton<SaveHandlerManager>.Instance.Load("STACKPEDIA_CATALOGUE_COUNT", ref l_stackpediaCount);
            Singleton<SaveHandlerManager>.Instance.Load("STACKPEDIA_CATALOGUE_SEEN", ref m_seen);
            Singleton<SaveHandlerManager>.Instance.Load("STACKPEDIA_CATALOGUE_CAPTURED", ref m_capturedAndEvolved);
            Singleton<SaveHandlerManager>.Instance.Load("CAPTURED_ONLY", ref m_capturedOnly);

            l_loadedEntries.Clear();

            for (int i = 0; i < l_stackpediaCount; i++)
            {
                Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_CONFIG_{i}", ref l_reference);
                
                // Indexes with no stored reference are skipped. Every stored card goes into
                // l_loadedEntries whether or not it still has an entry.
                if (l_reference?.Reference != null)
                {
                    l_loadedEntries.Add((CardDataConfig)l_reference.Reference);
                    for (int j = 0; j < m_stackpedia.Count; j++)
                    {
                        if (m_stackpedia[j].battleCardConfig == l_reference.Reference)
                        {
                            LoadEntry(m_stackpedia[j], i);
                        }
                    }
                }
            }

            // The recount replaces the loaded seen and captured values with ones derived from the
            // entry flags; the captured-only counter keeps its loaded value.
            UpdateSolbeviosCounting();

            bool l_tempTutorialOpenned = false;
            for (int i = 0; i < m_tutorialStates.Count; i++)
            {
                // Reset to false before each key is loaded, so each state starts from false before
                // its own load.
                l_tempTutorialOpenned = false;
                Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_TUTORIAL_{m_tutorialStates[i].config.name}", ref l_tempTutorialOpenned);
                m_tutorialStates[i].isUnlocked = l_tempTutorialOpenned;
            }

            BuildTutorialPages();
            
            yield return null;
        }

        #endregion Save Handler

        #region Save Entries

        /// <summary>
        /// Saves the card reference that Load matches on, then every flag and the ability and
        /// habitat lists, all suffixed with the same index.
        /// </summary>
        private void SaveEntry(StackpediaEntry p_entry, int p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_CONFIG_{p_index}", new SaveReference(p_entry.battleCardConfig));

            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_UNLOCKED_{p_index}", p_entry.isUnlocked);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_ALREADYBEENSEEN_{p_index}", p_entry.alreadyBeenSeen);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_CAPTURED_{p_index}", p_entry.hasBeenCaptured);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_GOLDEN_{p_index}", p_entry.hasGolden);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_SHINY_{p_index}", p_entry.hasShiny);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_FOIL_{p_index}", p_entry.hasFoil);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_ABILITIES_{p_index}", p_entry.abilities);
            Singleton<SaveHandlerManager>.Instance.Save($"STACKPEDIA_ENTRY_HABITATS_{p_index}", p_entry.habitats);
        }

        /// <summary>
        /// Loads straight into the entry's fields by reference, using the keys SaveEntry wrote for
        /// this index; the card reference itself is read by Load.
        /// </summary>
        private void LoadEntry(StackpediaEntry p_entry, int p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_UNLOCKED_{p_index}", ref p_entry.isUnlocked);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_ALREADYBEENSEEN_{p_index}", ref p_entry.alreadyBeenSeen);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_CAPTURED_{p_index}", ref p_entry.hasBeenCaptured);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_GOLDEN_{p_index}", ref p_entry.hasGolden);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_SHINY_{p_index}", ref p_entry.hasShiny);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_FOIL_{p_index}", ref p_entry.hasFoil);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_ABILITIES_{p_index}", ref p_entry.abilities);
            Singleton<SaveHandlerManager>.Instance.Load($"STACKPEDIA_ENTRY_HABITATS_{p_index}", ref p_entry.habitats);
        }

        #endregion Save Entries

        #region Recoup Stackpedia

        /// <summary>
        /// Always restores the given card, and restores its base forms up to two levels back unless
        /// they already appear in the loaded save. All three use the same level and rarity.
        /// </summary>
        public void CheckRecoupSolbevio(BattleCardDataConfig p_battleCardConfig, int p_level, CardRarity p_rarity)
        {
            RecoupSolbevio(p_battleCardConfig, p_level, p_rarity, true);

            if (p_battleCardConfig.IsEvolution)
            {
                RecoupSolbevio(p_battleCardConfig.BaseBattleCardData, p_level, p_rarity);

                if (p_battleCardConfig.BaseBattleCardData.IsEvolution)
                {
                    RecoupSolbevio(p_battleCardConfig.BaseBattleCardData.BaseBattleCardData, p_level, p_rarity);
                }
            }
        }

        /// <summary>
        /// Captures the card's entry, then unlocks every ability group whose level is at or below
        /// p_level. For example, at level 5, groups at levels 1 and 3 are unlocked and a group at
        /// level 7 is not.
        /// </summary>
        private void RecoupSolbevio(BattleCardDataConfig p_card, int p_level, CardRarity p_rarity, bool p_force = false)
        {
            if (l_loadedEntries.Contains(p_card) && !p_force)
            {
                return;
            }

            RecoupCaptured(p_card, p_rarity);

            for (int i = 0; i < p_card.AbilitiesInLevels.Count; i++)
            {
                if (p_level >= p_card.AbilitiesInLevels[i].level)
                {
                    for (int j = 0; j < p_card.AbilitiesInLevels[i].abilities.Count; j++)
                    {
                        UnlockAbility(p_card, p_card.AbilitiesInLevels[i].abilities[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Same unlock, capture and rarity handling as CapturedSolbevio, but without events, the
        /// captured-only counter or a recount.
        /// </summary>
        private void RecoupCaptured(BattleCardDataConfig p_card, CardRarity p_rarity)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                if (m_stackpedia[i].battleCardConfig == p_card)
                {
                    m_stackpedia[i].UnlockEntry();
                    m_stackpedia[i].CaptureSolbevio();

                    if (!m_stackpedia[i].hasGolden && p_rarity == CardRarity.GOLDEN)
                    {
                        m_stackpedia[i].SetHasGolden();
                    }

                    if (!m_stackpedia[i].hasShiny && p_rarity == CardRarity.SHINY)
                    {
                        m_stackpedia[i].SetHasShiny();
                    }

                    if (!m_stackpedia[i].hasFoil && p_rarity == CardRarity.FOIL)
                    {
                        m_stackpedia[i].SetHasFoil();
                    }
                }
            }
        }

        /// <summary>
        /// For every listed card whose flag is true, unlocks its entry and offers the route as a
        /// habitat. Cards with a false flag are ignored.
        /// </summary>
        public void TryRecoupHabitat(RouteDataConfig p_route, List<(CardDataConfig, bool)> p_cards)
        {
            for (int i = 0; i < m_stackpedia.Count; i++)
            {
                for (int j = 0; j < p_cards.Count; j++)
                {
                    if (p_cards[j].Item1 == m_stackpedia[i].battleCardConfig && p_cards[j].Item2)
                    {
                        m_stackpedia[i].UnlockEntry();
                        m_stackpedia[i].TryUnlockHabitat(p_route);
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks, without capturing, the entry of each initial card. Only the first matching
        /// entry per card is touched, and a null config does nothing.
        /// </summary>
        public void TryRecoupInitials()
        {
            if (m_initialSolbevios != null)
            {
                for (int i = 0; i < m_initialSolbevios.cardsData.Length; i++)
                {
                    for (int j = 0; j < m_stackpedia.Count; j++)
                    {
                        if (m_stackpedia[j].battleCardConfig == m_initialSolbevios.cardsData[i])
                        {
                            m_stackpedia[j].UnlockEntry();
                            break;
                        }
                    }
                }
            }
        }

        #endregion Recoup Stackpedia

        #endregion Misc

        #endregion Datas

        /// <summary>
        /// The order matters: bottom tab indexes are cast to this enum, and BottomTabsAnim casts it
        /// back to an index.
        /// </summary>
        public enum StackpediaPageType
        {
            SOLBEVIO,
            TUTORIAL,
            MEDALS
        }
        /// <summary>
        /// Pairs an element with the sprite GetElementOnPage returns for it.
        /// </summary>
        [Serializable]
        public struct ElementOnPage
        {
            public Element element;
            public Sprite sprite;
        }
    }
}
