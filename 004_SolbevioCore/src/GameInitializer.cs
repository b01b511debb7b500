using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using Solbevio.VFX.Animation;
using UnityEngine;
using InputModeIntro = Solbevio.Utilities.InputModeGlobal.InputMode;
using InputManagerIntro = Solbevio.InputSystem.InputManager;

namespace Solbevio.Core
{
    public class GameInitializer : MonoBehaviour
    {
        #region Editor

        [Header("Design")] [SerializeField] private Vector3 m_introProfessorPosition;
        [SerializeField] private float m_introTrainerYPosition;
        [SerializeField] private Vector3 m_houseCardPosition;
        [SerializeField] private Vector3 m_professorCardPosition;
        [SerializeField] private Vector3 m_trainerCardPosition;
        [SerializeField] private float m_trainerCardsSpan = 4;
        [SerializeField] private Vector3 m_packPosition;
        [SerializeField] private Vector3 m_cameraPosition;
        [SerializeField] private Vector2 m_choiceTextPosition;
        [SerializeField] private float m_cameraOrthoSize;
        [SerializeField] private float m_titleFontSize;
        [SerializeField] private float m_solbevioCardsSpan;

        [Header("References")] [SerializeField]
        private CardsCatalogueConfig m_trainers;

        [SerializeField] private CardsCatalogueConfig m_initialSolbevios;
        [SerializeField] private CardDataConfig m_professor1Config;
        [SerializeField] private CardDataConfig m_professor2Config;
        [SerializeField] private CardDataConfig m_professor3Config;
        [SerializeField] private CardDataConfig m_professor4Config;
        [SerializeField] private CardDataConfig m_gameProfessorCard;
        [SerializeField] private CardDataConfig m_hpSkewerConfig;
        [SerializeField] private List<CardDataConfig> m_itemsToEndTaskTutorial;
        [SerializeField] private CardDataConfig m_houseCardDataConfig;
        [SerializeField] private PackDataConfig m_tutorialPackConfig;
        [SerializeField] private PackDataConfig m_initialPackConfig;
        [SerializeField] private GameObject m_gameStartWalls;

        private List<Card> m_trainerChoiceCards = new List<Card>();
        private Card m_trainerCard;
        private CardDataConfig m_trainerChosen;
        private Card m_professorCard;
        private List<Card> m_starterSolbevioCards = new List<Card>();
        private Card m_houseCard;
        private List<Card> m_currentCardsInBoard = new List<Card>();

        #endregion

        #region Propio

        public Action<TutorialTrigger> OnStartIntroStep;

        public Action<TutorialTrigger, Pack> OnStartPackIntroStep;

        [SerializeField]
        [ReadOnly]
        private IntroStep m_currentIntroStep;

        private bool m_fullySkippedIntro;
        private bool m_partiallySkippedIntro;
        
        public void Initialize()
        {
            IsSolbevioSelected.SELECTED = false;
            InputManagerIntro.DisableKeyboardCommands();

            m_currentIntroStep = IntroStep.NONE;

            TutorialManager.Instance.OnTutorialSkipChanged += TutorialSkipChanged;

            Tutorial.IN_INTRO = true;

            InputManagerIntro.ON_CHANGE_CONTROL_SCHEME.AddListener(CheckInput);

            if (Tutorial.SKIPPED)
            {
                m_fullySkippedIntro = true;
            }

            CameraBehaviour.Instance.FocusOn(m_cameraPosition, m_cameraOrthoSize, null, true);

            CreateTrainerChoiceCards();

            SetGameStartWallsState(true);
        }

        private IEnumerator IECheckInput(InputModeIntro p_mode)
        {
            // Waits one frame before switching commands, so the change applies after the frame in
            // which the scheme changed.
            yield return null;
            switch (p_mode)
            {
                case InputModeIntro.GAMEPAD:
                    InputManagerIntro.EnableCommand(InputManagerIntro.Command.MoveCamera);
                    CameraBehaviour.Instance.EnableInputs();
                    break;
                case InputModeIntro.KEYBOARD_MOUSE:
                    InputManagerIntro.DisableCommand(InputManagerIntro.Command.MoveCamera);
                    CameraBehaviour.Instance.DisableInputs();
                    break;
            }
        }

