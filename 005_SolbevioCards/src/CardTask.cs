/*
 * Runs one timed recipe on a stack of cards and turns its result into new cards, missions or
 * money. StartTask links the task to the head Stackable, works out the total time from worker
 * speed and element affinity, sets up the progress bar and starts the UpdateProgress coroutine
 * through Resume. Each frame the coroutine adds scaled game time to m_progress and redraws the
 * bar. When progress reaches m_totalTime it calls Complete, which runs ProcessMissions and
 * ProcessRecipe, unlinks the stack, may start a follow-up task on the new head, and ends with
 * Stop. Stop and DestroyTask hand the object back to InstantiatorManager, and ResetInstance clears
 * per-task state so the object can run another task. Many l_ fields are scratch values reused
 * between calls.
 */
namespace Solbevio.Cards
{
    using FMODUnity;
    using LZTween;
    using Solbevio.Adaptors;
    using Solbevio.Audio;
    using Solbevio.Combat;
    using Solbevio.Data;
    using Solbevio.GameMechanics;
    using Solbevio.Save;
    using Solbevio.SO;
    using Solbevio.UI;
    using Solbevio.Utilities;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Serialization;
    using UnityEngine.UI;

    /// <summary>
    /// Progress is held in shared FloatReference objects, and each method reads and writes the
    /// bound recipe, stack and timing fields directly. StartTask must be called before Complete or
    /// UpdateCurrentTaskSpeed can do anything, because both depend on m_recipeConfig and
    /// m_stackable.
    /// </summary>
    public class CardTask : MonoBehaviour, IInstance
    {
        public SO.RecipeConfig RecipeConfig => m_recipeConfig;
        /// <summary>
        /// This is the same FloatReference object that UpdateProgress adds to. ResetInstance swaps
        /// in a new object, so anyone who kept the old reference stops seeing updates after a
        /// reset.
        /// </summary>
        public FloatReference ProgressReference => m_progress;
        /// <summary>
        /// Holds the product of all multipliers added through AddSpeedMultiplier, and is applied to
        /// each frame's progress step. ResetInstance also replaces this object.
        /// </summary>
        public FloatReference SpeedMultiplier => m_speedMultiplier;
        /// <summary>
        /// The game time the task needs, in the same units as m_progress. StartTask, UpdateTaskTime
        /// and UpdateCurrentTaskSpeed recompute it.
        /// </summary>
        public float TotalTime => m_totalTime;
        /// <summary>
        /// Complete sets this to the head of the stack. DestroyCard moves it to a neighbouring card
        /// when that card is destroyed, so after consumption it points to a card still in the
        /// stack, or to null.
        /// </summary>
        public Stackable StackHandle => m_stackHandle;

        /// <summary>
        /// On first access the fill image's material is cloned and the clone assigned back to the
        /// image. Later SetFloat and SetColor calls then change only this task's bar and not the
        /// shared material.
        /// </summary>
        public Material ProgressBarInstancedMaterial
        {
            get
            {
                if (m_progressBarInstancedMaterial == null)
                {
                    m_progressBarInstancedMaterial = Instantiate(m_progressBarFillIMG.material);
                    m_progressBarFillIMG.material = m_progressBarInstancedMaterial;
                }
                return m_progressBarInstancedMaterial;
            }
        }

        /// <summary>
        /// MainModule is a struct, but its setters write through to the particle system, so changes
        /// made on the copy stored in l_affinityParticleMain still take effect.
        /// </summary>
        private ParticleSystem.MainModule AffinityParticleMain => m_affinityParticle.main;

        /// <summary>
        /// m_elementSpeedMultiplier divides the total time when element affinity is active. With
        /// 2.5, a task needing 20 seconds takes 8.
        /// </summary>
        [Header("Design")]

        [SerializeField]
        [FormerlySerializedAs("_elementSpeedMultiplier")]
        private float m_elementSpeedMultiplier = 2.5f;
        /// <summary>
        /// Divisor used in TaskSpeedMultiplier: a worker speed of 25 gives 1 + 25/50 = 1.5, so a
        /// 30-second recipe takes 20 seconds.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_taskSpeedDivisor")]
        private float m_taskSpeedDivisor = 50f;
        /// <summary>
        /// These two radii are passed to CardCreator.CreateInNextFrame as the range around this
        /// task where reward cards appear.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_minRadiusToSpawnCard")]
        private float m_minRadiusToSpawnCard = 1.5f;
        [SerializeField]
        [FormerlySerializedAs("_maxRadiusToSpawnCard")]
        private float m_maxRadiusToSpawnCard = 2f;

        [Header("References")]

        [SerializeField]
        [FormerlySerializedAs("_progressBarRT")]
        private RectTransform m_progressBarRT = null;
        /// <summary>
        /// Each frame UpdateProgress sets its width as a fraction of m_progressBarRT's width.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_progressBarFillRT")]
        private RectTransform m_progressBarFillRT = null;
        [SerializeField]
        [FormerlySerializedAs("_progressBarFillIMG")]
        private Image m_progressBarFillIMG = null;
        /// <summary>
        /// Pause enables this overlay and Resume disables it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_progressBarPauseOverlay")]
        private Image m_progressBarPauseOverlay = null;
        /// <summary>
        /// When a MissionRecipeConfig would produce this card, a mission is requested instead. When
        /// the head card has this config after a Consume recipe, the other cards are taken off the
        /// stack.
        /// </summary>
        [FormerlySerializedAs("m_missionCardData")]
        [FormerlySerializedAs("_missionCardData")]
        [SerializeField]
        private CardDataConfig m_missionCardDataConfig = null;
        [SerializeField]
        [FormerlySerializedAs("_audioPlayer")]
        private CardAudioPlayer m_audioPlayer = null;
        [SerializeField]
        private Image m_iconImage = null;
        /// <summary>
        /// Supplies the multiple-workers switch and the speed percentages for the second, third and
        /// later workers.
        /// </summary>
        [SerializeField]
        private GeneralGameSettingsConfig m_generalGameSettingsConfig = null;
        /// <summary>
        /// Rotated every frame in UpdateProgress while no dialog is open, at the affinity speed
        /// when affinity is active.
        /// </summary>
        [SerializeField]
        private Transform m_dreamCatcher = null;
        private Material m_progressBarInstancedMaterial = null;

        /// <summary>
        /// SetupIconBasedOnTaskType picks one of these sprites by task type. Any type without its
        /// own case gets the placeholder.
        /// </summary>
        [Header("UI - Icons")]

        [SerializeField]
        private Sprite m_studyTaskIcon = null;
        [SerializeField]
        private Sprite m_npcTaskIcon = null;
        [SerializeField]
        private Sprite m_openTreasureTaskIcon = null;
        [SerializeField]
        private Sprite m_completeMissionTaskIcon = null;
        [SerializeField]
        private Sprite m_healTaskIcon = null;
        [SerializeField]
        private Sprite m_linkSolbevioToHouseTaskIcon = null;
        [SerializeField]
        private Sprite m_createSolbevioTaskIcon = null;
        [SerializeField]
        private Sprite m_purefySootTaskIcon = null;
        [SerializeField]
        private Sprite m_exploreTaskIcon = null;
        [SerializeField]
        private Sprite m_eatTaskIcon = null;
        [SerializeField]
        private Sprite m_captureSolbevioTaskIcon = null;
        [SerializeField]
        private Sprite m_wildSolbevioSolbevioTaskIcon = null;
        [SerializeField]
        private Sprite m_placeholderTaskIcon = null;

