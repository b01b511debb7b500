/*
 * Tracks three kinds of goals: spawned mission cards, professor missions that finish when a
 * Stackpedia capture count reaches a threshold, and assistant missions that finish when a given
 * badge card is created. Static and singleton events (captures, card creation, trainer defeats,
 * Stackpedia updates, board changes) are turned into progress on these goals. Professor and
 * assistant completions play out at once only on the hub board. Elsewhere they are queued and
 * replayed one at a time after the player returns to the hub. Route challenge progress is kept per
 * config, and Save and Load persist all of this under fixed keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Core
{
    /// <summary>
    /// Singleton that also takes part in the save system through ISaveAndLoad, reporting LoadOrder
    /// 2.
    /// </summary>
    public class MissionManager : Singleton<MissionManager>, ISaveAndLoad
    {
        /// <summary>
        /// Supplies the professor and assistant mission lists, the assistant card configs, the
        /// random mission pool read by GetMission, the spawned and completed flags, and the pool id
        /// and references that Save writes.
        /// </summary>
        [SerializeField]
        private MissionsCatalogueSystemConfig m_missionsCatalogueSystemConfig;

        /// <summary>
        /// Used instead of a mission's own config for the first reward given by a mission that is
        /// not a route challenge; see VerifyGivenReward.
        /// </summary>
        [SerializeField]
        private MissionDataConfig m_firstMissionRewardConfig;

        /// <summary>
        /// Raised from CompleteMission, only for missions still held in m_activeMissions.
        /// </summary>
        public Action<Mission> onCompleteMission;

        /// <summary>
        /// Remaining professor missions in order. Index 0 is the one CheckProfessorMissions
        /// completes, and after each completion ActiveProfessorMission is reset to the new index 0.
        /// </summary>
        private List<ProfessorAssistantMissionDataConfig> m_professorMissions =
            new List<ProfessorAssistantMissionDataConfig>();
        private List<ProfessorAssistantMissionDataConfig> m_assistantMissions =
            new List<ProfessorAssistantMissionDataConfig>();
        /// <summary>
        /// Professor missions whose goal was met off the hub. VerifyAssistantProfessorMissions
        /// replays them front first, and always before any entry in the assistant list.
        /// </summary>
        private List<ProfessorAssistantMissionDataConfig> m_professorMissionsToBeTriggered =
            new List<ProfessorAssistantMissionDataConfig>();
        /// <summary>
        /// Assistant missions whose badge appeared off the hub, replayed only when the professor
        /// list below is empty.
        /// </summary>
        private List<ProfessorAssistantMissionDataConfig> m_assistantMissionsToBeTriggered =
            new List<ProfessorAssistantMissionDataConfig>();
        public ProfessorAssistantMissionDataConfig ActiveProfessorMission { get; private set; }
        public ProfessorAssistantMissionDataConfig ActiveAssistantMission { get; private set; }
        /// <summary>
        /// Set while a professor or assistant completion sequence runs. It is cleared at the end of
        /// WaitRewardAndCameraAfterCompleteProfessor, so on the narrative path it stays true at
        /// least until the queued reward action has run.
        /// </summary>
        public static bool professorAssistentMisisonCompleteRunning { get; private set; }

        [Header("Screenshake")]
        [SerializeField]
        private ScreenShakeProfile m_rewardsReceivedScreenShake;

        /// <summary>
        /// Missions created through CreateMission. Entries leave on despawn or timeout, and Save
        /// writes them in this list's order.
        /// </summary>
        private List<Mission> m_activeMissions = new List<Mission>();
        /// <summary>
        /// Progress per route challenge config. An entry starts at 0 on first creation, is updated
        /// by HandleAddProgress, and is reapplied when the same config spawns again.
        /// </summary>
        private Dictionary<MissionDataConfig, float> m_routeChallengeMissions = new Dictionary<MissionDataConfig, float>();

        /// <summary>
        /// Transform of the most recently created card tagged Professor that has no Fighter.
        /// CreateRandomMission uses it as the spawn point.
        /// </summary>
        private Transform m_professorCardT;
        /// <summary>
        /// True once Load found saved data. Start passes it to the catalogue, and
        /// PopulateProfessorAssistantMissions then keeps the loaded lists instead of rebuilding
        /// them.
        /// </summary>
        private bool m_loaded = false;

        private List<Fighter> m_allies = new List<Fighter>();
        /// <summary>
        /// Opponents still alive. Removing a fighter on defeat is what grants Win progress, and it
        /// happens once per fighter.
        /// </summary>
        private List<Fighter> m_opponentsAlive = new List<Fighter>();

        /// <summary>
        /// Persisted under FIRST_REWARD, so the replacement first reward is granted only once
        /// across sessions.
        /// </summary>
        private bool m_firstRewardGiven = false;

        /// <summary>
        /// Shared scratch fields. The queued focus lambda reads l_tempProfAssistCard only when it
        /// runs, so it focuses whatever card the field holds at that moment.
        /// </summary>
        private Card l_tempProfAssistCard;
        private Vector3 l_rewardsPos;
        private Card l_tempCard2;
        private Card l_tempCard;
        private Vector3 l_spawnPosition;
        private Mission l_mission;
        private bool p_isRouteChallenge;

        /// <summary>
        /// Returns true only for Capture missions while the capture success UI is not showing.
        /// Every other mission type returns false.
        /// </summary>
        public bool CanCompleteMission(MissionDataConfig p_missionDataConfig)
        {
            return p_missionDataConfig.missionType == MissionType.Capture && !UIManager.Instance.IsInCaptureSuccessUI;
        }
        /// <summary>
        /// Subscribes to static events and to CardCreator events. CardCreator.Instance must already
        /// exist when this runs.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            CaptureTask.onCompleteCapture += OnCaptureSolbevio;
            CardCreator.Instance.onCreateCard += CardCreationEventListeners;
            CardCreator.Instance.onRequestMissionCreation += CreateMission;
            CardTask.createRandomMission += CreateRandomMissionFromPosition;
            Trainer.onTrainerDefeatedEnd += RegisterDefeatedTrainer;
            Stackpedia.onUpdateStackpedia += HandleUpdateStackpedia;
        }
        /// <summary>
        /// Detaches from the static events so they no longer call into the destroyed manager.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            CaptureTask.onCompleteCapture -= OnCaptureSolbevio;
            CardTask.createRandomMission -= CreateRandomMissionFromPosition;
            Trainer.onTrainerDefeatedEnd -= RegisterDefeatedTrainer;
            Stackpedia.onUpdateStackpedia -= HandleUpdateStackpedia;
        }
        /// <summary>
        /// The board-change and assistant-check handlers follow the component's enabled state.
        /// </summary>
        private void OnEnable()
        {
            BoardManager.Instance.OnFinishChangeBoard += HandleChangeBoard;
            CardCreator.Instance.onCreateCard += CheckAssistantMissions;
        }
        private void OnDisable()
        {
            // Guards against the singletons already being null, for example during teardown.
            if (BoardManager.Instance != null)
            {
                BoardManager.Instance.OnFinishChangeBoard -= HandleChangeBoard;
            }
            if (CardCreator.Instance != null)
            {
                CardCreator.Instance.onCreateCard -= CheckAssistantMissions;
            }
        }
        /// <summary>
        /// Only arrival at the hub, or a null route, replays queued completions. If loading has not
        /// finished yet, the replay waits for it.
        /// </summary>
        private void HandleChangeBoard(RouteDataConfig p_routeDataConfig)
        {
            if (p_routeDataConfig == null || p_routeDataConfig == Board.Hub.routeDataConfig)
            {
                if (IsSaveLoading.IS_GAME_LOADED)
                {
                    VerifyAssistantProfessorMissions();
                }
                else
                {
                    StartCoroutine(WaitForLoadToFinish());
                }
            }
        }
        /// <summary>
        /// Polls once per frame until the load flag is set, then replays.
        /// </summary>
        private IEnumerator WaitForLoadToFinish()
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }
            VerifyAssistantProfessorMissions();
        }
        /// <summary>
        /// Replays at most one queued mission per call. WaitRewardAndCameraAfterCompleteProfessor
        /// calls this again when its sequence ends, so queued completions chain one after another
        /// instead of overlapping.
        /// </summary>
        private void VerifyAssistantProfessorMissions()
        {
            if (m_professorMissionsToBeTriggered.Count > 0)
            {
                FinishProfessorAssistantMission(m_professorMissionsToBeTriggered[0]);
                m_professorMissionsToBeTriggered.RemoveAt(0);
            }
            else if (m_assistantMissionsToBeTriggered.Count > 0)
            {
                FinishProfessorAssistantMission(m_assistantMissionsToBeTriggered[0]);
                m_assistantMissionsToBeTriggered.RemoveAt(0);
            }
        }
        /// <summary>
        /// With no save loaded, builds the lists from the catalogue, skipping nulls and duplicates.
        /// With a loaded active professor mission, drops entries with a lower threshold. For
        /// example, with thresholds 5, 10, 20 and active 10, the 5 entry is removed, leaving 10 and
        /// 20.
        /// </summary>
        private void PopulateProfessorAssistantMissions()
        {
            if (!m_loaded)
            {
                // Just so if you start the game twice it doesn't load wrong stuff
                m_professorMissions.Clear();
                m_assistantMissions.Clear();
                m_professorMissionsToBeTriggered.Clear();
                m_assistantMissionsToBeTriggered.Clear();

                foreach (ProfessorAssistantMissionDataConfig p in m_missionsCatalogueSystemConfig.professorMissions)
                {
                    if (p != null && !m_professorMissions.Contains(p))
                    {
                        m_professorMissions.Add(p);
                    }
                }
                foreach (ProfessorAssistantMissionDataConfig a in m_missionsCatalogueSystemConfig.assistantMissions)
                {
                    if (a != null && !m_assistantMissions.Contains(a))
                    {
                        m_assistantMissions.Add(a);
                    }
                }
            }

            // On a fresh game ActiveProfessorMission is null here, so the first entry becomes
            // active and no pruning happens.
            if (m_professorMissions.Count > 0)
            {
                if (ActiveProfessorMission == null)
                {
                    ActiveProfessorMission = m_professorMissions[0];
                }
                else
                {
                    for (int i = m_professorMissions.Count - 1; i >= 0; i--)
                    {
                        if (m_professorMissions[i].AmountOfSolbevios < ActiveProfessorMission.AmountOfSolbevios)
                        {
                            m_professorMissions.RemoveAt(i);
                        }
                    }
                }
            }

            if (m_professorMissions.Count > 0 && ActiveProfessorMission == null)
            {
                ActiveProfessorMission = m_professorMissions[0];
            }

            // A loaded ActiveAssistantMission is kept, and assistant entries are never pruned.
            if (m_assistantMissions.Count > 0 && ActiveAssistantMission == null)
            {
                ActiveAssistantMission = m_assistantMissions[0];
            }

            if (CardsInBoardManager.Instance != null)
            {
                // Pushes the active threshold to the board manager, or 0 when no professor mission
                // remains.
                CardsInBoardManager.Instance.CurrentSolbevioAmountForProfessorMission = ActiveProfessorMission != null ? ActiveProfessorMission.AmountOfSolbevios : 0;
            }
        }
        /// <summary>
        /// Only the two capture counts matter; the seen count is ignored.
        /// </summary>
        private void HandleUpdateStackpedia(int p_seen, int p_capturedAndEvolved, int p_capturedOnly)
        {
            CheckProfessorMissions(p_capturedAndEvolved, p_capturedOnly);
        }
        private void CheckProfessorMissions(int p_capturedAndEvolved, int p_capturedOnly)
        {
            if (ActiveProfessorMission == null)
            {
                return;
            }
            // CapturedOnly chooses which count is compared. For example, a threshold of 10 with
            // CapturedOnly false completes when capturedAndEvolved reaches 10, because 10 <= 10.
            int current = ActiveProfessorMission.CapturedOnly ? p_capturedOnly : p_capturedAndEvolved;
            if (ActiveProfessorMission.AmountOfSolbevios <= current)
            {
                // At most one mission completes per update. If the count already passes the next
                // threshold as well, that mission waits for the next Stackpedia update.
                if (Board.Current.routeDataConfig == Board.Hub.routeDataConfig)
                {
                    StartCoroutine(WaitForCaptureScreenInHub(m_professorMissions[0]));
                }
                else
                {
                    // Off the hub the mission is stored and replayed by HandleChangeBoard on
                    // return to the hub.
                    m_professorMissionsToBeTriggered.Add(m_professorMissions[0]);
                }
                m_professorMissions.RemoveAt(0);
                ActiveProfessorMission = m_professorMissions.Count > 0 ? m_professorMissions[0] : null;
                CardsInBoardManager.Instance.CurrentSolbevioAmountForProfessorMission = ActiveProfessorMission != null ? ActiveProfessorMission.AmountOfSolbevios : 0;
            }
        }
        /// <summary>
        /// Delays a hub completion until the capture presentation is over. It waits about 1.25
        /// seconds, then for the camera to settle, then for the capture card UI to close, then for
        /// the camera again. The flag is raised right away so other code can see a completion is
        /// pending.
        /// </summary>
        private IEnumerator WaitForCaptureScreenInHub(ProfessorAssistantMissionDataConfig p_mission)
        {
            professorAssistentMisisonCompleteRunning = true;
            // Adds up scaled frame time, so at 60 frames per second this is about 75 frames, and a
            // zero time scale holds it here.
            for (float i = 0; i < 1.25f; i += Time.deltaTime)
            {
                yield return null;
            }

            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
            {
                yield return null;
            }

            // The do-while yields at least one frame before checking whether the capture card UI
            // is active.
            do
            {
                yield return null;
            } while (UIManager.Instance.CaptureCardUI.IsActive);

            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
            {
                yield return null;
            }

            FinishProfessorAssistantMission(p_mission);
        }
        /// <summary>
        /// With a narrative step, the focus action and then the reward action go through
        /// QueueManager, and TriggerStep is called directly between the two AddToQueue calls.
        /// Without a step, rewards are given at once and the wait coroutine starts.
        /// </summary>
        private void FinishProfessorAssistantMission(ProfessorAssistantMissionDataConfig p_mission)
        {
            professorAssistentMisisonCompleteRunning = true;
            if (p_mission.NarrativeStepOnComplete != null)
            {
                if (p_mission.Type == ProfessorAssistantMissionDataConfig.ProfessorAssistantMissionType.PROFESSOR)
                {
                    // Chooses the card to focus on: the professor card, or the first assistant
                    // card found on the board.
                    l_tempProfAssistCard = CardCreator.Instance.ProfessorCard;
                }
                else
                {
                    l_tempProfAssistCard = GetAssistantCard();
                }
                QueueManager.Instance.AddToQueue(() =>
                {
                    BoardManager.Instance.FocusOnProfessorAssistantMission(l_tempProfAssistCard);
                });
                // The empty callback means nothing runs on step completion. The mission's
                // threshold is passed along with true.
                TutorialManager.Instance.TriggerStep(p_mission.NarrativeStepOnComplete, () =>
                {
                }, p_mission.AmountOfSolbevios, true);
                // The completion UI, the wait coroutine and the rewards run together when this
                // queued action is reached.
                QueueManager.Instance.AddToQueue(() =>
                {
                    UIManager.Instance.ShowMissionCompleteUI();
                    StartCoroutine(WaitRewardAndCameraAfterCompleteProfessor());
                    GiveRewards(p_mission);
                });
            }
            else
            {
                GiveRewards(p_mission);
                StartCoroutine(WaitRewardAndCameraAfterCompleteProfessor());
            }
        }
        /// <summary>
        /// Holds the sequence until tutorials are gone, about 1.1 seconds have passed, and the
        /// camera is settled. It then clears the running flag and replays the next queued
        /// completion, if any.
        /// </summary>
        private IEnumerator WaitRewardAndCameraAfterCompleteProfessor()
        {
            while (Tutorial.DISPLAYING)
            {
                yield return null;
            }

            for (float i = 0; i < 1.1f; i += Time.deltaTime)
            {
                yield return null;
            }

            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
            {
                yield return null;
            }

            professorAssistentMisisonCompleteRunning = false;
            VerifyAssistantProfessorMissions();
        }
        /// <summary>
        /// Despawns the professor card, or the assistant card found on the board, and spawns all
        /// rewards at its former position.
        /// </summary>
        private void GiveRewards(ProfessorAssistantMissionDataConfig p_mission)
        {
            if (p_mission.Type == ProfessorAssistantMissionDataConfig.ProfessorAssistantMissionType.ASSISTANT)
            {
                l_tempCard2 = GetAssistantCard();
                if (l_tempCard2 != null)
                {
                    l_rewardsPos = l_tempCard2.transform.position;
                    l_tempCard2.Despawn();
                }
            }
            else
            {
                l_rewardsPos = CardCreator.Instance.ProfessorCard.transform.position;
                CardCreator.Instance.ProfessorCard.Despawn();
            }

            // In randomized mode, each of AmountOfRewards draws creates one card from the Rewards
            // entries. For example, an AmountOfRewards of 3 gives three draws.
            if (p_mission.RandomizeReward)
            {
                for (int r = 0; r < p_mission.AmountOfRewards; r++)
                {
                    (CardDataConfig cardDataConfig, bool pacified, int cardAmount)result = RandomCard.RandomizeAmong(p_mission.Rewards);
                    CardCreator.Instance.Create(result.cardDataConfig, result.pacified, l_rewardsPos, 1f, 2f);
                }
            }
            else
            {
                // In fixed mode, exactly one card is created per Rewards entry, with that entry's
                // pacified flag.
                for (int r = 0; r < p_mission.Rewards.Length; r++)
                {
                    CardCreator.Instance.Create(p_mission.Rewards[r].m_cardDataConfig, p_mission.Rewards[r].pacified, l_rewardsPos, 1f, 2f);
                }
            }

            // Packs are dropped at the same position after the cards.
            for (int pack = 0; pack < p_mission.PacksToDrop.Count; pack++)
            {
                CardCreator.Instance.CreatePack(p_mission.PacksToDrop[pack], l_rewardsPos);
            }

            // Releases the focus that FocusOnProfessorAssistantMission set.
            BoardManager.Instance.UnfocusProfessorAssistantMission();
        }
        /// <summary>
        /// Returns the first assistant card config in catalogue order that has a card on the board,
        /// or null when none does.
        /// </summary>
        private Card GetAssistantCard()
        {
            for (int i = 0; i < m_missionsCatalogueSystemConfig.assistantCards.Count; i++)
            {
                l_tempCard = CardsInBoardManager.Instance.GetCard(m_missionsCatalogueSystemConfig.assistantCards[i]);
                if (l_tempCard != null)
                {
                    return l_tempCard;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs for every created card. Cards created before loading finishes are ignored. Only the
        /// first assistant mission whose Badge equals the card's config completes.
        /// </summary>
        private void CheckAssistantMissions(Card p_card)
        {
            if (!IsSaveLoading.IS_GAME_LOADED)
            {
                return;
            }
            for (int i = 0; i < m_assistantMissions.Count; i++)
            {
                if (m_assistantMissions[i].Badge == p_card.CardBehavior.Config)
                {
                    if (Board.Current.routeDataConfig == Board.Hub.routeDataConfig)
                    {
                        FinishProfessorAssistantMission(m_assistantMissions[i]);
                    }
                    else
                    {
                        m_assistantMissionsToBeTriggered.Add(m_assistantMissions[i]);
                    }
                    // Removing and then breaking keeps the loop from reading past the shifted
                    // list. The active assistant mission becomes the new first entry, or null when
                    // the list is empty.
                    m_assistantMissions.RemoveAt(i);
                    ActiveAssistantMission = m_assistantMissions.Count > 0 ? m_assistantMissions[0] : null;
                    break;
                }
            }
        }
        /// <summary>
        /// Waits for the base start, then initializes the catalogue with m_loaded and sets up the
        /// professor and assistant missions from it.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();
            m_missionsCatalogueSystemConfig.Initialize(m_loaded);
            PopulateProfessorAssistantMissions();
        }
        private void OnCaptureSolbevio(Card p_card)
        {
            // The cast requires the captured card's behaviour to be a BattleCardBehavior,
            // otherwise it throws InvalidCastException.
            RegisterCaptured((BattleCardBehavior)p_card.CardBehavior);
        }
        private void CardCreationEventListeners(Card p_card)
        {
            RegisterCreatedCard(p_card);
        }
        /// <summary>
        /// Fighter cards are split by owner, and each opponent gets a defeat listener that feeds
        /// Win progress. A card with no Fighter that carries the Professor tag becomes the random
        /// mission spawn point.
        /// </summary>
        private void RegisterCreatedCard(Card p_card)
        {
            if (p_card.Fighter != null)
            {
                if (p_card.Fighter.OwnedByPlayer)
                {
                    m_allies.Add(p_card.Fighter);
                }
                else
                {
                    m_opponentsAlive.Add(p_card.Fighter);
                    p_card.Fighter.onDefeated.AddListener(() => RegisterDefeatedFighter(p_card.Fighter));
                }
            }
            else if (p_card.CardBehavior.Tag.HasFlag(CardTag.Professor))
            {
                m_professorCardT = p_card.transform;
            }
        }
        /// <summary>
        /// Adds 1 to every active Capture mission whose element matches in either direction. For
        /// example, a mission set to Fire|Water matches a Fire capture, and a mission set to Fire
        /// matches a capture whose element is Fire|Water.
        /// </summary>
        private void RegisterCaptured(BattleCardBehavior p_battleCardBehavior)
        {
            for (int i = 0; i < m_activeMissions.Count; i++)
            {
                if (m_activeMissions[i].MissionDataConfig.missionType == MissionType.Capture)
                {
                    // HasFlag with a zero argument is always true, so a zero element value on
                    // either side matches every capture.
                    if (m_activeMissions[i].MissionDataConfig.captureElement.HasFlag(p_battleCardBehavior.Config.Element)
                        || p_battleCardBehavior.Config.Element.HasFlag(m_activeMissions[i].MissionDataConfig.captureElement))
                    {
                        m_activeMissions[i].AddToMissionProgress(1);
                    }
                }
            }
        }
        private void RegisterDefeatedFighter(Fighter p_fighter)
        {
            // The Contains check stops a fighter from being counted twice if its defeat event
            // fires again.
            if (m_opponentsAlive.Contains(p_fighter))
            {
                m_opponentsAlive.Remove(p_fighter);
                AddProgressToMissions(MissionType.Win, 1f);
            }
        }
        /// <summary>
        /// Adds 1 to each active BattleTrainer mission whose trainerCard is the defeated trainer
        /// config. Several missions for the same trainer all advance.
        /// </summary>
        private void RegisterDefeatedTrainer(CardDataConfig p_trainer)
        {
            for (int i = m_activeMissions.Count - 1; i >= 0; i--)
            {
                if (m_activeMissions[i].MissionDataConfig.missionType == MissionType.BattleTrainer &&
                    m_activeMissions[i].MissionDataConfig.trainerCard == p_trainer)
                {
                    m_activeMissions[i].AddToMissionProgress(1);
                }
            }
        }
        /// <summary>
        /// Adds the same progress to every active mission of the given type.
        /// </summary>
        private void AddProgressToMissions(MissionType p_missionType, float p_progress)
        {
            for (int i = 0; i < m_activeMissions.Count; i++)
            {
                if (m_activeMissions[i].MissionDataConfig.missionType == p_missionType)
                {
                    m_activeMissions[i].AddToMissionProgress(p_progress);
                }
            }
        }
        /// <summary>
        /// Spawns at the professor card when one is known, otherwise at the world origin.
        /// </summary>
        public void CreateRandomMission()
        {
            l_spawnPosition = m_professorCardT != null ? m_professorCardT.transform.position : Vector3.zero;
            CreateRandomMissionFromPosition(l_spawnPosition);
        }
        public void CreateRandomMissionFromPosition(Vector3 p_spawnPosition)
        {
            MissionDataConfig l_randomMission = m_missionsCatalogueSystemConfig.GetMission();

            // An exhausted pool gives no mission, and the day goes on without one.
            if (l_randomMission != null)
            {
                CreateMission(l_randomMission, p_spawnPosition);
            }
        }
        /// <summary>
        /// Creates the mission card, wires its events to this manager, marks the config as spawned,
        /// and tracks the mission. A route challenge may swap its main art. It then resumes stored
        /// progress: for example, a config saved at 3 gets AddToMissionProgress(3) on respawn. A
        /// new config is registered at 0.
        /// </summary>
        public void CreateMission(MissionDataConfig p_missionDataConfig, Vector3 p_position, bool p_load = false)
        {
            l_mission = CardCreator.Instance.CreateMission(p_missionDataConfig, p_position, p_load);
            // Leaves l_mission pointing at this mission until the next CreateMission call.
            l_mission.onComplete.AddListener(CompleteMission);
            l_mission.OnDespawn += RemoveMission;
            l_mission.OnRewardsSpawned += HandleRewardsSpawned;
            l_mission.VerifyGiveRewardsAction += VerifyGivenReward;
            l_mission.OnAddProgress += HandleAddProgress;
            l_mission.onRunOutOfTime.AddListener(RunOutOfTime);
            m_missionsCatalogueSystemConfig.SetMissionIsSpawned(p_missionDataConfig, true);
            m_activeMissions.Add(l_mission);

            if (p_missionDataConfig is RouteChallengeDataConfig)
            {
                if (((RouteChallengeDataConfig)p_missionDataConfig).challengeMainArtTexture != null)
                {
                    l_mission.Card.Graphics.ChangeMainArt(((RouteChallengeDataConfig)p_missionDataConfig).challengeMainArtTexture);
                }

                if (m_routeChallengeMissions.ContainsKey(p_missionDataConfig))
                {
                    l_mission.AddToMissionProgress(m_routeChallengeMissions[p_missionDataConfig]);
                }
                else
                {
                    m_routeChallengeMissions.Add(p_missionDataConfig, 0f);
                }
            }
        }
        /// <summary>
        /// The first reward given by a mission that is not a route challenge uses
        /// m_firstMissionRewardConfig and sets the flag. Route challenges always use their own
        /// config and never use up the first reward.
        /// </summary>
        private void VerifyGivenReward(Mission p_mission, bool p_delayedDespawn)
        {
            p_isRouteChallenge = p_mission.MissionDataConfig is RouteChallengeDataConfig;
            if (m_firstRewardGiven || p_isRouteChallenge)
            {
                p_mission.GiveRewards(p_mission.MissionDataConfig, p_delayedDespawn);
            }
            else
            {
                m_firstRewardGiven = true;
                p_mission.GiveRewards(m_firstMissionRewardConfig, p_delayedDespawn);
            }
        }
        /// <summary>
        /// Shakes the camera for spawned rewards, then detaches from l_mission, the mission most
        /// recently passed through CreateMission.
        /// </summary>
        private void HandleRewardsSpawned()
        {
            CameraBehaviour.Instance.Screenshake(m_rewardsReceivedScreenShake);
            l_mission.OnRewardsSpawned -= HandleRewardsSpawned;
        }
        /// <summary>
        /// Mirrors route challenge progress into the dictionary so that Save and a later
        /// CreateMission for the same config see it.
        /// </summary>
        private void HandleAddProgress(Mission p_mission)
        {
            if (p_mission.MissionDataConfig is RouteChallengeDataConfig)
            {
                m_routeChallengeMissions[p_mission.MissionDataConfig] = p_mission.ProgressReference.value;
            }
        }
        /// <summary>
        /// With p_skipHub true, only route challenges are affected. Null entries are skipped, and
        /// the delay is forwarded to each mission.
        /// </summary>
        public void EnableRewarding(bool p_enable, float p_delay = 0f, bool p_skipHub = false)
        {
            for (int i = 0; i < m_activeMissions.Count; i++)
            {
                if (m_activeMissions[i] != null)
                {
                    if (!p_skipHub || m_activeMissions[i].MissionDataConfig is RouteChallengeDataConfig)
                    {
                        m_activeMissions[i].EnableRewardingWithDelay(p_enable, p_delay);
                    }
                }
            }
        }
        /// <summary>
        /// Ignores missions no longer tracked. It disables in-game inputs under the "mission" key,
        /// raises onCompleteMission, marks the config completed, and reports a finished route
        /// challenge to the exploration map.
        /// </summary>
        private void CompleteMission(Mission p_mission)
        {
            if (!m_activeMissions.Contains(p_mission))
            {
                return;
            }
            InputManager.DisableInGameInputs("mission");
            onCompleteMission?.Invoke(p_mission);
            m_missionsCatalogueSystemConfig.SetCompletedMission(p_mission.MissionDataConfig);
            if (p_mission.MissionDataConfig is RouteChallengeDataConfig)
            {
                ExplorationMapManager.Instance.CompleteRouteChallenge(((RouteChallengeDataConfig)p_mission.MissionDataConfig).routeDataConfig);
            }
        }
        /// <summary>
        /// Runs after Load. It waits for loading and a further 0.1 seconds, then completes any
        /// restored mission that is already finished. It walks backwards so indices stay valid if
        /// completion removes entries. On the hub only, it then waits for the camera and replays
        /// one queued professor or assistant completion.
        /// </summary>
        public IEnumerator WaitLoadingToVerifyMissionCompletion()
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.1f);
            for (int i = m_activeMissions.Count - 1; i >= 0; i--)
            {
                if (m_activeMissions[i].IsCompleted)
                {
                    m_activeMissions[i].CompleteMission();
                }
            }

            if (Board.Current == null || Board.Hub == null)
            {
                yield break;
            }

            if (Board.Current.routeDataConfig != Board.Hub.routeDataConfig)
            {
                yield break;
            }

            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
            {
                yield return null;
            }
            VerifyAssistantProfessorMissions();
        }
        /// <summary>
        /// Drops the first active mission with this config and clears its spawned flag in the
        /// catalogue. If none matches, Find returns null and Remove does nothing.
        /// </summary>
        private void RunOutOfTime(MissionDataConfig p_missionDataConfig)
        {
            var mission = m_activeMissions.Find(m => m.MissionDataConfig == p_missionDataConfig);
            m_activeMissions.Remove(mission);
            m_missionsCatalogueSystemConfig.SetMissionIsSpawned(p_missionDataConfig, false);
        }
        /// <summary>
        /// Called when a mission card despawns. A mission already removed, for example after a
        /// timeout, is ignored.
        /// </summary>
        private void RemoveMission(Mission p_mission)
        {
            if (m_activeMissions.Contains(p_mission))
            {
                m_activeMissions.Remove(p_mission);
            }
        }
        [Header("DEBUG")]
        [SerializeField]
        private MissionDataConfig m_missionDebug;

        /// <summary>
        /// NaughtyAttributes shows this as an inspector button. It spawns the assigned debug
        /// mission at the origin and does nothing when none is set.
        /// </summary>
        [Button]
        private void DebugAddMission()
        {
            if (m_missionDebug == null)
            {
                return;
            }
            CreateMission(m_missionDebug, Vector3.zero);
        }
        /// <summary>
        /// Spawns the given mission at the world origin.
        /// </summary>
        public void DebugAddMission(MissionDataConfig p_missionDataConfig)
        {
            CreateMission(p_missionDataConfig, Vector3.zero);
        }
        public int LoadOrder => 2;
        /// <summary>
        /// Scratch fields shared by Save and Load.
        /// </summary>
        private int l_count;
        private int l_routeChallengeIndex;
        private int l_routeChallengeCount;
        private float l_routeChallengeProgress;
        private SaveReference l_missionDataConfig;
        private Vector3 l_position;
        /// <summary>
        /// Writes the catalogue state, the first-reward flag, and each active mission under indexed
        /// keys: its config reference, its position, and the card's own state under
        /// ACTIVE_MISSION_i. Two missions give a count of 2 and keys ending in _0 and _1. The
        /// professor and assistant lists and the route challenge progress follow.
        /// </summary>
        public void Save()
        {
            Singleton<SaveHandlerManager>.Instance.Save("MISSIONS_REFERENCE", m_missionsCatalogueSystemConfig.missionReferences);
            Singleton<SaveHandlerManager>.Instance.Save("ACTIVE_MISSIONS_COUNT", m_activeMissions.Count);
            Singleton<SaveHandlerManager>.Instance.Save("MISSION_POOL_ID", m_missionsCatalogueSystemConfig.currentMissionPoolID);
            Singleton<SaveHandlerManager>.Instance.Save("FIRST_REWARD", m_firstRewardGiven);
            for (int i = 0; i < m_activeMissions.Count; i++)
            {
                Singleton<SaveHandlerManager>.Instance.Save($"ACTIVE_MISSION_CONFIG_{i}", new SaveReference(m_activeMissions[i].MissionDataConfig));
                Singleton<SaveHandlerManager>.Instance.Save($"ACTIVE_MISSION_POSITION_{i}", m_activeMissions[i].Card.transform.position);
                m_activeMissions[i].Card.Save($"ACTIVE_MISSION_{i}");
            }
            // Professor mission
            Singleton<SaveHandlerManager>.Instance.Save("PROFESSOR_MISSIONS", m_professorMissions);
            Singleton<SaveHandlerManager>.Instance.Save("ASSISTANT_MISSIONS", m_assistantMissions);
            Singleton<SaveHandlerManager>.Instance.Save("PROFESSOR_MISSIONS_TRIGGER", m_professorMissionsToBeTriggered);
            Singleton<SaveHandlerManager>.Instance.Save("ASSISTANT_MISSIONS_TRIGGER", m_assistantMissionsToBeTriggered);
            Singleton<SaveHandlerManager>.Instance.Save("ACTIVE_PROFESSOR_MISSION", new SaveReference(ActiveProfessorMission));
            Singleton<SaveHandlerManager>.Instance.Save("ACTIVE_ASSISTANT_MISSION", new SaveReference(ActiveAssistantMission));

            // Route challenges
            Singleton<SaveHandlerManager>.Instance.Save("ROUTE_CHALLENGE_MISSIONS_COUNT", m_routeChallengeMissions.Count);
            l_routeChallengeIndex = 0;
            // Route challenge keys are numbered in dictionary enumeration order. Load pairs each
            // config with its progress by that shared index.
            foreach (var item in m_routeChallengeMissions)
            {
                Singleton<SaveHandlerManager>.Instance.Save($"ROUTE_CHALLENGE_CONFIG_{l_routeChallengeIndex}", new SaveReference(item.Key));
                Singleton<SaveHandlerManager>.Instance.Save($"ROUTE_CHALLENGE_PROGRESS_{l_routeChallengeIndex}", item.Value);
                l_routeChallengeIndex++;
            }
        }
        /// <summary>
        /// The ACTIVE_MISSIONS_COUNT key marks an existing save. Without it, the pool id and saved
        /// references are reset. The professor, assistant and route challenge sections each load
        /// only if their own key exists.
        /// </summary>
        public IEnumerator Load()
        {
            if (Singleton<SaveHandlerManager>.Instance.HasKey("ACTIVE_MISSIONS_COUNT"))
            {
                m_loaded = true;

                Singleton<SaveHandlerManager>.Instance.Load("MISSIONS_REFERENCE", ref m_missionsCatalogueSystemConfig.savedMissionReferences);
                m_missionsCatalogueSystemConfig.GetMissionReferences();

                Singleton<SaveHandlerManager>.Instance.Load("ACTIVE_MISSIONS_COUNT", ref l_count);
                Singleton<SaveHandlerManager>.Instance.Load("MISSION_POOL_ID", ref m_missionsCatalogueSystemConfig.currentMissionPoolID);
                Singleton<SaveHandlerManager>.Instance.Load("FIRST_REWARD", ref m_firstRewardGiven);
                for (int i = 0; i < l_count; i++)
                {
                    Singleton<SaveHandlerManager>.Instance.Load($"ACTIVE_MISSION_CONFIG_{i}", ref l_missionDataConfig);
                    Singleton<SaveHandlerManager>.Instance.Load($"ACTIVE_MISSION_POSITION_{i}", ref l_position);

                    if (l_missionDataConfig?.Reference != null)
                    {
                        // Route challenge missions are recreated only while exploring; other
                        // missions are always recreated.
                        if (!(l_missionDataConfig.Reference is RouteChallengeDataConfig) || IsExploring.EXPLORING)
                        {
                            CreateMission(l_missionDataConfig.Reference as MissionDataConfig, l_position, true);
                            // CreateMission appended the new mission, so the last element receives
                            // the saved card state for this index.
                            m_activeMissions[m_activeMissions.Count - 1].Card.Load($"ACTIVE_MISSION_{i}", null);
                        }
                    }
                }
            }
            else
            {
                m_missionsCatalogueSystemConfig.currentMissionPoolID = 0;
                m_missionsCatalogueSystemConfig.savedMissionReferences.Clear();
            }
            // Professor mission
            if (Singleton<SaveHandlerManager>.Instance.HasKey("PROFESSOR_MISSIONS"))
            {
                m_loaded = true;
                Singleton<SaveHandlerManager>.Instance.Load("PROFESSOR_MISSIONS", ref m_professorMissions);
                Singleton<SaveHandlerManager>.Instance.Load("PROFESSOR_MISSIONS_TRIGGER", ref m_professorMissionsToBeTriggered);
                Singleton<SaveHandlerManager>.Instance.Load("ACTIVE_PROFESSOR_MISSION", ref l_missionDataConfig);
                if (l_missionDataConfig?.Reference != null)
                {
                    ActiveProfessorMission = l_missionDataConfig.Reference as ProfessorAssistantMissionDataConfig;
                }
            }

            if (Singleton<SaveHandlerManager>.Instance.HasKey("ASSISTANT_MISSIONS"))
            {
                m_loaded = true;
                Singleton<SaveHandlerManager>.Instance.Load("ASSISTANT_MISSIONS", ref m_assistantMissions);
                Singleton<SaveHandlerManager>.Instance.Load("ASSISTANT_MISSIONS_TRIGGER", ref m_assistantMissionsToBeTriggered);
                Singleton<SaveHandlerManager>.Instance.Load("ACTIVE_ASSISTANT_MISSION", ref l_missionDataConfig);
                if (l_missionDataConfig?.Reference != null)
                {
                    ActiveAssistantMission = l_missionDataConfig.Reference as ProfessorAssistantMissionDataConfig;
                }
            }

            // Route Challenges
            if (Singleton<SaveHandlerManager>.Instance.HasKey("ROUTE_CHALLENGE_MISSIONS_COUNT") && IsExploring.EXPLORING)
            {
                m_routeChallengeMissions.Clear();
                Singleton<SaveHandlerManager>.Instance.Load("ROUTE_CHALLENGE_MISSIONS_COUNT", ref l_routeChallengeCount);
                for (int i = 0; i < l_routeChallengeCount; i++)
                {
                    Singleton<SaveHandlerManager>.Instance.Load($"ROUTE_CHALLENGE_CONFIG_{i}", ref l_missionDataConfig);

                    if (l_missionDataConfig?.Reference is MissionDataConfig missionDataConfig)
                    {
                        // Reset before each read so a value from the previous entry is not carried
                        // over if the read leaves the field unchanged.
                        l_routeChallengeProgress = 0;
                        Singleton<SaveHandlerManager>.Instance.Load($"ROUTE_CHALLENGE_PROGRESS_{i}", ref l_routeChallengeProgress);
                        m_routeChallengeMissions[missionDataConfig] = l_routeChallengeProgress;
                    }
                }
            }
            // Schedules the post-load completion check, then yields once so the save system sees
            // Load finish.
            StartCoroutine(WaitLoadingToVerifyMissionCompletion());
            yield return null;
        }
    }
}