        private void CheckInput(InputModeIntro p_mode)
        {
            // Mouse mode returns the camera to the intro view unless another focus currently holds
            // the camera lock.
            if (p_mode == InputModeIntro.KEYBOARD_MOUSE && !CameraFocus.LOCKED)
            {
                CameraBehaviour.Instance.FocusOn(m_cameraPosition, m_cameraOrthoSize, null, true);
            }

            StartCoroutine(IECheckInput(p_mode));
        }

        private void CreateTrainerChoiceCards()
        {
            if (m_fullySkippedIntro)
            {
                TutorialManager.Instance.SetBeforeTrainerChoiceBlocks();
            }
            else
            {
                TutorialManager.Instance.TriggerTrainerChoiceSteps();
            }

            m_trainerChoiceCards.Clear();

            l_trainerCardsData = m_trainers.cardsData;

            m_currentIntroStep = IntroStep.TRAINER_CHOICE;

            for (int i = 0; i < l_trainerCardsData.Length; i++)
            {
                // Spreads the cards evenly over m_trainerCardsSpan and centres the row on x = 0:
                // with span 4 and 3 cards the offsets are 0, 2, 4, giving x = -2, 0, 2. With
                // exactly one card the divisor is zero, so the float division yields NaN for i = 0
                // and the card gets a NaN x.
                l_xStarterTrainerPos = i * (m_trainerCardsSpan / (l_trainerCardsData.Length - 1));

                l_trainerCard = CardCreator.Instance.Create(l_trainerCardsData[i],
                    new Vector3(l_xStarterTrainerPos - m_trainerCardsSpan / 2, m_introTrainerYPosition));

                m_trainerChoiceCards.Add(l_trainerCard);
            }

            m_professorCard = CardCreator.Instance.Create(m_professor1Config, m_introProfessorPosition);

            m_professorCard.Stackable.onReceiveStackable.AddListener(FinishTrainerChoice);

            StartCoroutine(CheckInputDelay());

            // Waits at least one frame and then for any open dialog to close before applying the
            // current input mode.
            IEnumerator CheckInputDelay()
            {
                do
                {
                    yield return null;
                } while (IsInDialog.IN_DIALOG);

                CheckInput(InputManagerIntro.CurrentInputMode);
            }
        }

        private CardDataConfig[] l_trainerCardsData;
        private float l_xStarterTrainerPos;
        private Card l_trainerCard;
        private List<Stackable> l_stack;

        /// <summary>
        /// Runs when something is stacked onto the professor card during TRAINER_CHOICE. The chosen
        /// trainer's config is kept in m_trainerChosen so the trainer card can be rebuilt when the
        /// main game starts, since the choice card itself is despawned before the starter choice.
        /// </summary>
        private void FinishTrainerChoice(Stackable p_headOfStack)
        {
            l_stack = p_headOfStack.GetAllInStack();

            // Walks backwards so RemoveAt(i) does not shift the indices still to be visited. Every
            // card is detached from the professor stack; only cards absent from that stack are
            // despawned and dropped from the list. If several choice cards are in the stack, the
            // last one visited (lowest index) becomes the chosen trainer.
            for (int i = m_trainerChoiceCards.Count - 1; i >= 0; i--)
            {
                if (!l_stack.Contains(m_trainerChoiceCards[i].Stackable))
                {
                    m_trainerChoiceCards[i].Stackable.Detach();
                    m_trainerChoiceCards[i].Despawn();
                    m_trainerChoiceCards.RemoveAt(i);
                }
                else
                {
                    m_trainerChoiceCards[i].Stackable.Detach();
                    m_trainerCard = m_trainerChoiceCards[i];
                    m_trainerChosen = m_trainerChoiceCards[i].CardBehavior.Config;
                }
            }

            m_professorCard.Stackable.onReceiveStackable.RemoveListener(FinishTrainerChoice);

            if (m_fullySkippedIntro)
            {
                TutorialManager.Instance.SetAfterTrainerChoiceBlocks();
                StartCoroutine(WaitToCreateInitialSolbevioCards());
            }
            else
            {
                // Called by name through Invoke, so renaming CreatePackTutorialCards breaks this
                // silently at runtime.
                Invoke("CreatePackTutorialCards", 0.75f);
            }
        }

        private Pack m_tutorialPack;

