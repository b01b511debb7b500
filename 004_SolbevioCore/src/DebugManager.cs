/*
 * Sets up a debug session and listens for shortcut keys. In debug mode, Start enables camera
 * input, initializes GameTime, lays out the catalogue cards in a row, registers a recipe library
 * with CardTaskManager and creates the catalogue missions; each of the last three steps is skipped
 * when its config is unassigned. In debug mode, or when shortcuts are enabled, Start then runs a
 * coroutine that maps the configured keys to the private actions below. NaughtyAttributes [Button]
 * also exposes those actions in the inspector.
 */
using System.Collections;
using NaughtyAttributes;
using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Solbevio.Core
{
    public class DebugManager : Singleton<DebugManager>
    {
        [FormerlySerializedAs("_initialDebugCards")]  [SerializeField]
        private CardsCatalogueConfig m_initialDebugCards;
        
        [FormerlySerializedAs("_initialDebugMissions")]  [SerializeField]
        private MissionsCatalogueConfig m_initialDebugMissions;

        /// <summary>
        /// Read by CreateInitialCards together with l_solbevioCount. A value of 0 sends every card
        /// through the ordinary creation call.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("_initialSolbevioCount")]
        private int m_initialSolbevioCount = 2;

        [FormerlySerializedAs("_debugRecipes")]
        [SerializeField]
        private RecipesCatalogueLibraryConfig m_debugRecipes;

        public bool enableRoutes;
        
        /// <summary>
        /// Total width of the row of initial debug cards. CreateInitialCards spreads the cards
        /// evenly over it and shifts them by -8, so the row runs from x = -8 to x = 8.
        /// </summary>
        private const float SPAN = 16f;
        
        /// <summary>
        /// Working state for CreateInitialCards only; the counter is reset to zero at the start of
        /// each call.
        /// </summary>
        private int l_solbevioCount;
        private CardDataConfig[] l_cardsData;
        
        /// <summary>
        /// Polled once per frame by ListenToDebugInputs; each key triggers one of the [Button]
        /// actions below.
        /// </summary>
        [HorizontalLine(2, EColor.Blue), Header("GD Config")]
        [SerializeField] private KeyCode m_resetKeyCode;
        
        [SerializeField] private KeyCode m_increaseFastForwardKeyCode;
        [SerializeField] private KeyCode m_decreaseFastForwardKeyCode;

        [SerializeField] private KeyCode m_hideUIKeyCode;
        [SerializeField] private KeyCode m_hideTopButtonsKeyCode;
        [SerializeField] private KeyCode m_openStackpediaKeyCode;
        [SerializeField] private KeyCode m_hideCursorKeyCode;
        [SerializeField] private KeyCode m_hideHintsKeyCode;
        
        /// <summary>
        /// Yields on the base Singleton start coroutine and resumes only after it finishes. Card,
        /// recipe and mission setup run only in debug mode, but the key listener also starts when
        /// only shortcuts are enabled.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();

            if (GameManager.Instance.IsDebugMode)
            {
                CameraBehaviour.Instance.EnableInputs();
                GameTime.Instance.Initialize();

                if (m_initialDebugCards)
                {
                    CreateInitialCards();
                }

                if (m_debugRecipes)
                {
                    CardTaskManager.Instance.AddPossibleRecipes(m_debugRecipes);
                }

                if ( m_initialDebugMissions )
                {
                    CreateInitialMissions();
                }
            }

            if (GameManager.Instance.IsDebugMode || GameManager.Instance.IsShortcutsEnabled)
            {
                StartCoroutine(ListenToDebugInputs());
            }
        }

        private void CreateInitialCards()
        {
            l_solbevioCount = 0;
            
            l_cardsData = m_initialDebugCards.cardsData;
            for (int i = 0; i < l_cardsData.Length; i++)
            {
                // Even spacing across SPAN. With 5 cards the step is 16 / 4 = 4, so after the -8
                // offset the x positions are -8, -4, 0, 4 and 8.
                float l_position = i * (SPAN / (l_cardsData.Length - 1));

                // Only the first m_initialSolbevioCount cards tagged Solbevio are created as if
                // from a pack. Later Solbevio cards take the plain branch.
                if (l_solbevioCount < m_initialSolbevioCount && l_cardsData[i].Tag.HasFlag(CardTag.Solbevio))
                {
                    // Pack-path creation for at most m_initialSolbevioCount cards. HasFlag also
                    // matches tags that combine Solbevio with other flags.
                    CardCreator.Instance.Create
                    (
                        p_cardDataConfig: l_cardsData[i],
                        p_fromPack: true,
                        p_creatorPosition: new Vector3(l_position - 8f, 0, 0)
                    );

                    l_solbevioCount++;
                }
                else
                {
                    // Every other card, including Solbevio cards past the cap, is created at the
                    // same row position with the extra positional arguments given here.
                    CardCreator.Instance.Create
                    (
                        p_cardDataConfig: l_cardsData[i],
                        p_creatorPosition: new Vector3(l_position - 8f, 0, 0),
                        0f,
                        0f,
                        true
                    );
                }
            }
        }
        
        private void CreateInitialMissions()
        {
            // One mission per catalogue entry, created in catalogue order and all at the world
            // origin.
            for ( int i = 0; i < m_initialDebugMissions.missionsData.Length; i++ )
            {
                MissionManager.Instance.CreateMission( m_initialDebugMissions.missionsData[i], Vector3.zero );
            }
        }
        
        /// <summary>
        /// Checks the keys once per frame for as long as the coroutine runs. The else-if chain
        /// handles at most one action per frame: if the reset and hide-UI keys go down in the same
        /// frame, only reset fires.
        /// </summary>
        private IEnumerator ListenToDebugInputs()
        {
            while (true)
            {
                if (Input.GetKeyDown(m_resetKeyCode))
                {
                    ResetGame();
                }
                else if (Input.GetKeyDown(m_increaseFastForwardKeyCode))
                {
                    IncreaseFastForwardByHalf();
                }
                else if (Input.GetKeyDown(m_decreaseFastForwardKeyCode))
                {
                    DecreaseFastForwardByHalf();
                }
                else if (Input.GetKeyDown(m_hideUIKeyCode))
                {
                    HideUI();
                }
                else if (Input.GetKeyDown(m_hideTopButtonsKeyCode))
                {
                    HideTopButtons();
                }
                else if (Input.GetKeyDown(m_openStackpediaKeyCode))
                {
                    OpenSteckpedia();
                }
                else if (Input.GetKeyDown(m_hideCursorKeyCode))
                {
                    HideCursor();
                }
                else if (Input.GetKeyDown(m_hideHintsKeyCode))
                {
                    HideHints();
                }
                
                // Yielding null resumes the loop on the next frame. Without it the while loop
                // would never hand control back and the game would hang.
                yield return null;
            }
        }

        [Button]
        private void ResetGame()
        {
            // Reloads the active scene by its name, discarding the current scene state.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        [Button]
        private void IncreaseFastForwardByHalf()
        {
            // Passes 1.5 here, while the decrease action passes 0.5, so the two keys are not
            // inverses: 1.5 × 0.5 = 0.75.
            GameTime.Instance.MultiplyCurrentFastForwardSpeed(1.5f);
        }

        [Button]
        private void DecreaseFastForwardByHalf()
        {
            GameTime.Instance.MultiplyCurrentFastForwardSpeed(0.5f);
        }

        [Button]
        private void HideUI()
        {
            UIManager.Instance.HideUI();
        }

        [Button]
        private void HideTopButtons()
        {
            // Five separate UI elements share one key. Each is reached through a UIManager
            // property, so a null one throws and the calls after it are skipped.
            UIManager.Instance.ActionButtonsUI.HideShwoTopButtons();
            UIManager.Instance.ExploreUI.HideShow();
            UIManager.Instance.APBarUI.HideAPBar();

            UIManager.Instance.TimeUI.HideShowSun();
            UIManager.Instance.TimeUI.HideShowTimeSpeed();
        }

        [Button]
        private void OpenSteckpedia()
        {
            UIManager.Instance.OpenStackpedia();
        }

        [Button]
        private void HideCursor()
        {
            // Flips Cursor.visible, so the same key alternately hides and shows the cursor.
            if (Cursor.visible)
            {
                Cursor.visible = false;
            }
            else
            {
                Cursor.visible = true;
            }
        }

        [Button]
        private void HideHints()
        {
            // Hover hints and the card inspector's static hint are switched together by the same
            // key press.
            UIManager.Instance.HoverHint.EnableDisableHints();
            UIManager.Instance.InspectCardUI.StaticHint.EnableDisableHints();
        }
    }
}