        [Header("Affinity")]

        [SerializeField]
        private GameObject m_elementIconParent = null;
        [SerializeField]
        private Image m_elementIconImage = null;
        /// <summary>
        /// Used instead of m_dreamCatcherRotationSpeed while m_withAffinity is true.
        /// </summary>
        [SerializeField]
        private float m_dreamCatcherRotationSpeedAffinity = 0f;
        [SerializeField]
        private ParticleSystem m_affinityParticle = null;
        /// <summary>
        /// Maps a fighter's Element to the colour and icon shown on the bar and in the particles.
        /// </summary>
        [SerializeField]
        private IconMatcherConfig m_iconMatcherConfig = null;
        /// <summary>
        /// Bar line colour and particle colour when affinity is active but no fighter with an
        /// element is found.
        /// </summary>
        [SerializeField]
        private Color m_defaultColor = default;

        [Header("Animations")]
        [SerializeField]
        private float m_dreamCatcherRotationSpeed = 0f;
        /// <summary>
        /// Its m_currentState is read in StartTask and Stop. ENTRY means the task is on screen, so
        /// Stop animates out; LEAVE means StartTask plays ENTRY.
        /// </summary>
        [SerializeField]
        private UIAnimationBehaviour m_taskAnimations = null;
        /// <summary>
        /// Played only when a completed task is still shown, before the leave animation.
        /// </summary>
        [SerializeField]
        private UIAnimationBehaviour m_blinkProgressBarAnimation = null;

        /// <summary>
        /// Invoked from ResetInstance just before its listeners are removed.
        /// </summary>
        [HideInInspector]
        public UnityEvent<CardTask> onDestroyed;
        /// <summary>
        /// Fires after missions and rewards are processed but before the old head is unlinked and
        /// any follow-up task starts.
        /// </summary>
        [HideInInspector]
        public UnityEvent onComplete;
        /// <summary>
        /// The only event here created with a value. It fires in Complete before missions and
        /// rewards are created.
        /// </summary>
        [HideInInspector]
        public UnityEvent onBeforeProcessRecipe = new UnityEvent();
        /// <summary>
        /// Raised by Stop only on the non-completed path, after the destroy or leave animation has
        /// been started.
        /// </summary>
        [HideInInspector]
        public UnityEvent OnCancelTask;
        /// <summary>
        /// Called from ConsumeCard when a card's remaining uses reach zero, before the card is
        /// destroyed.
        /// </summary>
        public Action<Card> OnConsumeCard = null;
        /// <summary>
        /// Static hook invoked with this task's position when the recipe has
        /// RandomMissionFromManager set.
        /// </summary>
        public static Action<Vector3> createRandomMission;
        /// <summary>
        /// Keyed speed factors. CalculateSpeedMultiplier multiplies all of them into
        /// m_speedMultiplier.
        /// </summary>
        private Dictionary<string, float> m_speedMultipliers = new Dictionary<string, float>();
        /// <summary>
        /// Invoked by DestroyTask before the object is passed to InstantiatorManager.Destroy.
        /// </summary>
        public Action<CardTask> OnReadyToDespawn = null;

        /// <summary>
        /// Passed to RandomRewardBase.GetRarity for every reward whose rarity is rolled.
        /// </summary>
        private float m_shinyChanceBonus = 0f;
        /// <summary>
        /// Private copy filled by DefineCardsToConsume. The ConfigOnly consumption modes remove
        /// entries from it in place.
        /// </summary>
        private List<CardDataConfig> m_cardsToConsume = new List<CardDataConfig>();

        /// <summary>
        /// Head of the stack this task runs on; it is also the stack walked for workers and
        /// consumption.
        /// </summary>
        private Stackable m_stackable = null;
        private Stackable m_stackHandle = null;
        private SO.RecipeConfig m_recipeConfig = null;
        private FloatReference m_progress = new FloatReference() { value = 0f };
        private FloatReference m_speedMultiplier = new FloatReference() { value = 1f };
        private float m_totalTime = 0f;
        private EventReference m_affinitySound = default;
        private bool m_withAffinitySound = false;
        private bool m_withAffinity = false;
        /// <summary>
        /// Null means no progress coroutine is running. Resume uses this to avoid starting a second
        /// one.
        /// </summary>
        private Coroutine m_updateProgressCoroutine = null;
        public CardDataConfig routeToUnlock;
        /// <summary>
        /// The l_ fields are working values reused across calls. Only l_previousTotalTime and
        /// l_tempFighter carry meaning from one frame to the next.
        /// </summary>
        private float l_fillWidth = 0f;
        private ParticleSystem.MainModule l_affinityParticleMain = default;
        private bool l_hasElementAffinity = false;
        private int l_workerCount = 0;
        /// <summary>
        /// Last total time for which the card's task hint was refreshed. It lets
        /// UpdateCurrentTaskSpeed refresh the hint only when the time actually changes.
        /// </summary>
        private float l_previousTotalTime = 0f;
        private List<Stackable> l_allInStack = new List<Stackable>();
        /// <summary>
        /// Shared buffer for both result filters. Each filter returns ToArray, a new array, so
        /// reusing the buffer does not change earlier results.
        /// </summary>
        private List<Solbevio.SO.RandomRewardBase> l_tempConditionResults = new List<Solbevio.SO.RandomRewardBase>();
        private List<Stackable> l_stack = new List<Stackable>();
        /// <summary>
        /// Set at the start of Complete so that Stop calls that are not completions are ignored
        /// while rewards and consumption run. ResetInstance clears it.
        /// </summary>
        private bool m_isCompleting = false;
        /// <summary>
        /// Owners of the houses being consumed; passed to CardCreator for every created reward
        /// card.
        /// </summary>
        private List<Card> m_housedSolbeviosInTask = new List<Card>();
        private SO.RandomRewardBase[] l_tempResults = null;
        private int l_cardsProduced = 0;
        private bool l_pacified = false;
        private bool l_setRarity = false;
        private bool l_corrupted = false;
        private bool l_egg = false;
        private SO.RandomRewardBase l_rewardConfig = null;
        private ScriptableObject l_rewardCardDataConfig = null;
        private MissionDataConfig l_missionDataConfig = null;
        private CardRarity l_rarity = CardRarity.NORMAL;
        private Solbevio.Utilities.Range l_levelRange = new Solbevio.Utilities.Range();
        private List<Stackable> l_stackables = new List<Stackable>();
        private List<TeamMemberHouse> l_housesInStack = new List<TeamMemberHouse>();
        private int l_housesToConsume = 0;
        private EventReference l_resetRef = default;
        private Fighter l_tempFighter = null;

        /// <summary>
        /// Deactivating a GameObject stops its coroutines, so the stored handle is cleared here;
        /// otherwise Resume would think the coroutine is still running and never restart it.
        /// </summary>
        private void OnEnable()
        {
            m_updateProgressCoroutine = null;

            if (m_recipeConfig != null)
            {
                // True when there is no stack, or the stack is no longer linked to a task. The
                // task then ends at once without animation.
                if (m_stackable?.CardTask == null)
                {
                    ForceStop();
                    return;
                }

                Resume();
            }
            else
            {
                // With no recipe bound, the animations are snapped to LEAVE so the next StartTask
                // plays ENTRY from a clean state.
                ResetTaskVisuals();
            }
        }

        /// <summary>
        /// Waits until IsSaveLoading.IS_GAME_LOADED is set and one more frame has passed, then
        /// advances the task once per frame until it completes.
        /// </summary>
        private IEnumerator UpdateProgress()
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }

            yield return null;

            while (true)
            {
                // Workers and affinity are re-evaluated every frame only when the multiple-workers
                // system is on. Otherwise m_totalTime keeps the value from StartTask or
                // UpdateTaskTime.
                if (m_generalGameSettingsConfig.MultipleWorkersSystemEnabled)
                {
                    UpdateCurrentTaskSpeed();
                }

                // Keeps the affinity particles in step with game time scaling; the speed is
                // written only when it has changed.
                l_affinityParticleMain = AffinityParticleMain;
                if (!Mathf.Approximately(l_affinityParticleMain.simulationSpeed, GameTime.TimeScale))
                {
                    l_affinityParticleMain.simulationSpeed = GameTime.TimeScale;
                }

                // While a dialog is open, progress and rotation freeze but the bar is still
                // redrawn.
                if (!IsInDialog.IN_DIALOG)
                {
                    m_progress.value += GameTime.DeltaTime * m_speedMultiplier.value;
                }

                // Bar 200 wide, progress 5, total 20: fill = 200 * 5 / 20 = 50. A total of zero
                // shows a full bar, and the check below then completes the task on the same frame
                // because progress is at least zero.
                l_fillWidth = m_totalTime != 0f ? m_progressBarRT.sizeDelta.x * m_progress.value / m_totalTime : m_progressBarRT.sizeDelta.x;
                m_progressBarFillRT.sizeDelta = new Vector2(l_fillWidth, m_progressBarFillRT.sizeDelta.y);

                if (!IsInDialog.IN_DIALOG)
                {
                    m_dreamCatcher.Rotate(0, 0, m_withAffinity ? -m_dreamCatcherRotationSpeedAffinity * GameTime.DeltaTime : -m_dreamCatcherRotationSpeed * GameTime.DeltaTime);
                }

                // The handle is cleared before the coroutine exits, so a later Resume can start a
                // new one.
                if (m_progress.value >= m_totalTime)
                {
                    Complete();
                    m_updateProgressCoroutine = null;
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Recomputes total time from the workers currently on the stack, but only for recipes
        /// whose tag requirements include Trainer or Solbevio. The first worker counts in full and
        /// later ones are scaled down. With speeds 10, 10, 10 and percentages 0.5 and 0.25, the sum
        /// is 10 + 5 + 2.5 = 17.5, giving a multiplier of 1.35.
        /// </summary>
        private void UpdateCurrentTaskSpeed()
        {
            if (m_recipeConfig == null || m_stackable == null)
            {
                return;
            }

            bool hasWorkers = false;
            for (int j = 0; j < m_recipeConfig.cardsWithTag.Length; j++)
            {
                if (m_recipeConfig.cardsWithTag[j].HasFlag(CardTag.Trainer) || m_recipeConfig.cardsWithTag[j].HasFlag(CardTag.Solbevio))
                {
                    hasWorkers = true;
                    break;
                }
            }

            if (!hasWorkers)
            {
                return;
            }

            float calculatedSpeed = 0;
            l_allInStack = m_stackable.GetAllInStack();
            l_workerCount = 0;
            for (int i = 0; i < l_allInStack.Count; i++)
            {
                // A usable card with a Fighter counts as a fighter worker, and continue skips the
                // trainer check for it. Trainer cards count without the Usable check.
                if (l_allInStack[i].Card.Fighter != null && l_allInStack[i].Card.Usable)
                {
                    float fighterSpeed = l_allInStack[i].Card.Fighter.TaskSpeed;
                    if (l_workerCount == 1)
                    {
                        fighterSpeed *= m_generalGameSettingsConfig.SecondWorkerPercentage;
                    }
                    else if (l_workerCount == 2)
                    {
                        fighterSpeed *= m_generalGameSettingsConfig.ThirdWorkerPercentage;
                    }
                    else if (l_workerCount > 0)
                    {
                        fighterSpeed *= m_generalGameSettingsConfig.FourthPlusWorkerPercentage;
                    }

                    calculatedSpeed += fighterSpeed;

                    // StartedTask is called on every usable fighter each frame while the system is
                    // on.
                    l_allInStack[i].Card.Fighter.StartedTask(m_recipeConfig);

                    l_workerCount++;
                    continue;
                }

                if (l_allInStack[i].Card.TrainerComponent != null)
                {
                    float trainerSpeed = l_allInStack[i].Card.TrainerComponent.TaskSpeed;
                    if (l_workerCount == 1)
                    {
                        trainerSpeed *= m_generalGameSettingsConfig.SecondWorkerPercentage;
                    }
                    else if (l_workerCount == 2)
                    {
                        trainerSpeed *= m_generalGameSettingsConfig.ThirdWorkerPercentage;
                    }
                    else if (l_workerCount > 0)
                    {
                        trainerSpeed *= m_generalGameSettingsConfig.FourthPlusWorkerPercentage;
                    }

                    calculatedSpeed += trainerSpeed;

                    l_workerCount++;
                }
            }

            // Affinity needs a usable Solbevio-tagged card whose config element equals the
            // recipe's elementAffinity. The else branch resets the flag on each mismatch and break
            // keeps the first match, so the result says whether any card matched. An empty stack
            // leaves both values unchanged.
            for (int i = 0; i < l_allInStack.Count; i++)
            {
                if ((l_allInStack[i].CardBehavior.Tag & CardTag.Solbevio) == CardTag.Solbevio && l_allInStack[i].CardBehavior.Config.Element == m_recipeConfig.elementAffinity
                    && l_allInStack[i].Card.Usable)
                {
                    l_tempFighter = l_allInStack[i].Card.Fighter;
                    m_withAffinity = true;
                    break;
                }
                else
                {
                    m_withAffinity = false;
                    l_tempFighter = null;
                }
            }

            // For example, 30 / 1.35 is about 22.2 seconds, and with affinity 22.2 / 2.5 is about
            // 8.9 seconds.
            m_totalTime = m_recipeConfig.taskDuration / TaskSpeedMultiplier(calculatedSpeed);

            m_withAffinitySound = false;
            if (m_withAffinity)
            {
                l_affinityParticleMain = AffinityParticleMain;
                ProgressBarInstancedMaterial.SetFloat("_Strength", 1f);
                m_affinityParticle.gameObject.SetActive(true);
                m_totalTime /= m_elementSpeedMultiplier;

                // Element colour, icon and strong-attack sound are used only when the matched card
                // has a fighter with an element. Otherwise the default colour is shown with no
                // sound.
                if (l_tempFighter != null && l_tempFighter.Element != Element.None)
                {
                    l_tempFighter.CombatGraphics.PlayElementHighlightAnim();
                    ProgressBarInstancedMaterial.SetColor("_LinesColor", m_iconMatcherConfig.GetColor(l_tempFighter.Element));
                    l_affinityParticleMain.startColor = m_iconMatcherConfig.GetColor(l_tempFighter.Element);
                    m_elementIconParent.SetActive(true);
                    m_elementIconImage.sprite = m_iconMatcherConfig.GetIcon(l_tempFighter.Element);

                    m_affinitySound = l_tempFighter.GetCombatAudio(AttackStrength.STRONG);
                    m_withAffinitySound = true;
                }
                else
                {
                    ProgressBarInstancedMaterial.SetColor("_LinesColor", m_defaultColor);
                    l_affinityParticleMain.startColor = m_defaultColor;
                }
                m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
            }
            else
            {
                m_affinityParticle.gameObject.SetActive(false);
                m_elementIconParent.SetActive(false);
                ProgressBarInstancedMaterial.SetFloat("_Strength", 0f);
                m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
            }

            // The hint on the head card is refreshed only when the total time has changed, not
            // every frame.
            if (!Mathf.Approximately(m_totalTime, l_previousTotalTime))
            {
                l_previousTotalTime = m_totalTime;
                m_stackable.Card.RefreshTaskHint();
            }
        }

        /// <summary>
        /// Finishes the task in this order: block cancels, play the affinity sound, raise
        /// onBeforeProcessRecipe, create missions and rewards, consume ingredients, raise
        /// onComplete, unlink the old head, try a follow-up task, then stop as completed.
        /// </summary>
        private void Complete()
        {
            m_isCompleting = true;

            m_affinityParticle.gameObject.SetActive(false);

            // Kept as a local because DestroyCard can move m_stackHandle during consumption, while
            // the original head still has to be unlinked.
            Stackable recipeHeadOfStack = m_stackable;
            m_stackHandle = m_stackable;

            if (m_withAffinitySound)
            {
                AudioManager.Instance.Play(m_affinitySound, m_stackable.transform.position);
            }

            onBeforeProcessRecipe?.Invoke();

            if (m_recipeConfig != null)
            {
                ProcessMissions();
                ProcessRecipe(m_stackable);
            }

            onComplete?.Invoke();

            if (recipeHeadOfStack != null)
            {
                recipeHeadOfStack.SetTask(null);
            }

            bool instantTask = false;

            // Card task recipes never chain. For other recipes, the head of whatever is left is
            // offered to CardTaskManager. If it gets a new task, this one is destroyed at once
            // without the blink and leave animations.
            if (m_stackHandle != null && m_recipeConfig is not CardTaskRecipeConfig)
            {
                Stackable newHead = m_stackHandle.GetHeadOfStack();
                if (newHead != null)
                {
                    CardTaskManager.Instance.TryStartTask(newHead);
                    instantTask = newHead.CardTask != null;
                }
            }

            // The unlink flag is false because recipeHeadOfStack was already unlinked above.
            Stop(true, false, instantTask);
        }

        /// <summary>
        /// Keeps entries whose condition is null or whose condition returns true. Null entries pass
        /// too, because the null-conditional makes their condition null. Null input returns null.
        /// </summary>
        private SO.RandomRewardBase[] RemoveResultsThatDidntPassCondition(SO.RandomRewardBase[] p_results)
        {
            if (p_results == null)
            {
                return null;
            }

            l_tempConditionResults.Clear();
            for (int i = 0; i < p_results.Length; i++)
            {
                if (p_results[i]?.condition == null || p_results[i].condition.Result())
                {
                    l_tempConditionResults.Add(p_results[i]);
                }
            }

            return l_tempConditionResults.ToArray();
        }

        /// <summary>
        /// Keeps only RandomCard entries whose card is not yet a known school result. Entries of
        /// any other reward type are dropped.
        /// </summary>
        private SO.RandomRewardBase[] RemoveKnownSchoolResults(SO.RandomRewardBase[] p_results)
        {
            l_tempConditionResults.Clear();
            for (int i = 0; i < p_results.Length; i++)
            {
                if (p_results[i] is SO.RandomCard randomCard)
                {
                    if (!GameDataManager.Instance.SchoolResultIsKnown(randomCard.m_cardDataConfig))
                    {
                        l_tempConditionResults.Add(p_results[i]);
                    }
                }
            }

            return l_tempConditionResults.ToArray();
        }

        /// <summary>
        /// Works out which solbevios live in the houses being consumed, picks the result list for
        /// the time of day, spawns rewards, then consumes ingredients according to the recipe's
        /// consumption mode.
        /// </summary>
        private void ProcessRecipe(Stackable p_headOfStack)
        {
            // Counts how many house cards the recipe consumes, which is how many houses' owners
            // are collected below.
            l_housesToConsume = 0;
            for (int i = 0; i < m_cardsToConsume.Count; i++)
            {
                if (m_cardsToConsume[i].Tag.HasFlag(CardTag.House))
                {
                    l_housesToConsume++;
                }
            }

            m_housedSolbeviosInTask.Clear();

            l_housesInStack = p_headOfStack.GetHousesInStack();

            // Houses are taken from the end of the list. With three houses in the stack and one to
            // consume, only the last house's owners are collected.
            for (int i = l_housesInStack.Count - 1; i >= 0; i--)
            {
                if (l_housesToConsume == 0)
                {
                    break;
                }

                m_housedSolbeviosInTask.AddRange(l_housesInStack[i].Owners);
                l_housesToConsume--;
            }

            // Day or night lists are used only when not empty and the cycle matches; otherwise
            // card task recipes derive rewards from the solbevio count, and the rest fall back to
            // Results. With sequentialResults every entry is produced once in order; otherwise
            // rewardsProduced random picks are made.
            if (m_recipeConfig.possibleResultsDuringDay.Length != 0 && Singleton<DayNightCycle>.Instance.CurrentDayNightCycle.Equals(DayNightCycleState.Day))
            {
                if (m_recipeConfig.possibleResultsDuringDay.Length != 0)
                {
                    l_cardsProduced = m_recipeConfig.sequentialResults ? m_recipeConfig.possibleResultsDuringDay.Length : m_recipeConfig.rewardsProduced;
                    l_tempResults = m_recipeConfig.possibleResultsDuringDay;
                }
                else
                {
                    l_cardsProduced = m_recipeConfig.sequentialResults ? m_recipeConfig.Results.Length : m_recipeConfig.rewardsProduced;
                    l_tempResults = m_recipeConfig.Results;
                }
            }
            else if (m_recipeConfig.possibleResultsDuringNight.Length != 0 && Singleton<DayNightCycle>.Instance.CurrentDayNightCycle.Equals(DayNightCycleState.Night))
            {
                if (m_recipeConfig.possibleResultsDuringNight.Length != 0)
                {
                    l_cardsProduced = m_recipeConfig.sequentialResults ? m_recipeConfig.possibleResultsDuringNight.Length : m_recipeConfig.rewardsProduced;
                    l_tempResults = m_recipeConfig.possibleResultsDuringNight;
                }
                else
                {
                    l_cardsProduced = m_recipeConfig.sequentialResults ? m_recipeConfig.Results.Length : m_recipeConfig.rewardsProduced;
                    l_tempResults = m_recipeConfig.Results;
                }
            }
            else if (m_recipeConfig is CardTaskRecipeConfig cardTaskRecipeConfig)
            {
                cardTaskRecipeConfig.GetReward(p_headOfStack.GetSolbevioCount(), out l_cardsProduced, out l_tempResults);
            }
            else
            {
                l_cardsProduced = m_recipeConfig.sequentialResults ? m_recipeConfig.Results.Length : m_recipeConfig.rewardsProduced;
                l_tempResults = m_recipeConfig.Results;
            }

            // Runs for every branch, so day, night and card-task results are all filtered by their
            // conditions.
            l_tempResults = RemoveResultsThatDidntPassCondition(l_tempResults);

            // For school study recipes, known results are removed. If at most one result is left,
            // the first stack card whose config appears in the recipe becomes the finished school
            // result card. With none left, the method returns before any reward, money,
            // consumption or card return happens.
            if (m_recipeConfig.taskActionType.Equals(TaskActionType.Study) && GameDataManager.Instance.IsAnySchool(m_recipeConfig))
            {
                l_tempResults = RemoveKnownSchoolResults(l_tempResults);
                l_stackables = p_headOfStack.GetAllInStack();

                if (l_tempResults.Length <= 1)
                {
                    for (int i = 0; i < l_stackables.Count; i++)
                    {
                        bool found = false;
                        for (int j = 0; j < m_recipeConfig.recipe.Length; j++)
                        {
                            if (m_recipeConfig.recipe[j].Equals(l_stackables[i].Card.CardBehavior.Config))
                            {
                                found = true;
                                l_stackables[i].Card.DefineCardData(GameDataManager.Instance.GetFinishedSchoolResult(), true, null, int.MinValue, false, l_stackables[i].Card.CardID);
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }

                    if (l_tempResults.Length == 0)
                    {
                        return;
                    }
                }
            }

            // The loop runs l_cardsProduced times and indexes the filtered list, so it stops early
            // when fewer entries are left after filtering.
            for (int i = 0; i < l_cardsProduced && i < l_tempResults.Length; i++)
            {
                SO.RandomRewardBase results = l_tempResults[i];

                if (results != null)
                {
                    l_pacified = false;
                    l_egg = false;
                    l_setRarity = false;
                    // In sequential mode entry i is produced. Otherwise each iteration picks at
                    // random from the whole filtered list, and the null check above only looks at
                    // entry i.
                    l_rewardConfig = m_recipeConfig.sequentialResults ? results : SO.RandomRewardBase.RandomizeAmong(l_tempResults);
                    l_rewardCardDataConfig = null;
                    // Only RandomReward and RandomCard carry card data. Other reward types leave
                    // it null, so the creation steps below make nothing for them.
                    if (l_rewardConfig is SO.RandomReward foundRandomReward)
                    {
                        l_rewardCardDataConfig = foundRandomReward.rewardData;
                    }
                    if (l_rewardConfig is SO.RandomCard foundRandomCard)
                    {
                        l_rewardCardDataConfig = foundRandomCard.m_cardDataConfig;
                    }
                    l_pacified = l_rewardConfig.pacified;
                    l_corrupted = l_rewardConfig.soot;
                    l_levelRange = (l_rewardConfig as SO.RandomCard)?.levelRange ?? new Solbevio.Utilities.Range();
                    // The exact type is compared, so subclasses of LeveledRecipeConfig skip this
                    // block. Pacified and egg flags come from the recipe itself.
                    if (m_recipeConfig.GetType() == typeof(SO.LeveledRecipeConfig))
                    {
                        l_setRarity = false;
                        l_pacified = ((SO.LeveledRecipeConfig)m_recipeConfig).pacified;
                        l_egg = ((SO.LeveledRecipeConfig)m_recipeConfig).eggRecipe;

                        l_stack = p_headOfStack.GetAllInStack();

                        if (!l_egg)
                        {

                            // For non-egg recipes, rarity and corruption come from the tall grass
                            // card nearest the end of the stack. Rarity is kept only when it is
                            // SHINY; otherwise it is rolled again below, but the copied corruption
                            // stays.
                            for (int j = l_stack.Count - 1; j >= 0; j--)
                            {
                                if (l_stack[j].Card.CardBehavior.Config.IsTallGrass)
                                {
                                    l_rarity = l_stack[j].Card.Rarity;
                                    l_corrupted = l_stack[j].Card.Corrupted;

                                    if (l_rarity != CardRarity.SHINY)
                                    {
                                        break;
                                    }

                                    l_setRarity = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Egg recipes take rarity and corruption from the first card tagged
                            // EggRecipeIngredient, keeping a SHINY rarity in the same way.
                            for (int j = 0; j < l_stack.Count; j++)
                            {
                                if (l_stack[j].Card.CardBehavior.Config.Tag.HasFlag(CardTag.EggRecipeIngredient))
                                {
                                    l_rarity = l_stack[j].Card.Rarity;
                                    l_corrupted = l_stack[j].Card.Corrupted;

                                    if (l_rarity != CardRarity.SHINY)
                                    {
                                        break;
                                    }

                                    l_setRarity = true;
                                    break;
                                }
                            }
                        }
                    }

                    // A reward that is school related is registered as known, so
                    // RemoveKnownSchoolResults excludes it next time.
                    if (m_recipeConfig.taskActionType.Equals(TaskActionType.Study) && GameDataManager.Instance.IsAnySchool(m_recipeConfig)
                        && GameDataManager.Instance.IsSchoolRelatedResult(m_recipeConfig, l_rewardCardDataConfig as CardDataConfig))
                    {
                        GameDataManager.Instance.RegisterKnownSchoolResult(m_recipeConfig, l_rewardCardDataConfig as CardDataConfig);
                    }

                    // For an exact MissionRecipeConfig whose reward is the mission card, a random
                    // mission is requested instead of a card. The iteration still counts toward
                    // l_cardsProduced.
                    if (m_recipeConfig.GetType() == typeof(SO.MissionRecipeConfig) && l_rewardCardDataConfig == m_missionCardDataConfig)
                    {
                        l_missionDataConfig = SO.RandomMission.RandomizeAmong(((SO.MissionRecipeConfig)m_recipeConfig).missions);
                        CardCreator.Instance.RequestMissionCreation(l_missionDataConfig, transform.position);
                        continue;
                    }

                    // Rarity is rolled with the shiny bonus unless a shiny was inherited above.
                    // Any result other than NORMAL is then forced on the created card.
                    if (!l_setRarity)
                    {
                        l_rarity = SO.RandomRewardBase.GetRarity(l_rewardConfig, m_shinyChanceBonus);
                        if (l_rarity != CardRarity.NORMAL)
                        {
                            l_setRarity = true;
                        }
                    }

                    // The level comes from the RandomCard's levelRange, or from a default Range
                    // for other reward types.
                    if (l_rewardCardDataConfig is CardDataConfig cardDataConfig)
                    {
                        CardCreator.Instance.CreateInNextFrame(cardDataConfig, l_pacified, transform.position,
                            m_minRadiusToSpawnCard, m_maxRadiusToSpawnCard, l_setRarity, l_rarity, l_corrupted, default, m_housedSolbeviosInTask,
                            l_levelRange.RandomizeInt(), l_rewardConfig != null ? l_rewardConfig.equipmentLevel : int.MinValue);
                    }

                    if (l_rewardCardDataConfig is PackDataConfig packDataConfig)
                    {
                        CardCreator.Instance.CreatePack(packDataConfig, transform.position);
                    }
                }
            }

            // Money is created only for a positive change value.
            if (m_recipeConfig.change > 0)
            {
                CardCreator.Instance.CreateMoney(m_recipeConfig.change, transform.position);
            }

            // Consume uses up one use per card, DestroyAll and DestroyConfigOnly destroy cards outright,
            // Deplete destroys only cards with limited uses, and the ConfigOnly modes first narrow
            // the consume list to the configured card. With an empty consume list the whole stack
            // is affected.
            switch (m_recipeConfig.consumeComponents)
            {
                case CardConsumption.Consume:
                    if (m_cardsToConsume.Count == 0)
                    {
                        // Every stack card goes through ConsumeCard, which skips cards whose tag
                        // is listed in dontConsumeCardsWithTag.
                        m_stackable.ExecuteToStack((Stackable s) =>
                        {
                            ConsumeCard(s.Card, m_recipeConfig.playItemsConsumedAudio, m_recipeConfig.dontConsumeCardsWithTag);
                        });
                    }
                    else
                    {
                        m_stackable.ExecuteToTipOfStackForCardData((Stackable s) =>
                        {
                            ConsumeCard(s.Card, m_recipeConfig.playItemsConsumedAudio, m_recipeConfig.dontConsumeCardsWithTag);
                        }, m_cardsToConsume);
                    }

                    // If the head is the mission card after consumption, it is made
                    // non-displaceable and RemoveFromStack(true) runs through ExecuteToTipOfStack
                    // with a count one less than the stack size.
                    if (m_stackable.GetHeadOfStack().Card.CardBehavior.Config == m_missionCardDataConfig)
                    {
                        m_stackable.GetHeadOfStack().Card.PhysicalCollision.SetDisplaceable(false);
                        m_stackable.ExecuteToTipOfStack((Stackable s) =>
                        {
                            s.RemoveFromStack(true);
                        }, m_stackable.StackCount() - 1);
                    }
                    break;

                case CardConsumption.Deplete:
                    // Depletion is skipped when the head is a soot rift, unless
                    // IsExploring.SOOT_RIFT_DEFAULT is set.
                    if (!p_headOfStack.Card.CardBehavior.Config.Tag.HasFlag(CardTag.SootRift) || IsExploring.SOOT_RIFT_DEFAULT)
                    {
                        if (m_cardsToConsume.Count == 0)
                        {
                            m_stackable.ExecuteToStack((Stackable s) =>
                            {
                                DepleteCard(s.Card);
                            });
                        }
                        else
                        {
                            m_stackable.ExecuteToTipOfStackForCardData((Stackable s) =>
                            {
                                DepleteCard(s.Card);
                            }, m_cardsToConsume);
                        }
                    }
                    break;

                case CardConsumption.DestroyAll:
                    if (m_cardsToConsume.Count == 0)
                    {
                        m_stackable.ExecuteToStack((Stackable s) =>
                        {
                            DestroyCard(s.Card);
                        });
                    }
                    else
                    {
                        m_stackable.ExecuteToTipOfStackForCardData((Stackable s) =>
                        {
                            DestroyCard(s.Card);
                        }, m_cardsToConsume);
                    }
                    break;

                case CardConsumption.ConsumeConfigOnly:
                    // Walks backwards so RemoveAt does not skip entries. If nothing matches
                    // cardConfigToConsume, the list ends up empty and the whole stack is consumed
                    // with no tag exclusions.
                    for (int i = m_cardsToConsume.Count - 1; i >= 0; i--)
                    {
                        if (m_cardsToConsume[i] != m_recipeConfig.cardConfigToConsume)
                        {
                            m_cardsToConsume.RemoveAt(i);
                        }
                    }

                    if (m_cardsToConsume.Count == 0)
                    {
                        m_stackable.ExecuteToStack((Stackable s) =>
                        {
                            ConsumeCard(s.Card, m_recipeConfig.playItemsConsumedAudio, null);
                        });
                    }
                    else
                    {
                        m_stackable.ExecuteToTipOfStackForCardData((Stackable s) =>
                        {
                            ConsumeCard(s.Card, m_recipeConfig.playItemsConsumedAudio, null);
                        }, m_cardsToConsume);
                    }
                    break;

                case CardConsumption.DestroyConfigOnly:
                    for (int i = m_cardsToConsume.Count - 1; i >= 0; i--)
                    {
                        if (m_cardsToConsume[i] != m_recipeConfig.cardConfigToConsume)
                        {
                            m_cardsToConsume.RemoveAt(i);
                        }
                    }

                    if (m_cardsToConsume.Count == 0)
                    {
                        m_stackable.ExecuteToStack((Stackable s) =>
                        {
                            DestroyCard(s.Card);
                        });
                    }
                    else
                    {
                        m_stackable.ExecuteToTipOfStackForCardData((Stackable s) =>
                        {
                            DestroyCard(s.Card);
                        }, m_cardsToConsume);
                    }
                    break;
                case CardConsumption.Keep:
                    break;
            }

            // StartCoroutine cannot run on an inactive object, so card return is only scheduled
            // while this task is active.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CardTaskRecipeReturnCards());
            }
        }

        /// <summary>
        /// One frame after processing, card task recipes make the stack stackable again, then
        /// detach, reactivate and re-enable dragging on the cards CardTaskManager kept for this
        /// task, and drop its entry.
        /// </summary>
        private IEnumerator CardTaskRecipeReturnCards()
        {
            yield return null;

            if (m_recipeConfig is CardTaskRecipeConfig)
            {
                m_stackable.ExecuteToStack((Stackable s) =>
                {
                    s.SetCanStack(true);
                });

                CardTaskManager.Instance.CardsInTasks.TryGetValue(this, out var cardsFromTask);
                if (cardsFromTask != null)
                {
                    for (int i = 0; i < cardsFromTask.Count; i++)
                    {
                        cardsFromTask[i].Stackable.RemoveFromStack();
                        cardsFromTask[i].gameObject.SetActive(true);
                        cardsFromTask[i].Draggable.SetEnabled(true);
                    }

                    CardTaskManager.Instance.CardsInTasks.Remove(this);
                }
            }
        }

        /// <summary>
        /// Requests one random mission from the recipe's list when it is not empty, and separately
        /// asks the static hook for a random mission if the recipe says so.
        /// </summary>
        private void ProcessMissions()
        {
            SO.RandomMission[] missions = m_recipeConfig.RandomMissions;
            if (missions != null && missions.Length > 0)
            {
                CardCreator.Instance.RequestMissionCreation(SO.RandomMission.RandomizeAmong(m_recipeConfig.RandomMissions), transform.position);
            }

            if (m_recipeConfig.RandomMissionFromManager)
            {
                createRandomMission?.Invoke(transform.position);
            }
        }

        /// <summary>
        /// A RemainingUses of -1 means unlimited uses, so such cards are never decremented. A card
        /// with 2 uses drops to 1 and stays. A card with 1 drops to 0, spawns its follow-up cards,
        /// fires OnConsumeCard and is destroyed.
        /// </summary>
        public void ConsumeCard(Card p_card, bool p_playUseSound, CardTag[] p_dontConsume)
        {
            // Contains compares whole tag values, so a card is spared only when its tag exactly
            // equals one of the listed tags.
            if (p_dontConsume != null && p_dontConsume.Contains(p_card.CardBehavior.Config.Tag))
            {
                return;
            }

            if (p_card.RemainingUses != -1)
            {
                p_card.RemainingUses--;

                if (p_playUseSound)
                {
                    AudioManager.Instance.Play(p_card.CardBehavior.Config.UseSound, p_card.transform.position);
                }

                if (p_card.RemainingUses == 0)
                {
                    if (p_card.CardBehavior.Config.ShouldSpawnAnotherCardAfterDespawn)
                    {
                        for (int i = 0; i < p_card.CardBehavior.Config.CardsToSpawnAfterDespawn.Count; i++)
                        {
                            CardCreator.Instance.Create(p_card.CardBehavior.Config.CardsToSpawnAfterDespawn[i], transform.position, 0, 2f);
                        }
                    }

                    if (p_card.CardBehavior.Config.ShouldPlayNotifyTaskSound)
                    {
                        AudioManager.Instance?.Play(SFX.TaskFinishedNotif);
                    }

                    OnConsumeCard?.Invoke(p_card);
                    DestroyCard(p_card);
                }
            }

            if (p_card.RemainingUses <= 0 && p_card.CardBehavior.Config.ShouldPlayNotifyTaskSound)
            {
                AudioManager.Instance?.Play(SFX.TaskFinishedNotif);
            }
        }

        /// <summary>
        /// Destroys any card with limited uses, whatever its count; cards with -1 uses stay.
        /// </summary>
        private void DepleteCard(Card p_card)
        {
            if (p_card.RemainingUses != -1)
            {
                DestroyCard(p_card);
            }
        }

        /// <summary>
        /// Removes a card from the task's tracked cards and splices it out of the linked stack. For
        /// A-B-C, removing B links A to C, C follows A, and A becomes newChild. Removing head A
        /// from A-B leaves B with no parent, and B becomes newChild. The card is then deactivated,
        /// made non-collidable, and its despawn is deferred to this task.
        /// </summary>
        private void DestroyCard(Card p_card)
        {
            if (CardTaskManager.Instance.CardsInTasks.ContainsKey(this) && CardTaskManager.Instance.CardsInTasks[this].Contains(p_card))
            {
                CardTaskManager.Instance.CardsInTasks[this].Remove(p_card);
            }

            Stackable removedStackable = p_card.Stackable;
            Stackable removedStackableParent = removedStackable.Parent;
            Stackable removedStackableChild = removedStackable.Child;
            Stackable newChild = null;

            if (removedStackableParent != null)
            {
                removedStackableParent.Child = removedStackableChild;
                newChild = removedStackableParent;
            }

            if (removedStackableChild != null)
            {
                removedStackableChild.Parent = removedStackableParent;
                removedStackableChild.m_followParent = true;

                if (removedStackableParent == null)
                {
                    newChild = removedStackableChild;
                }
            }

            // Keeps StackHandle on a card still in the stack, so Complete can look up the new head
            // for a follow-up task.
            if (m_stackHandle == removedStackable)
            {
                m_stackHandle = newChild;
            }

            removedStackable.Parent = null;
            removedStackable.Child = null;

            // The neighbour that remains recombines stack collisions and refreshes its lock on the
            // next frame.
            if (newChild != null)
            {
                newChild.Card.CombineStackCollisions();
                newChild.UpdateCardLockNextFrame();
            }

            removedStackable.Deactivate();
            p_card.PhysicalCollision.SetDisplaceable(false);
            p_card.PhysicalCollision.Collider.enabled = false;
            p_card.DespawnTaskWhenItsReady(this);
        }

        /// <summary>
        /// Copies the entries, so later changes to the caller's list do not reach this task, and
        /// the ConfigOnly trimming does not reach the caller's list.
        /// </summary>
        public void DefineCardsToConsume(List<CardDataConfig> p_cardsToConsume)
        {
            m_cardsToConsume.Clear();
            for (int i = 0; i < p_cardsToConsume.Count; i++)
            {
                m_cardsToConsume.Add(p_cardsToConsume[i]);
            }
        }

        /// <summary>
        /// Binds the recipe and stack, resets progress and bar width, plays ENTRY if the task is
        /// hidden, sets the icon, marks purification for soot rift heads, sets up affinity visuals
        /// and starts progress. Here the affinity fighter is found with GetFighterInStack, not by
        /// the element match used in UpdateCurrentTaskSpeed.
        /// </summary>
        public void StartTask(SO.RecipeConfig p_recipeConfig, Stackable p_stackable, float p_taskSpeedValue, bool p_withAffinity)
        {
            l_tempFighter = null;
            m_recipeConfig = p_recipeConfig;
            m_stackable = p_stackable;
            p_stackable.SetTask(this);

            // Speed 25 with a 30-second duration gives 30 / 1.5 = 20 seconds, which affinity below
            // cuts to 8.
            m_totalTime = p_recipeConfig.taskDuration / TaskSpeedMultiplier(p_taskSpeedValue);
            m_progress.value = 0f;
            m_progressBarFillRT.sizeDelta = new Vector2(0f, m_progressBarFillRT.sizeDelta.y);

            if (m_taskAnimations.m_currentState.Equals(UIAnimationType.LEAVE))
            {
                m_taskAnimations.PlayAnimations(UIAnimationType.ENTRY, null);
            }
            SetupIconBasedOnTaskType(p_recipeConfig.taskActionType);

            if (p_stackable.Card.CardBehavior.Config.Tag.HasFlag(CardTag.SootRift))
            {
                IsExploring.PURIFICATION_STARTED = true;
            }

            // The affinity sound is turned on again below only when a fighter with an element is
            // found.
            m_withAffinity = p_withAffinity;m_withAffinitySound = false;
            if (p_withAffinity)
            {
                l_affinityParticleMain = AffinityParticleMain;
                ProgressBarInstancedMaterial.SetFloat("_Strength", 1f);
                m_affinityParticle.gameObject.SetActive(true);
                m_totalTime /= m_elementSpeedMultiplier;

                l_tempFighter = p_stackable.GetFighterInStack();

                if (l_tempFighter != null && l_tempFighter.Element != Element.None)
                {
                    l_tempFighter.CombatGraphics.PlayElementHighlightAnim();
                    ProgressBarInstancedMaterial.SetColor("_LinesColor", m_iconMatcherConfig.GetColor(l_tempFighter.Element));
                    l_affinityParticleMain.startColor = m_iconMatcherConfig.GetColor(l_tempFighter.Element);
                    m_elementIconParent.SetActive(true);
                    m_elementIconImage.sprite = m_iconMatcherConfig.GetIcon(l_tempFighter.Element);

                    m_affinitySound = l_tempFighter.GetCombatAudio(AttackStrength.STRONG);
                    m_withAffinitySound = true;
                }
                else
                {
                    ProgressBarInstancedMaterial.SetColor("_LinesColor", m_defaultColor);
                    l_affinityParticleMain.startColor = m_defaultColor;
                }
                m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
            }
            else
            {
                m_affinityParticle.gameObject.SetActive(false);
                m_elementIconParent.SetActive(false);
                ProgressBarInstancedMaterial.SetFloat("_Strength", 0f);
                m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
            }

            p_stackable.Card.RefreshTaskHint();

            Resume();
        }

        /// <summary>
        /// Converts summed worker speed to a time divisor: 0 gives 1, and 50 gives 2, which halves
        /// the duration.
        /// </summary>
        private float TaskSpeedMultiplier(float p_taskSpeedValue)
        {
            return 1f + p_taskSpeedValue / m_taskSpeedDivisor;
        }

        /// <summary>
        /// Recomputes total time from the duration and a new speed only; no affinity division is
        /// applied here.
        /// </summary>
        public void UpdateTaskTime(float p_taskSpeedValue)
        {
            if (m_recipeConfig == null)
            {
                return;
            }

            m_totalTime = m_recipeConfig.taskDuration / TaskSpeedMultiplier(p_taskSpeedValue);
        }

        /// <summary>
        /// Stops advancing but keeps m_progress, so a later Resume continues from the same value.
        /// </summary>
        public void Pause()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            m_progressBarPauseOverlay.enabled = true;
        }

        /// <summary>
        /// Does nothing while inactive, and does not start a second coroutine if one is already
        /// running.
        /// </summary>
        public void Resume()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            if (m_updateProgressCoroutine == null)
            {
                m_updateProgressCoroutine = StartCoroutine(UpdateProgress());
            }

            m_progressBarPauseOverlay.enabled = false;
        }

        /// <summary>
        /// Restarts the coroutine even if one is running. The new one waits again for the loaded
        /// flag and one frame, while progress is kept.
        /// </summary>
        public void ForceResume()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            m_updateProgressCoroutine = StartCoroutine(UpdateProgress());
        }

        /// <summary>
        /// Card task recipes and tasks that are completing ignore any stop that is not a
        /// completion. A completed task that is still shown blinks, leaves and is then destroyed. A
        /// cancelled one leaves or is destroyed at once, then raises OnCancelTask.
        /// </summary>
        public void Stop(bool p_completedTask = false, bool p_unlinkTask = true, bool p_instant = false)
        {
            if (m_recipeConfig is CardTaskRecipeConfig && !p_completedTask)
            {
                return;
            }

            if (m_isCompleting && !p_completedTask)
            {
                return;
            }

            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            if (p_unlinkTask && m_stackable != null)
            {
                m_stackable.SetTask(null);
            }

            if (p_completedTask)
            {
                if (!p_instant && m_taskAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && gameObject.activeInHierarchy)
                {
                    ProgressBarInstancedMaterial.SetFloat("_Strength", 0f);
                    m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
                    m_blinkProgressBarAnimation.PlayAnimations(UIAnimationType.ENTRY, () => m_taskAnimations.PlayAnimations(UIAnimationType.LEAVE, () => DestroyTask()));
                    return;
                }

                DestroyTask();
                return;
            }

            if (!p_instant && m_taskAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && gameObject.activeInHierarchy)
            {
                m_taskAnimations.PlayAnimations(UIAnimationType.LEAVE, () => DestroyTask());
            }
            else
            {
                DestroyTask();
            }

            OnCancelTask?.Invoke();
        }

        /// <summary>
        /// Skips the guards, animations and OnCancelTask of Stop, and always unlinks the stack.
        /// </summary>
        public void ForceStop()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            if (m_stackable != null)
            {
                m_stackable.SetTask(null);
            }

            DestroyTask();
        }

        /// <summary>
        /// Clears the affinity visuals and notifies listeners before handing off. The this != null
        /// check uses Unity's null for destroyed objects.
        /// </summary>
        private void DestroyTask()
        {
            ProgressBarInstancedMaterial.SetFloat("_Strength", 0f);
            m_progressBarFillIMG.material = ProgressBarInstancedMaterial;
            m_elementIconParent.SetActive(false);
            OnReadyToDespawn?.Invoke(this);
            if (this != null && gameObject != null)
            {
                InstantiatorManager.Instance.Destroy(this, gameObject);
            }
        }

        public void SetShinyChanceBonus(float p_value)
        {
            m_shinyChanceBonus = p_value;
        }

        /// <summary>
        /// TryAdd keeps the first value for a key, so adding an existing key leaves its value
        /// unchanged. Keys with 2 and 0.5 give a multiplier of 1.
        /// </summary>
        public void AddSpeedMultiplier(string p_key, float p_value)
        {
            m_speedMultipliers.TryAdd(p_key, p_value);
            CalculateSpeedMultiplier();
        }

        public void RemoveSpeedMultiplier(string p_key)
        {
            m_speedMultipliers.Remove(p_key);
            CalculateSpeedMultiplier();
        }

        /// <summary>
        /// The product of all values; with none registered it is 1.
        /// </summary>
        private void CalculateSpeedMultiplier()
        {
            m_speedMultiplier.value = 1f;
            foreach (KeyValuePair<string, float> speedMultiplier in m_speedMultipliers)
            {
                m_speedMultiplier.value *= speedMultiplier.Value;
            }
        }

        /// <summary>
        /// Snaps both animations to their final transforms and marks them LEAVE, so the next
        /// StartTask plays ENTRY.
        /// </summary>
        public void ResetTaskVisuals()
        {
            m_taskAnimations.StopAllAnimations();
            m_taskAnimations.SetFinalTransforms();
            m_taskAnimations.m_currentState = Solbevio.UI.UIAnimationType.LEAVE;

            m_blinkProgressBarAnimation.StopAllAnimations();
            m_blinkProgressBarAnimation.SetFinalTransforms();
            m_blinkProgressBarAnimation.m_currentState = Solbevio.UI.UIAnimationType.LEAVE;
        }

        /// <summary>
        /// New FloatReference objects are created rather than zeroing the old ones, so earlier
        /// holders of ProgressReference or SpeedMultiplier keep the old values. onDestroyed fires
        /// before its listeners are removed.
        /// </summary>
        public void ResetInstance()
        {
            ResetTaskVisuals();
            m_isCompleting = false;
            m_updateProgressCoroutine = null;
            m_recipeConfig = null;
            m_progress = new FloatReference() { value = 0f };
            m_speedMultiplier = new FloatReference() { value = 1f };
            m_totalTime = 0f;
            m_shinyChanceBonus = 0f;
            routeToUnlock = null;

            m_speedMultipliers.Clear();
            onComplete?.RemoveAllListeners();
            onBeforeProcessRecipe?.RemoveAllListeners();
            onDestroyed?.Invoke(this);
            onDestroyed?.RemoveAllListeners();
            IsReceivingXpOrEvolving.RemoveTask(this.gameObject);
        }

        public GameObject GetPrefab()
        {
            return gameObject;
        }

        /// <summary>
        /// Only progress is stored, under p_index plus "_TASK_PROGRESS". StartTask sets progress to
        /// zero, so Load has to run after StartTask for the restored value to last.
        /// </summary>
        public void Save(string p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Save(p_index + "_TASK_PROGRESS", m_progress.value);
        }

        public void Load(string p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Load(p_index + "_TASK_PROGRESS", ref m_progress.value);
        }

        /// <summary>
        /// Sets the task icon from the action type, falling back to the placeholder sprite for any
        /// type without its own case.
        /// </summary>
        private void SetupIconBasedOnTaskType(TaskActionType p_taskActionType)
        {
            switch (p_taskActionType)
            {
                case TaskActionType.Study:
                    m_iconImage.sprite = m_studyTaskIcon;
                    break;
                case TaskActionType.Npc:
                    m_iconImage.sprite = m_npcTaskIcon;
                    break;
                case TaskActionType.OpenTreasure:
                    m_iconImage.sprite = m_openTreasureTaskIcon;
                    break;
                case TaskActionType.CompleteMission:
                    m_iconImage.sprite = m_completeMissionTaskIcon;
                    break;
                case TaskActionType.Heal:
                    m_iconImage.sprite = m_healTaskIcon;
                    break;
                case TaskActionType.LinkSolbevioToHouse:
                    m_iconImage.sprite = m_linkSolbevioToHouseTaskIcon;
                    break;
                case TaskActionType.CreateSolbevio:
                    m_iconImage.sprite = m_createSolbevioTaskIcon;
                    break;
                case TaskActionType.PurefySoot:
                    m_iconImage.sprite = m_purefySootTaskIcon;
                    break;
                case TaskActionType.Explore:
                    m_iconImage.sprite = m_exploreTaskIcon;
                    break;
                case TaskActionType.Eat:
                    m_iconImage.sprite = m_eatTaskIcon;
                    break;
                case TaskActionType.CaptureSolbevio:
                    m_iconImage.sprite = m_captureSolbevioTaskIcon;
                    break;
                case TaskActionType.WildSolbevio:
                    m_iconImage.sprite = m_wildSolbevioSolbevioTaskIcon;
                    break;
                default:
                    m_iconImage.sprite = m_placeholderTaskIcon;
                    break;
            }
        }
    }
}