        private void CreatePackTutorialCards()
        {
            m_currentIntroStep = IntroStep.PACK;

            m_tutorialPack = CardCreator.Instance.CreatePack(m_tutorialPackConfig,
                m_packPosition, loaded: false);

            m_professorCard.DefineCardData(m_professor2Config, true, null, int.MinValue, false, m_professorCard.CardID);
            OnStartPackIntroStep?.Invoke(TutorialTrigger.INTRO_OPEN_PACK, m_tutorialPack);
            
            CardCreator.Instance.OnFinishOpeningPack += FinishPackTutorial;
        }

        private void FinishPackTutorial(Pack p_pack)
        {
            // OnFinishOpeningPack fires for every pack opened; only the tutorial pack may advance
            // the intro.
            if (p_pack != m_tutorialPack)
            {
                return;
            }

            // Unsubscribes before moving on so a later pack cannot start the task step a second
            // time.
            CardCreator.Instance.OnFinishOpeningPack -= FinishPackTutorial;

            CreateTaskTutorialCards();
        }

        private void CreateTaskTutorialCards()
        {
           
            m_currentIntroStep = IntroStep.TASK;
            
            OnStartIntroStep?.Invoke(TutorialTrigger.INTRO_TASK);

            m_professorCard.DefineCardData(m_professor3Config, true, null, int.MinValue, false, m_professorCard.CardID);

            CardTaskManager.Instance.OnConsumeCardInTask += TryFinishTaskTutorial;
        }

        private void TryFinishTaskTutorial(Card p_card)
        {
            // Any consumed card raises this event; only one of the configured items ends the task
            // step.
            if (!m_itemsToEndTaskTutorial.Contains(p_card.CardBehavior.Config))
            {
                return;
            }

            // Releases whatever the player is dragging before the next step changes the board.
            DraggableManager.Instance.ReleaseHeldDraggable();

            CardTaskManager.Instance.OnConsumeCardInTask -= TryFinishTaskTutorial;

            // Called by name through Invoke; the method name must stay RecipeTutorial.
            Invoke("RecipeTutorial", 0.5f);
        }

        private void RecipeTutorial()
        {
            m_currentIntroStep = IntroStep.RECIPE;
            
            OnStartIntroStep?.Invoke(TutorialTrigger.INTRO_RECIPE);
            
            m_professorCard.DefineCardData(m_professor4Config, true, null, int.MinValue, false, m_professorCard.CardID);

            m_professorCard.Stackable.onReceiveStackable.AddListener(TryFinishRecipeTutorial);
        }

        private Card l_tempSkewerCard;

        /// <summary>
        /// Every stack dropped on the professor during RECIPE lands here; the step ends only when
        /// the stack contains the crafted skewer, which is then consumed.
        /// </summary>
        private void TryFinishRecipeTutorial(Stackable p_headOfStack)
        {
            l_stack = p_headOfStack.GetAllInStack();

            l_tempSkewerCard = null;

            for (int i = 0; i < l_stack.Count; i++)
            {
                if (l_stack[i].Card.CardBehavior.Config == m_hpSkewerConfig)
                {
                    l_tempSkewerCard = l_stack[i].Card;
                    break;
                }
            }

            if (l_tempSkewerCard == null)
            {
                return;
            }

            l_tempSkewerCard.Despawn();
            m_professorCard.Stackable.onReceiveStackable.RemoveListener(TryFinishRecipeTutorial);

            CameraBehaviour.Instance.FocusOn(m_cameraPosition, m_cameraOrthoSize, null, true);

            // Called by name through Invoke, like the other delayed steps.
            Invoke("TriggerTutorialBeforeStarterChoice", .5f);
        }

        private void TriggerTutorialBeforeStarterChoice()
        {
            StartCoroutine(TriggerTutorialBeforeStarterChoiceRoutine());
        }

        private IEnumerator TriggerTutorialBeforeStarterChoiceRoutine()
        {
            // Waits for the starter cards to exist before the starter-choice tutorial trigger
            // fires.
            yield return WaitToCreateInitialSolbevioCards();
            
            OnStartIntroStep?.Invoke(TutorialTrigger.INTRO_CHOOSE_SOLBEVIO);
        }

