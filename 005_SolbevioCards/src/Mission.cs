/*
 * Runs one mission attached to a card: progress towards a target score, an optional countdown,
 * completion, reward spawning and despawn, plus a hover link line for quest routes and a layer
 * swap while grabbed. StartMission sets up state and the countdown; AddToMissionProgress
 * accumulates until the target, then CompleteMission raises onComplete.
 * TriggerCompletedMissionAnimation plays the card's completion sequence and then fires
 * VerifyGiveRewardsAction, whose handler is expected to call GiveRewards, which spawns rewards and
 * despawns. Both the timeout and the reward path end in Despawn. ResetInstance returns the object
 * to a blank state for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    public class Mission : MonoBehaviour, IInstance
    {
        /// <summary>
        /// Set at the start of Despawn and cleared only by ResetInstance.
        /// </summary>
        public bool Despawning { get; private set; }

        [Header("Design")]
        [SerializeField, FormerlySerializedAs("_rewardsDelay")]
        private float m_rewardsDelay = 0.5f;
        [SerializeField]
        private float m_enableCompletionDelay = 0.1f;
        [SerializeField, FormerlySerializedAs("_minRadiusToSpawnCard")]
        private float m_minRadiusToSpawnCard = 1.5f;
        [SerializeField, FormerlySerializedAs("_maxRadiusToSpawnCard")]
        private float m_maxRadiusToSpawnCard = 2f;
        [SerializeField]
        private float m_progressLineStepDelay = 0.2f;


        [Header("Layers")]
        [SerializeField]
        private string m_defaultLayer;
        [SerializeField]
        private string m_topUILayer;
        [SerializeField]
        private Transform m_parentToChangeLayer;

        [Header("References")]
        [SerializeField, FormerlySerializedAs("_progressBarRT")]
        private GameObject m_progressClock;
        [SerializeField]
        private ObjectAnimationBehaviour m_progressClockAnimation;
        [SerializeField]
        private SpriteRenderer m_clockFillSpriteRenderer;
        [SerializeField]
        private SpriteRenderer m_progressLineRenderer;
        [SerializeField]
        private List<float> m_progressLineFillSteps;
        [SerializeField]
        private LineRenderer m_linkLine;

        /// <summary>
        /// Raised by NotifyMissionComplete; all listeners are removed in ResetInstance.
        /// </summary>
        [HideInInspector]
        public UnityEvent<Mission> onComplete;
        /// <summary>
        /// Raised by every Despawn call, whether the countdown ran out or rewards were given.
        /// </summary>
        [HideInInspector]
        public UnityEvent<MissionDataConfig> onRunOutOfTime;
        public Action<Mission> OnFinishedGivingRewards;
        public Action OnRewardsSpawned;
        public Action<Mission> OnZoomOutForRewards;
        public Action<Mission> OnAddProgress;
        public Action<Mission> OnDespawn;

        private MissionDataConfig m_missionDataConfig;
        private Card m_missionCard;
        /// <summary>
        /// Only created for time-limited missions and null otherwise, which is why Save and Load
        /// check it.
        /// </summary>
        private FloatReference m_timeRemaining;
        private RecipeConfig m_recipeConfig;
        private float m_totalTime;
        private FloatReference m_progress;
        private bool m_isTimeRunning;
        private bool m_isCompleted;
        /// <summary>
        /// When false, CompleteMission only freezes time instead of notifying;
        /// EnableRewardingWithDelay can later restore it.
        /// </summary>
        private bool m_rewardingEnabled = true;
        /// <summary>
        /// Set once the completion sequence starts the card's disappear animation, so
        /// TriggerDespawn does not request it again.
        /// </summary>
        private bool m_disappearAnimPlayed;

        private Coroutine m_timeRemainingCoroutine;
        private Coroutine m_progressLineCoroutine;

        /// <summary>
        /// Cached waits avoid allocating a new WaitForSeconds each time these coroutines run.
        /// </summary>
        private WaitForSeconds m_waitTimeToTriggerMissionComplete = new WaitForSeconds(0.35f);
        /// <summary>
        /// Reusable buffers for splitting results in GiveRewards; cleared at the start of each
        /// randomized call.
        /// </summary>
        private List<RandomRewardBase> l_alwaysDropRewards = new();
        private List<RandomRewardBase> l_randomizableRewards = new();
        private WaitForSeconds m_delayedDespawn = new WaitForSeconds(1f);
        private WaitForSeconds m_waitTimeToTriggerDespawn = new WaitForSeconds(0.5f);
        /// <summary>
        /// While this task exists and is active and enabled, the countdown is paused.
        /// </summary>
        public CardTask m_completingTask;

        /// <summary>
        /// One-shot callback: VerifyGiveRewards clears it right after invoking it.
        /// </summary>
        public Action<Mission, bool> VerifyGiveRewardsAction;

        public bool IsCompleted { get { return m_isCompleted; } }
        public MissionDataConfig MissionDataConfig { get { return m_missionDataConfig; } }
        public FloatReference TimeRemainingReference { get { return m_timeRemaining; } }
        public FloatReference ProgressReference { get { return m_progress; } }
        public Card Card
        {
            get { return m_missionCard; }
            set { m_missionCard = value; }
        }
        public RecipeConfig RecipeConfig { get { return m_recipeConfig; } }

        /// <summary>
        /// Moves the whole hierarchy under m_parentToChangeLayer to the top UI layer while held;
        /// HandleRelease moves it back to the default layer.
        /// </summary>
        public void HandleGrab()
        {
           SetObjectAndChildLayer(m_parentToChangeLayer, m_topUILayer);
        }

        public void HandleRelease()
        {
            SetObjectAndChildLayer(m_parentToChangeLayer, m_defaultLayer);
        }

        /// <summary>
        /// Recurses depth-first so every descendant, not just direct children, gets the layer.
        /// </summary>
        private void SetObjectAndChildLayer(Transform p_object, string p_layer)
        {
            p_object.gameObject.layer = LayerMask.NameToLayer(p_layer);

            for(int i = 0; i < p_object.childCount; i++)
            {
                SetObjectAndChildLayer(p_object.GetChild(i), p_layer);
            }
        }

        /// <summary>
        /// The mission card must already be assigned through Card, because the entry animation
        /// callback moves it. A Vector3.zero load position means the card is not repositioned.
        /// </summary>
        public void StartMission(MissionDataConfig p_missionDataConfig, Vector3 p_loadPosition)
        {
            m_missionDataConfig = p_missionDataConfig;

            m_progressClock.SetActive(m_missionDataConfig.hasTimeLimit);

            // A fresh reference each start, so holders of the previous ProgressReference keep the
            // old object.
            m_progress = new FloatReference { value = 0 };

            if (m_missionDataConfig.hasTimeLimit)
            {
                m_totalTime = m_missionDataConfig.timeToComplete;
                m_timeRemaining = new FloatReference { value = m_totalTime };
            }

            // Only Stack and ShopCoins missions take a recipe; other types leave m_recipeConfig as
            // it was, which is null after ResetInstance.
            switch (p_missionDataConfig.missionType)
            {
                case MissionType.Stack:
                case MissionType.ShopCoins:
                    m_recipeConfig = p_missionDataConfig.recipe;
                    break;
            }

            m_isTimeRunning = true;

            m_progressClockAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                if (p_loadPosition != Vector3.zero)
                    m_missionCard.transform.position = p_loadPosition + new Vector3(UnityEngine.Random.Range(0.0001f, 0.0002f), 0, 0);    
            });

            // Stops any earlier countdown so restarting a mission never runs two timers.
            if (m_timeRemainingCoroutine != null)
                StopCoroutine(m_timeRemainingCoroutine);
            if (m_missionDataConfig.hasTimeLimit)
                m_timeRemainingCoroutine = StartCoroutine(UpdateTimeRemaining());
        }

        private IEnumerator UpdateProgressLineAnimation()
        {
            if (m_progressLineRenderer == null || m_progressLineFillSteps == null || m_progressLineFillSteps.Count == 0)
                yield break;

            int l_currentIndex = 0;

            while (m_isTimeRunning)
            {
                var l_fillValue = m_progressLineFillSteps[l_currentIndex];
                m_progressLineRenderer.material.SetFloat("_Fill", l_fillValue);
                yield return new WaitForSeconds(m_progressLineStepDelay);
                l_currentIndex = (l_currentIndex + 1) % m_progressLineFillSteps.Count;
            }
        }

        /// <summary>
        /// Each frame it subtracts GameTime.DeltaTime and sets the clock fill to the remaining
        /// fraction: with 60 s total and 15 s left the fill is 0.25. A zero total gives fill 0
        /// instead of dividing by zero. At or below zero it despawns the mission and ends the loop.
        /// </summary>
        private IEnumerator UpdateTimeRemaining()
        { 
            while (true)
            {
                if (m_missionDataConfig.hasTimeLimit && m_isTimeRunning)
                {
                    // Frames spent while the completing task is active are skipped entirely, so no
                    // time is lost during it.
                    if(m_completingTask != null && m_completingTask.isActiveAndEnabled)
                    {
                        yield return null;
                        continue;
                    }

                    m_timeRemaining.value -= GameTime.DeltaTime;

                    float l_clockFillValue = m_totalTime > 0 ? m_timeRemaining.value / m_totalTime : 0f;

                    if(m_clockFillSpriteRenderer != null)
                        m_clockFillSpriteRenderer.material.SetFloat("_Fill", l_clockFillValue);

                    if (m_timeRemaining.value <= 0)
                    {
                        EndTimer();
                        m_timeRemainingCoroutine = null;
                        break;
                    }
                }
                yield return null;
            }
        }

        private void EndTimer()
        {
            Despawn();
        }

        /// <summary>
        /// Returns true only when this call completes the mission. With a target of 10 and progress
        /// at 8, adding 3 gives 11 and completes. For route challenges, OnAddProgress fires only
        /// while the card is on the current board, and reaching the target off the board despawns
        /// the card and returns false.
        /// </summary>
        public bool AddToMissionProgress(float p_progress)
        {
            m_progress.value += p_progress;

            if(m_missionDataConfig is RouteChallengeDataConfig)
            {
                if (IsValidMission())
                    OnAddProgress?.Invoke(this);
            }

            //Check if mission is completed
            if (m_progress.value >= m_missionDataConfig.targetScore)
            {
                if ((m_missionDataConfig is RouteChallengeDataConfig && !IsValidMission()))
                {
                    m_missionCard?.Despawn(null, false);
                    return false;
                }

                CompleteMission();

                return true;
            }

            return false;
        }

        private bool IsValidMission()
        {
            // Valid only while the card exists and reports being on the current board.
            return m_missionCard != null && m_missionCard.IsInCurrentBoard();
        }

        /// <summary>
        /// ShopCoins missions are marked complete only once progress reaches the target; other
        /// types are marked unconditionally. With rewarding disabled, time is only frozen and the
        /// completed flag stays set so EnableRewardingWithDelay can finish the job later.
        /// </summary>
        public void CompleteMission()
        {
            if (m_missionDataConfig.missionType != MissionType.ShopCoins)
                m_isCompleted = true;
            else if (m_progress.value >= m_missionDataConfig.targetScore)
                m_isCompleted = true;

            if (m_timeRemainingCoroutine != null)
                StopCoroutine(m_timeRemainingCoroutine);

            if (m_rewardingEnabled)
                NotifyMissionComplete();
            else
                m_isTimeRunning = false;
        }

        public void NotifyMissionComplete()
        {
            // Suppressed until the game has finished loading, so restoring a completed mission
            // does not fire completion again.
            if (!IsSaveLoading.IS_GAME_LOADED)
                return;

            if (m_missionDataConfig.missionType == MissionType.ShopCoins && m_progress.value < m_missionDataConfig.targetScore)
                return;

            // Unity's overloaded null check keeps a destroyed mission from raising the event.
            if (this != null)
                onComplete?.Invoke(this);
        }

        /// <summary>
        /// Time-limited missions first play the clock's exit animation, wait 0.35 s, then run the
        /// card sequence; others start it at once.
        /// </summary>
        public void TriggerCompletedMissionAnimation()
        {
            if (MissionDataConfig != null && MissionDataConfig.hasTimeLimit)
                m_progressClockAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, ()=> StartCoroutine(WaitToTriggerMissionCompleteAnim()));
            else
                MissionCompleteAnimation();
        }

        private IEnumerator WaitToTriggerMissionCompleteAnim()
        {
            yield return m_waitTimeToTriggerMissionComplete;
            MissionCompleteAnimation();
        }

        /// <summary>
        /// Timed relative to the start of the card's completion animation: at 1.6 s the card's
        /// disappear animation starts, and at 1.7 s the zoom-out callback fires, dragging is
        /// re-enabled, rewards are verified with a delayed despawn and OnRewardsSpawned is raised.
        /// </summary>
        private void MissionCompleteAnimation()
        {
            m_missionCard.MissionCompletedAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, new List<DelayedAction>
            {
                new DelayedAction() { action = ()=> 
                {
                    m_disappearAnimPlayed = true;
                    m_missionCard.DisappearAnim.PlayList();
                }, triggerPoint = DelayedAction.TriggerPoint.AtStart, delay = 1.6f },
                new DelayedAction() { action = ()=> OnZoomOutForRewards?.Invoke(this), triggerPoint = DelayedAction.TriggerPoint.AtStart, delay = 1.7f },
                new DelayedAction() { action = ()=> 
                {
                    m_missionCard.Draggable.enabled = true;
                    VerifyGiveRewards(true);
                    OnRewardsSpawned?.Invoke();                    
                }, triggerPoint = DelayedAction.TriggerPoint.AtStart, delay = 1.7f }
            });
        }

        /// <summary>
        /// Coroutines cannot be started on an inactive object, so the request is dropped in that
        /// case.
        /// </summary>
        public void EnableRewardingWithDelay(bool p_enabled, float p_delay)
        {
            if (!gameObject.activeInHierarchy)
                return;

            StartCoroutine(EnableRewardingWithDelayCoroutine(p_enabled, p_delay));
        }

        /// <summary>
        /// After the delay the flag is applied; if rewarding was just enabled and the mission is
        /// already complete, CompleteMission runs again via a timer named with this instance's id.
        /// </summary>
        private IEnumerator EnableRewardingWithDelayCoroutine(bool p_enabled, float p_delay)
        {
            yield return new WaitForSeconds(p_delay);

            m_rewardingEnabled = p_enabled;

            if (p_enabled && m_isCompleted)
            {
                new LZTween.Timer(m_enableCompletionDelay, $"DelayComplete{GetInstanceID()}", true, CompleteMission);
            }
        }

        /// <summary>
        /// Clearing the action makes the call one-shot, so a second call does nothing unless a
        /// handler is registered again.
        /// </summary>
        private void VerifyGiveRewards(bool p_delayedDespawn = false)
        {
            VerifyGiveRewardsAction?.Invoke(this, p_delayedDespawn);
            VerifyGiveRewardsAction = null;
        }

        /// <summary>
        /// Without randomization every result spawns once. With it, always-drop results all spawn,
        /// and amountOfRewards minus their count are drawn from the rest: 5 rewards with 2
        /// always-drop gives 3 draws, while 2 or fewer rewards gives none. Rewards appear around
        /// this mission's position within the spawn radii.
        /// </summary>
        public void GiveRewards(MissionDataConfig p_missionDataConfig, bool p_delayedDespawn = false)
        {
            if (p_missionDataConfig.randomizeReward)
            {
                l_alwaysDropRewards.Clear();
                l_randomizableRewards.Clear();

                for (int i = 0; i < p_missionDataConfig.Results.Length; i++)
                {
                    if (p_missionDataConfig.Results[i].alwaysDrop == true)
                    {
                        l_alwaysDropRewards.Add(p_missionDataConfig.Results[i]);
                    }
                    else
                    {
                        l_randomizableRewards.Add(p_missionDataConfig.Results[i]);
                    }
                }

                for (int i = 0; i < l_alwaysDropRewards.Count; i++)
                {
                    Singleton<CardCreator>.Instance.CreateReward(l_alwaysDropRewards[i], this.transform.position, m_minRadiusToSpawnCard, m_maxRadiusToSpawnCard);
                }

                int l_remainingRewards = p_missionDataConfig.amountOfRewards - l_alwaysDropRewards.Count;

                if (l_remainingRewards > 0 && l_randomizableRewards.Count > 0)
                {
                    var l_randomizableRewardsToList = l_randomizableRewards.ToArray();

                    for (int i = 0; i < l_remainingRewards; i++)
                    {
                        RandomRewardBase l_randomReward = RandomRewardBase.RandomizeAmong(l_randomizableRewardsToList);
                        Singleton<CardCreator>.Instance.CreateReward(l_randomReward, this.transform.position, m_minRadiusToSpawnCard, m_maxRadiusToSpawnCard);
                    }
                }
            }
            else
            {
                for (int i = 0; i < p_missionDataConfig.Results.Length; i++)
                {
                    RandomRewardBase l_reward = p_missionDataConfig.Results[i];
                    Singleton<CardCreator>.Instance.CreateReward(l_reward, this.transform.position, m_minRadiusToSpawnCard, m_maxRadiusToSpawnCard);
                }
            }

            // The delayed path waits 1 s before raising OnFinishedGivingRewards and despawning;
            // otherwise both happen immediately.
            if (p_delayedDespawn)
                StartCoroutine(DelayedDespawn());
            else
            {
                OnFinishedGivingRewards?.Invoke(this);
                Despawn();
            }
        }

        private IEnumerator DelayedDespawn()
        {
            yield return m_delayedDespawn;
            OnFinishedGivingRewards?.Invoke(this);
            Despawn();
        }

        /// <summary>
        /// Raises onRunOutOfTime, stops both coroutines, and if the clock is still in its entry
        /// state plays its exit and waits 0.5 s before despawning the card; otherwise the card
        /// despawns at once. The clock fill is reset to full in both cases.
        /// </summary>
        private void Despawn()
        {
            Despawning = true;

            onRunOutOfTime?.Invoke(m_missionDataConfig);

            if (m_timeRemainingCoroutine != null)
            {
                StopCoroutine(m_timeRemainingCoroutine);
                m_timeRemainingCoroutine = null;
            }

            if (m_progressLineCoroutine != null)
            {
                StopCoroutine(m_progressLineCoroutine);
                m_progressLineCoroutine = null;
            }

            if (m_progressClockAnimation.CurrentState.Equals(ObjectAnimationBehaviour.AnimationType.ENTRY))
            {
                m_progressClockAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, null);
                StartCoroutine(WaitToTriggerDespawn());
            }
            else
            {
                TriggerDespawn();
            }

            m_clockFillSpriteRenderer.material.SetFloat("_Fill", 1f);
        }

        private IEnumerator WaitToTriggerDespawn()
        {
            yield return m_waitTimeToTriggerDespawn;
            TriggerDespawn();
        }

        private void TriggerDespawn()
        {
            // The second argument is true only when the completion sequence has not already
            // started the card's disappear animation.
            m_missionCard.Despawn(null, !m_disappearAnimPlayed);

            if (m_missionCard != null)
                m_missionCard.RemoveMissionFromCard();
        }

        /// <summary>
        /// Stops all coroutines, including pending delayed despawns, and clears state for reuse.
        /// The move listener is removed before the card reference is cleared, since it cannot be
        /// reached afterwards. OnDespawn fires after the fields are cleared, then it and the other
        /// callbacks are dropped so handlers from this run never fire on the next.
        /// </summary>
        public void ResetInstance()
        {
            Despawning = false;

            StopAllCoroutines();
            m_timeRemainingCoroutine = null;
            
            if (m_progressLineCoroutine != null)
            {
                StopCoroutine(m_progressLineCoroutine);
                m_progressLineCoroutine = null;
            }

            SetMissionLinkState(false);
            m_missionCard?.Draggable.onMove.RemoveListener(UpdateMissionLinkPosition);

            m_missionDataConfig = null;
            m_missionCard = null;
            m_recipeConfig = null;
            m_timeRemaining = null;
            m_totalTime = 0;
            m_progress = new FloatReference();
            m_isTimeRunning = false;
            m_isCompleted = false;
            m_rewardingEnabled = true;
            m_disappearAnimPlayed = false;

            m_progressClock.SetActive(false);
            m_progressClockAnimation.SetInitialTransforms();

            OnDespawn?.Invoke(this);
            OnDespawn = null;
            OnAddProgress = null;
            VerifyGiveRewardsAction = null;
            OnRewardsSpawned = null;

            onComplete?.RemoveAllListeners();
            onRunOutOfTime?.RemoveAllListeners();

            if (m_missionCard != null && m_missionCard.Draggable != null)
            {
                m_missionCard.Draggable.onGrab.RemoveAllListeners();
                m_missionCard.Draggable.onRelease.RemoveAllListeners();
            }
        }

        public GameObject GetPrefab()
        {
            return this.gameObject;
        }

        /// <summary>
        /// Keys are prefixed with p_mission; _PROGRESS holds the remaining time, _PROGRESS_VALUE
        /// the accumulated progress, and the timer is saved only for time-limited missions.
        /// </summary>
        public void Save(string p_mission)
        {
            if (m_timeRemaining != null)
                Singleton<SaveHandlerManager>.Instance.Save($"{p_mission}_PROGRESS", m_timeRemaining.value);

            if (m_progress != null)
                Singleton<SaveHandlerManager>.Instance.Save($"{p_mission}_PROGRESS_VALUE", m_progress.value);

            Singleton<SaveHandlerManager>.Instance.Save($"{p_mission}_COMPLETED", m_isCompleted);
        }

        /// <summary>
        /// Must run after StartMission, because values are read into the existing timer and
        /// progress references, and the timer is only restored when it exists.
        /// </summary>
        public void Load(string p_mission)
        {
            if (m_timeRemaining != null)
                Singleton<SaveHandlerManager>.Instance.Load($"{p_mission}_PROGRESS", ref m_timeRemaining.value);

            if (m_progress != null)
                Singleton<SaveHandlerManager>.Instance.Load($"{p_mission}_PROGRESS_VALUE", ref m_progress.value);

            Singleton<SaveHandlerManager>.Instance.Load($"{p_mission}_COMPLETED", ref m_isCompleted);
        }

        /// <summary>
        /// Trainer cards found on hover; only the first one is used as the link's endpoint.
        /// </summary>
        List<Card> l_tempTrainerList = new List<Card>();

        public void SetMissionLinkState(bool p_state)
        {
            m_linkLine.enabled = p_state;
        }
        
        /// <summary>
        /// Point 0 sits at the mission and point 1 at the target.
        /// </summary>
        public void SetMissionLinkPosition(Vector3 p_targetPosition)
        {
            m_linkLine.SetPosition(0, transform.position);
            m_linkLine.SetPosition(1, p_targetPosition);
        }

        /// <summary>
        /// Called whenever the card moves while hovered; does nothing if no trainer was found or
        /// the first one has been destroyed.
        /// </summary>
        public void UpdateMissionLinkPosition()
        {
            if (l_tempTrainerList.Count > 0 && l_tempTrainerList[0] != null)
            { 
                m_linkLine.SetPosition(0, transform.position);
                m_linkLine.SetPosition(1, l_tempTrainerList[0].transform.position);
            }
        }

        /// <summary>
        /// Only for quest-route missions: shows the link line, refreshes the trainer list, points
        /// at the first trainer and follows card moves until HandleUnhover removes the listener.
        /// </summary>
        public void HandleHover()
        {
            if (m_missionDataConfig != null)
                if (m_missionDataConfig.missionType.Equals(MissionType.QuestRoute))
                {
                    SetMissionLinkState(true);

                    l_tempTrainerList.Clear();
                    l_tempTrainerList.AddRange(Singleton<CardsInBoardManager>.Instance.GetTrainerByMissionConfig(MissionDataConfig));

                    if (l_tempTrainerList.Count > 0)
                    {
                        SetMissionLinkPosition(l_tempTrainerList[0].transform.position);
                    }

                    m_missionCard.Draggable.onMove.AddListener(UpdateMissionLinkPosition);
                }
        }

        /// <summary>
        /// Hides the link line and stops following card moves, mirroring HandleHover.
        /// </summary>
        public void HandleUnhover()
        {
            if (m_missionDataConfig != null)
                if (m_missionDataConfig.missionType.Equals(MissionType.QuestRoute))
                {
                    SetMissionLinkState(false);

                    m_missionCard.Draggable.onMove.RemoveListener(UpdateMissionLinkPosition);
                }
        }
    }
}