        private CardDataConfig[] l_solbevioStarterCardsData;
        private float l_xStarterSolbevioPos;
        private Card l_solbevioCard;

        /// <summary>
        /// Shared end point of the full intro and every skip path, so it must tolerate a professor
        /// or trainer card that is null or already gone.
        /// </summary>
        private IEnumerator WaitToCreateInitialSolbevioCards()
        {
            m_currentIntroStep = IntroStep.SOLBEVIO_CHOICE;

            if (m_fullySkippedIntro || m_partiallySkippedIntro)
            {
                TutorialManager.Instance.SetBeforeSolbevioChoiceBlocks();
            }

            m_professorCard?.Despawn();
            m_trainerCard?.Despawn();

            CameraBehaviour.Instance.FocusOn(m_cameraPosition, m_cameraOrthoSize, () =>
            {
                CheckInput(InputManagerIntro.CurrentInputMode);
            }, true);

            // Starter cards are spawned only after the camera has finished moving to the intro
            // view.
            while (CameraFocus.LOCKED)
            {
                yield return null;
            }

            m_starterSolbevioCards.Clear();

            l_solbevioStarterCardsData = m_initialSolbevios.cardsData;

            for (int i = 0; i < l_solbevioStarterCardsData.Length; i++)
            {
                // Same even spacing as the trainer row, centred on x = 0 at y = 0: with span 6 and
                // 4 starters the offsets are 0, 2, 4, 6, giving x = -3, -1, 1, 3. A catalogue of
                // one card divides by zero here too.
                l_xStarterSolbevioPos = i * (m_solbevioCardsSpan / (l_solbevioStarterCardsData.Length - 1));

                l_solbevioCard = CardCreator.Instance.Create(l_solbevioStarterCardsData[i], true,
                    new Vector3(l_xStarterSolbevioPos - m_solbevioCardsSpan / 2, 0), 0f, 0f, true);

                m_starterSolbevioCards.Add(l_solbevioCard);
            }

            m_houseCard = CardCreator.Instance.Create(m_houseCardDataConfig, m_houseCardPosition, 0f, 0f, true);
            // Stacking onto the house card confirms the starter choice.
            m_houseCard.Stackable.onReceiveStackable.AddListener(FinishSolbevioChoice);
        }


        /// <summary>
        /// Starters that are not Usable are removed, walking backwards so RemoveAt keeps the
        /// remaining indices valid. The professor and trainer are recreated here because both were
        /// despawned before the starter choice.
        /// </summary>
        private void FinishSolbevioChoice(Stackable p_headOfStack)
        {
            if (m_fullySkippedIntro || m_partiallySkippedIntro)
            {
                SetGameStartWallsState(false);
            }

            for (int i = m_starterSolbevioCards.Count - 1; i >= 0; i--)
            {
                if (m_starterSolbevioCards[i].Usable)
                {
                    continue;
                }

                m_starterSolbevioCards[i].Stackable.Detach();
                m_starterSolbevioCards[i].Despawn();
                m_starterSolbevioCards.RemoveAt(i);
            }

            SetGameStartWallsState(false);
            
            m_houseCard.Stackable.onReceiveStackable.RemoveListener(FinishSolbevioChoice);

            // Game time starts only once the starter is chosen.
            GameTime.Instance.Initialize();

            m_professorCard = CardCreator.Instance.Create(m_gameProfessorCard, m_professorCardPosition, 0f, 0f, true);

            m_trainerCard = CardCreator.Instance.Create(m_trainerChosen, m_trainerCardPosition, 0f, 0f, true);

            CardCreator.Instance.CreatePack(m_initialPackConfig, m_packPosition);

            if (m_fullySkippedIntro || m_partiallySkippedIntro)
            {
                TutorialManager.Instance.SetAfterSolbevioChoiceBlocks();
            }
            
            UIManager.Instance.SetCanChangeSkipTutorial(true);

            IsSolbevioSelected.SELECTED = true;

            Stackpedia.OnCapturedInitialSolbevio?.Invoke();
            
            Tutorial.IN_INTRO = false;

            m_currentIntroStep = IntroStep.ENDED;
            
            // Unsubscribes from the skip and input events here; after ENDED, skip changes no
            // longer affect this object.
            TutorialManager.Instance.OnTutorialSkipChanged -= TutorialSkipChanged;
            
            InputManagerIntro.ON_CHANGE_CONTROL_SCHEME.RemoveListener(CheckInput);

            if (Tutorial.SKIPPED)
            {
                UIManager.Instance.StoresUI.Show();
                UIManager.Instance.RecipesUI.Show();
            }
        }

        private void DespawnAllCardsInBoard()
        {
            m_currentCardsInBoard = CardsInBoardManager.Instance.GetCards();

            for (int i = 0; i < m_currentCardsInBoard.Count; i++)
            {
                m_currentCardsInBoard[i].RemoveCardsAttachedAndEndTasks();
                m_currentCardsInBoard[i].Despawn();
            }
        }

        /// <summary>
        /// The meaning of a skip toggle depends on the step. Before the pack step it only marks a
        /// full skip, which the trainer-choice code reads later. Inside the guided steps, turning
        /// skip on tears down that step's listener and every board card, then jumps straight to the
        /// starter choice. Turning skip off after the trainer choice is ignored.
        /// </summary>
        private void TutorialSkipChanged(bool p_state)
        {
            switch (m_currentIntroStep)
            {
                case IntroStep.NONE:
                    if (!p_state)
                    {
                        return;
                    }

                    m_fullySkippedIntro = true;

                    break;
                case IntroStep.TRAINER_CHOICE:
                    // Skipping can still be switched both ways while the trainer is being chosen,
                    // because FinishTrainerChoice reads this flag to decide between the guided
                    // steps and the starter choice.
                    m_fullySkippedIntro = p_state;

                    break;
                case IntroStep.PACK:
                    if (!p_state)
                    {
                        return;
                    }

                    if (IsMenuOpen.MENU_OPEN)
                    {
                        UIManager.Instance.HideOnGameMenu();
                    }

                    m_partiallySkippedIntro = true;

                    // Drops the pack listener first so despawning the tutorial pack cannot advance
                    // the intro.
                    CardCreator.Instance.OnFinishOpeningPack -= FinishPackTutorial;

                    m_tutorialPack?.Despawn();

                    // Clears every card on the board, including the professor, so the guided step
                    // leaves nothing behind before the starter choice.
                    DespawnAllCardsInBoard();

                    StartCoroutine(WaitToCreateInitialSolbevioCards());
                    break;
                case IntroStep.TASK:
                    if (!p_state)
                    {
                        return;
                    }

                    if (IsMenuOpen.MENU_OPEN)
                    {
                        UIManager.Instance.HideOnGameMenu();
                    }

                    m_partiallySkippedIntro = true;

                    CardTaskManager.Instance.OnConsumeCardInTask -= TryFinishTaskTutorial;
                    CancelInvoke("RecipeTutorial");

                    DespawnAllCardsInBoard();

                    StartCoroutine(WaitToCreateInitialSolbevioCards());
                    break;
                case IntroStep.RECIPE:
                    if (!p_state)
                    {
                        return;
                    }

                    if (IsMenuOpen.MENU_OPEN)
                    {
                        UIManager.Instance.HideOnGameMenu();
                    }

                    m_partiallySkippedIntro = true;

                    m_professorCard.Stackable.onReceiveStackable.RemoveListener(TryFinishRecipeTutorial);
                    CancelInvoke("TriggerTutorialBeforeStarterChoice");

                    DespawnAllCardsInBoard();

                    StartCoroutine(WaitToCreateInitialSolbevioCards());
                    break;
                case IntroStep.SOLBEVIO_CHOICE:
                    if (!p_state)
                    {
                        return;
                    }

                    // Only sets the flag, so FinishSolbevioChoice applies the after-choice blocks
                    // and opens the walls.
                    m_partiallySkippedIntro = true;

                    break;
                case IntroStep.ENDED:
                    break;
            }
        }

        public void SetGameStartWallsState(bool p_state)
        {
            m_gameStartWalls.SetActive(p_state);
        }

        /// <summary>
        /// Order follows the intro flow; TutorialSkipChanged switches on the current value.
        /// </summary>
        private enum IntroStep
        {
            NONE,
            TRAINER_CHOICE,
            PACK,
            TASK,
            RECIPE,
            SOLBEVIO_CHOICE,
            ENDED
        }

        #endregion
    }
}
