/*
 * Matches the cards in a stack against a list of recipes and, on a match, attaches a running
 * CardTask to the stack. TryStartTask snapshots the stack into a card list and walks the recipes
 * in load order. For each recipe, HasAllCardsForRecipe and HasAllTagsForRecipe pick the cards to
 * use. TryRecipeForStack then checks the recipe's task action priority and preconditions, and
 * CreateTask instantiates the task and wires its completion, cancel and consume events. Actions
 * whose priority differs from the parser's current one are parked and retried afterwards, and
 * mission stacks take a separate path. The many l_ fields are scratch state shared by these
 * methods, so one method's call can overwrite values its caller is still holding.
 */
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Save;
using Solbevio.UI;
using Solbevio.Utilities;
using Solbevio.VFX;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    /// <summary>
    /// Scene-wide singleton that also joins the save system through ISaveAndLoad, with LoadOrder
    /// 10.
    /// </summary>
    public class CardTaskManager : Singleton<CardTaskManager>, ISaveAndLoad
    {
        /// <summary>
        /// Prefab for ordinary tasks; CreateTask instantiates it as a child of the stack's head and
        /// resets its local transform.
        /// </summary>
        [FormerlySerializedAs("_cardTaskPrefab"),Header("References"), SerializeField] private CardTask m_cardTaskPrefab;
        /// <summary>
        /// Prefab for capture tasks; both capture entry points parent it to the captured card's
        /// transform.
        /// </summary>
        [FormerlySerializedAs("_captureTaskPrefab"), SerializeField]  private CaptureTask m_captureTaskPrefab;
        /// <summary>
        /// Read once in OnAwake into m_allRecipes; catalogue and entry order decide which recipe
        /// wins when a stack satisfies several.
        /// </summary>
        [FormerlySerializedAs("m_recipesLibrary"),FormerlySerializedAs("_recipesLibrary"), SerializeField]  private RecipesCatalogueLibraryConfig m_recipesLibraryConfig;
        /// <summary>
        /// TryRecipeForStack takes the first action whose recipe equals the candidate; a recipe
        /// with no action here runs with a null action and skips the priority check.
        /// </summary>
        [FormerlySerializedAs("_taskActionsCatalogue"), SerializeField]  private TaskActionsCatalogueConfig m_taskActionsCatalogue;
        /// <summary>
        /// Maps a route card to its route data when the parser reports a finished route task.
        /// </summary>
        [FormerlySerializedAs("_routesCatalogue"), SerializeField] private RouteCatalogueConfig m_routesCatalogue;

        /// <summary>
        /// Raised with the route card, the route resolved from m_routesCatalogue, and the world
        /// position passed by the parser.
        /// </summary>
        public Action<CardDataConfig, RouteDataConfig, Vector3> onCompleteRouteTask;
        /// <summary>
        /// Raised from every task's onComplete with its recipe and task action; the action is null
        /// for recipes without one.
        /// </summary>
        public Action<RecipeConfig, TaskActionConfig> OnCompleteTask;
        /// <summary>
        /// Forwards each task's OnConsumeCard, for every task created here.
        /// </summary>
        public Action<Card> OnConsumeCardInTask;
        /// <summary>
        /// Holds the current execution priority and the last precondition result; TryStartTask
        /// resets the priority before every scan.
        /// </summary>
        private CardTaskActionParser m_taskActionParser = new CardTaskActionParser();
        /// <summary>
        /// Recipes without duplicates, in the order AddPossibleRecipes first saw them; every scan
        /// walks this order.
        /// </summary>
        private List<RecipeConfig> m_allRecipes = new List<RecipeConfig>();
        /// <summary>
        /// Tasks created by CreateTask, which appends each new task at the end and removes it when
        /// the task is destroyed. Several callers read the last entry as the task just created, so
        /// they compare counts first or run only after a task started.
        /// </summary>
        private List<CardTask> m_activeTasks = new List<CardTask>();
        /// <summary>
        /// Actions parked by priority. TryAdd keeps the first action seen for a priority, so a
        /// later recipe with the same priority is not retried in that scan.
        /// </summary>
        private Dictionary<int, TaskActionConfig> m_secondaryTasks = new Dictionary<int, TaskActionConfig>();
        /// <summary>
        /// For CardTaskRecipeConfig tasks, the cards hidden while the task runs; Save writes these
        /// cards out. Adding the same task twice throws, because Dictionary.Add rejects duplicate
        /// keys.
        /// </summary>
        public Dictionary<CardTask, List<Card>> CardsInTasks = new Dictionary<CardTask, List<Card>>();

        /// <summary>
        /// The l_ fields below are reused scratch values rather than locals. A nested call can
        /// reassign them; for example, HasAllCardsForRecipe replaces l_cardsToBeUsed with a new
        /// list each time it runs.
        /// </summary>
        private Vector3 l_toPos;
        private Card l_animCard;
        private CardJumpAnimation l_jumpAnimation;
        private bool l_startedTask;
        private List<Card> l_cards = new List<Card>();
        private RecipeConfig l_recipeConfig;
        private bool l_hasAllCards;
        private bool l_hasAllTags;
        /// <summary>
        /// Points at the l_result list returned by ListSeparatedFromSubList, and
        /// HasAllTagsForRecipe removes claimed cards from it, so its contents change between calls.
        /// </summary>
        private List<Card> l_remainingCards;
        private List<RecipeConfig> l_limitedRecipes = new List<RecipeConfig>();
        private List<Card> l_cardsToBeUsed = new List<Card>();
        private List<CardDataConfig> l_cardDataToBeUsed = new List<CardDataConfig>();
        private CardDataConfig l_missionRelatedCard;
        private List<CardDataConfig> l_missionCards = new List<CardDataConfig>();
        private int l_matchingCardCount;
        private int l_missionRecipeLenght;
        private List<CardDataConfig> l_cardsToFeed = new List<CardDataConfig>();
        private bool l_completedFeed;
        private int l_previousTasksCount;
        private CardTaskRecipeConfig l_cardTaskRecipeConfig;
        private Card l_cardToPerformTask;
        private List<Card> l_cardToRemoveFromStack = new List<Card>();
        private bool l_hasAllIngredients;
        private bool l_hasElementAffinity;
        private CaptureTask l_capture;
        private TaskActionConfig l_taskAction;
        private bool l_startTask;
        private bool l_canExecuteTask;
        private IEnumerator<KeyValuePair<int, TaskActionConfig>> l_enumerator;
        /// <summary>
        /// Copy of m_secondaryTasks sorted by priority; iterating this copy lets retries call
        /// TryAdd on the dictionary without disturbing the loop.
        /// </summary>
        private List<KeyValuePair<int, TaskActionConfig>> l_orderedPairs = new List<KeyValuePair<int, TaskActionConfig>>();
        private bool l_hasSolbevio;
        private BreedingRecipeConfig l_breedingRecipe;
        private bool l_hasBuilding;
        private List<CardDataConfig> l_cardsMissing = new List<CardDataConfig>();
        private List<CardDataConfig> l_configs = new List<CardDataConfig>();
        /// <summary>
        /// Counts how often each non-evolving battle config appears, so the first config seen a
        /// second time becomes the one to breed.
        /// </summary>
        private Dictionary<CardDataConfig, int> l_solbeviosOfSameTypeCount = new Dictionary<CardDataConfig, int>();
        private CardDataConfig l_cardToBreed;
        private Trader l_trader;
        private CardTag l_cardTags;
        private List<CardTag> l_tagsMissing = new List<CardTag>();
        private CardTag l_missingTags;
        private bool l_notSolbevio;
        private bool l_isSolbevioMatchingState;
        private List<Card> l_result = new List<Card>();
        private CardDataConfig l_routeBlocker;
        private float l_shinyChanceModifier;
        private Equipment l_equipment;
        private TaskSpeedModifier l_modifier;
        private List<Equipment> l_equipments;
        private float l_calcValue;
        private CardTask l_task;
        private Dictionary<CardDataConfig, float> l_recipes = new Dictionary<CardDataConfig, float>();
        private RandomCard l_resultCard;
        private Dictionary<CardDataConfig, int> l_recipesSolbevios = new Dictionary<CardDataConfig, int>();

        /// <summary>
        /// Subscribes to the parser before loading recipes; the library is loaded only here, and
        /// AddPossibleRecipes can extend the list later.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            AddEventListeners();
            AddPossibleRecipes(m_recipesLibraryConfig);
        }

        private void AddEventListeners()
        {
            m_taskActionParser.onCompleteRouteTask += CompleteRouteTaskEventListener;
            m_taskActionParser.onCompleteBackpackTask += CompleteBackpackTaskEventListener;
        }

        /// <summary>
        /// Appends every recipe of every catalogue in the library, skipping any already in
        /// m_allRecipes. For example, if two catalogues both list recipe R, R is kept once at the
        /// position where it was first seen.
        /// </summary>
        public void AddPossibleRecipes(RecipesCatalogueLibraryConfig p_libraryConfig)
        {
            var l_length = p_libraryConfig.recipesCatalogues.Length;
            for (int i = 0; i < l_length; i++)
            {
                var l_recipesLength = p_libraryConfig.recipesCatalogues[i].recipes.Length;

                for (var j = 0; j < l_recipesLength; j++)
                {
                    if (!m_allRecipes.Contains(p_libraryConfig.recipesCatalogues[i].recipes[j]))
                    {
                        m_allRecipes.Add(p_libraryConfig.recipesCatalogues[i].recipes[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the backpack upgrade animation as a coroutine on this component.
        /// </summary>
        private void CompleteBackpackTaskEventListener(CardDataConfig p_upgradeCardDataConfig, Vector3 p_position, Action p_afterAnim)
        {
            StartCoroutine(AnimateBackpackUpgrade(p_upgradeCardDataConfig, p_position, p_afterAnim));
        }

        private IEnumerator AnimateBackpackUpgrade(CardDataConfig p_card, Vector3 p_position, Action p_afterAnim)
        {
            //Wait 1 frame to calculate the jump position when going forward through dialogues
            yield return null;

            // Jump target is the backpack button converted to world space; z is forced to 0 so the
            // card ends its jump on the z = 0 plane.
            l_toPos = UIManager.Instance.GetBackpackButtonWorldPosition();
            l_toPos.z = 0;

            // This card exists only for the animation; the jump's callback despawns it and only
            // then runs p_afterAnim, so the caller's follow-up waits for the jump to finish.
            l_animCard = CardCreator.Instance.Create(p_card, p_position, 0, 0, false, false, false, false, false, false, false);

            l_jumpAnimation = new CardJumpAnimation();

            // The callback uses its own parameter rather than l_animCard, so overlapping
            // animations each despawn the card they animated even after the shared field has moved
            // on.
            l_jumpAnimation.AnimateJumpTween(l_animCard, p_position, l_toPos, (Card p_animCard) =>
            {
                p_animCard.Despawn(null, true);
                p_afterAnim?.Invoke();
            });
        }

        /// <summary>
        /// Reads the known-recipes set that TryRevealRecipe adds to whenever a task completes.
        /// </summary>
        public bool HasCompletedRecipe(RecipeConfig p_recipe)
        {
            return GameDataManager.Instance.KnownRecipes.Contains(p_recipe);
        }

        private void CompleteRouteTaskEventListener(CardDataConfig p_routeCardDataConfig, Vector3 p_position)
        {
            // Looks up the route data for the route card before raising the event.
            onCompleteRouteTask?.Invoke(p_routeCardDataConfig, m_routesCatalogue.GetRouteByCard(p_routeCardDataConfig), p_position);
        }

        /// <summary>
        /// Clears the list and refills it with each stackable's Card in GetAllInStack order; later
        /// loops depend on that order, for example the backward walk in TryStartTaskForRecipe.
        /// </summary>
        private void PopulateListWithCardsOnStack(ref List<Card> p_list, Stackable p_headOfStack)
        {
            p_list.Clear();
            List<Stackable> l_cardsInStack = p_headOfStack.GetAllInStack();

            for (int i = 0; i < l_cardsInStack.Count; i++)
            {
                p_list.Add(l_cardsInStack[i].Card);
            }
        }

        /// <summary>
        /// A head carrying a mission goes to the mission path before the existing-task check, so
        /// mission stacks rely on their own completed and despawning guards. Otherwise recipes are
        /// tried in m_allRecipes order and the first one that starts a task ends the scan. For
        /// example, if recipe A's action has another priority and B matches, A is parked and B
        /// starts. A is tried again only when no recipe starts.
        /// </summary>
        public void TryStartTask(Stackable p_headOfStack, bool p_load = false)
        {
            if (p_headOfStack == null)
            {
                return;
            }
            if (p_headOfStack.Card.Mission != null)
            {
                TryStartMissionTask(p_headOfStack);
                return;
            }
            if (p_headOfStack.CardTask != null)
            {
                return;
            }

            // Both resets must come before the scan so that parked actions and the priority
            // comparison belong to this attempt only.
            m_secondaryTasks.Clear();
            m_taskActionParser.ResetPriority();
            PopulateListWithCardsOnStack(ref l_cards, p_headOfStack);

            for (int i = 0; i < m_allRecipes.Count; i++)
            {
                l_startedTask = TryStartTaskForRecipe(l_cards,m_allRecipes[i], p_headOfStack, p_load);

                if (l_startedTask)
                {
                    break;
                }
            }

            // Parked actions are retried only when no recipe started a task at the current
            // priority.
            if (!l_startedTask)
            {
                TrySecondaryTasks(p_headOfStack);
            }
        }

        /// <summary>
        /// Returns the first recipe, among those listing at least p_minimumOfCards explicit cards,
        /// whose card and tag checks pass; no task is started and no priority or precondition is
        /// checked. For example, p_minimumOfCards 2 skips every single-card recipe. The subtype
        /// checks inside HasAllCardsForRecipe still run and can change the shared scratch lists.
        /// </summary>
        public RecipeConfig FindMatchingRecipe(Stackable p_headOfStack, int p_minimumOfCards)
        {
            l_limitedRecipes.Clear();

            for (int i = 0; i < m_allRecipes.Count; i++)
            {
                if (m_allRecipes[i]?.recipe != null && m_allRecipes[i].recipe.Length >= p_minimumOfCards)
                {
                    l_limitedRecipes.Add(m_allRecipes[i]);
                }
            }

            PopulateListWithCardsOnStack(ref l_cards,p_headOfStack);

            for (int i = 0; i < l_limitedRecipes.Count; i++)
            {
                l_recipeConfig = l_limitedRecipes[i];

                l_hasAllCards = HasAllCardsForRecipe(l_cards, l_recipeConfig, out l_cardsToBeUsed);

                if (l_hasAllCards)
                {
                    l_remainingCards = ListSeparatedFromSubList(l_cards, l_cardsToBeUsed);

                    l_hasAllTags = HasAllTagsForRecipe(l_remainingCards, l_recipeConfig, l_cardsToBeUsed);

                    if(l_hasAllTags)
                    {
                        return l_recipeConfig;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scans recipes in m_allRecipes order and returns the first whose explicit card list
        /// contains the config, or null when none does.
        /// </summary>
        public RecipeConfig FindFirstRecipeWithCard(CardDataConfig p_cardDataConfig)
        {
            l_limitedRecipes.Clear();

            for (int i = 0; i < m_allRecipes.Count; i++)
            {
                if (m_allRecipes[i]?.recipe != null)
                { 
                    for(int j = 0 ; j < m_allRecipes[i].recipe.Length; j++)
                    {
                        if(m_allRecipes[i].recipe[j] == p_cardDataConfig)
                        {
                            return m_allRecipes[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Missions carry their own recipe, so no recipe scan happens here. The mission is ignored
        /// when it has no recipe, is completed or is despawning, and only the Stack and
        /// FeedSolbevio types start anything.
        /// </summary>
        private void TryStartMissionTask(Stackable p_headOfStack)
        {
            // Stored in the shared field because both mission helpers read l_recipeConfig rather
            // than taking it as a parameter.
            l_recipeConfig = p_headOfStack.Card.Mission.RecipeConfig;
            if (l_recipeConfig == null)
            {
                return;
            }
            if (p_headOfStack.Card.Mission.IsCompleted)
            {
                return;
            }
            if (p_headOfStack.Card.Mission.Despawning)
            {
                return;
            }

            if (p_headOfStack.Card.Mission.MissionDataConfig.missionType == MissionType.Stack)
            {
                TryStackMissionTask(p_headOfStack);
            }

            if (p_headOfStack.Card.Mission.MissionDataConfig.missionType == MissionType.FeedSolbevio)
            {
                TryFeedSolbevioMissionTask(p_headOfStack);
            }
        }

        /// <summary>
        /// Counts the cards that qualify for the mission and starts the mission's recipe once
        /// enough are present. With a related card, only exact config matches count, and the count
        /// must reach recipe.Length. Otherwise a card counts when its tag has every flag of the
        /// mission's relatedTag, and the count must reach cardsWithTag.Length. For example, with a
        /// related card and a recipe of length 3, four matching cards give 4 ≥ 3 and the task is
        /// tried.
        /// </summary>
        private void TryStackMissionTask(Stackable p_headOfStack)
        {
            PopulateListWithCardsOnStack(ref l_cards, p_headOfStack);

            l_missionRelatedCard = p_headOfStack.Card.Mission.MissionDataConfig.relatedCard;
            l_missionCards.Clear();
            l_matchingCardCount = 0;

            if (l_missionRelatedCard != null)
            {
                l_missionRecipeLenght = l_recipeConfig.recipe.Length;
                for (int i = 0; i < l_cards.Count; i++)
                {
                    if (l_cards[i].CardBehavior.Config == l_missionRelatedCard)
                    {
                        l_matchingCardCount++;
                    }
                }
            }
            else
            {
                l_missionRecipeLenght = l_recipeConfig.cardsWithTag.Length;
                for (int i = 0; i < l_cards.Count; i++)
                {
                    // Enum.HasFlag with a zero relatedTag is true for every card, so an empty tag
                    // would count the whole stack.
                    if (l_cards[i].CardBehavior.Config.Tag.HasFlag(p_headOfStack.Card.Mission.MissionDataConfig.relatedTag))
                    {
                        l_missionCards.Add(l_cards[i].CardBehavior.Config);
                        l_matchingCardCount++;
                    }
                }
            }

            if (l_matchingCardCount >= l_missionRecipeLenght)
            {
                // Goes straight to TryRecipeForStack, bypassing the ingredient checks of
                // HasAllCardsForRecipe, so the counts above are the only stack checks for stack
                // missions.
                bool l_missionTaskStarted = TryRecipeForStack(l_recipeConfig, p_headOfStack, false); 

                l_cardDataToBeUsed.Clear();

                // In related-card mode, the consume list is recipe.Length copies of the related
                // config. For example, a recipe of 3 yields three entries of that config.
                if (l_missionRelatedCard != null)
                {
                    for (int i = 0; i < l_recipeConfig.recipe.Length; i++)
                    {
                        l_cardDataToBeUsed.Add(l_missionRelatedCard);
                    }
                }
                else
                {
                    // In tag mode, only the first cardsWithTag.Length matches in stack order are
                    // kept. For example, a limit of 2 with matches [A, B, C] leaves [A, B].
                    while (l_missionCards.Count > l_recipeConfig.cardsWithTag.Length)
                    {
                        l_missionCards.RemoveAt(l_missionCards.Count - 1);
                    }

                    for (int i = 0; i < l_missionCards.Count; i++)
                    {
                        l_cardDataToBeUsed.Add(l_missionCards[i]);
                    }
                }

                // This assumes the newest active task is the one TryRecipeForStack just made, so
                // it runs only when a task started.
                if (l_missionTaskStarted && m_activeTasks.Count > 0)
                {
                    m_activeTasks[m_activeTasks.Count - 1].DefineCardsToConsume(l_cardDataToBeUsed);
                }
            }
        }

        /// <summary>
        /// Only exact matches of the mission's related card are collected, and a task is tried when
        /// at least one is present. CreateTask does not hook mission completion for FeedSolbevio
        /// missions, so here progress is added directly, once per matching card and before any card
        /// is consumed.
        /// </summary>
        private void TryFeedSolbevioMissionTask(Stackable p_headOfStack)
        {
            l_cardsToFeed.Clear();
            l_completedFeed = false;

            PopulateListWithCardsOnStack(ref l_cards, p_headOfStack);

            l_missionRelatedCard = p_headOfStack.Card.Mission.MissionDataConfig.relatedCard;
            // Once a task has started, each matching card adds 1 to mission progress, and the
            // loop stops once progress reports the mission done. Cards after that point are
            // neither counted nor fed.
            for (int i = 0; i < l_cards.Count; i++)
            {
                if (l_cards[i].CardBehavior.Config == l_missionRelatedCard)
                {
                    l_cardsToFeed.Add(l_missionRelatedCard);
                }
            }

            if (l_cardsToFeed.Count > 0)
            {
                bool l_feedTaskStarted = TryRecipeForStack(l_recipeConfig, p_headOfStack, false);

                if (l_feedTaskStarted && m_activeTasks.Count > 0)
                {
                    for (int i = 0; i < l_cardsToFeed.Count; i++)
                    {
                        if (l_completedFeed)
                        {
                            // With three matches, where progress reports done after the second,
                            // the third pass sees completion and trims index 2 onward. Two entries
                            // are left to consume.
                            l_cardsToFeed.RemoveRange(i, l_cardsToFeed.Count - i);
                            break;
                        }
                        l_completedFeed = p_headOfStack.Card.Mission.AddToMissionProgress(1);
                    }
                    m_activeTasks[m_activeTasks.Count - 1].DefineCardsToConsume(l_cardsToFeed);
                }
            }
        }
        
        /// <summary>
        /// First rejects a stack holding fewer cards than the recipe's explicit plus tagged
        /// requirements. It records the task count so later steps can tell whether a task was
        /// created. For a CardTaskRecipeConfig, the first stack card whose config equals
        /// m_cardToPerformTask becomes the task anchor in place of the head, and the recipe fails
        /// if that card's stackable already has a task.
        /// </summary>
        private bool TryStartTaskForRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, Stackable p_headOfStack, bool p_load)
        {
            if (p_recipeConfig?.recipe == null)
            {
                return false;
            }

            if (p_cards.Count < p_recipeConfig.recipe.Length + p_recipeConfig.cardsWithTag.Length)
            {
                return false;
            }

            l_previousTasksCount = m_activeTasks.Count;
            l_cardToPerformTask = null;

            // A null result means an ordinary recipe, which takes the consume-by-config branch
            // further down.
            l_cardTaskRecipeConfig = p_recipeConfig as CardTaskRecipeConfig;
            if (l_cardTaskRecipeConfig != null)
            {
                for (int i = 0; i < p_cards.Count; i++)
                {
                    if (l_cardTaskRecipeConfig.m_cardToPerformTask == p_cards[i].CardBehavior.Config)
                    {
                        l_cardToPerformTask = p_cards[i];
                        p_headOfStack = p_cards[i].Stackable;
                        if (p_headOfStack.CardTask != null)
                        {
                            return false;
                        }
                        break;
                    }
                }
            }

            List<Card> l_taskCards = new List<Card>();

            // Fills l_cardsToBeUsed and, on success, has already created the task through
            // TryRecipeForStack.
            l_startedTask = ReadStackForTask(p_cards, p_recipeConfig, p_headOfStack, out l_cardsToBeUsed, p_load);

            if (l_startedTask)
            {
                l_cardToRemoveFromStack.Clear();
                // Walks the stack from last to first, sorting each card into one of three groups.
                // The performer is locked from stacking. Non-fighter cards the recipe does not
                // use, and unconscious fighters, are marked for removal from the stack. Everything
                // else, meaning used non-fighters and conscious fighters, is hidden and queued in
                // CardsInTasks for this task.
                if (l_cardTaskRecipeConfig != null)
                {
                    for (int i = 0; i < l_cardsToBeUsed.Count; i++)
                    {
                        l_taskCards.Add(l_cardsToBeUsed[i]);
                    }

                    List<Card> l_cardsInQueue = new List<Card>();
                    for (int i = p_cards.Count - 1; i >= 0; i--)
                    {
                        if (p_cards[i] == l_cardToPerformTask)
                        {

                            l_cardToPerformTask = p_cards[i];
                            p_cards[i].Stackable.SetCanStack(false);
                        }
                        else if (p_cards[i].Fighter == null && !l_taskCards.Contains(p_cards[i]))
                        {
                            l_cardToRemoveFromStack.Add(p_cards[i]);
                        }
                        else if (p_cards[i].Fighter != null && p_cards[i].Fighter.Unconscious)
                        {
                            l_cardToRemoveFromStack.Add(p_cards[i]);
                        }
                        else
                        {
                            l_cardsInQueue.Add(p_cards[i]);
                            p_cards[i].gameObject.SetActive(false);
                            p_cards[i].PhysicalCollision?.SetMovementLock(false);
                            // Card-task recipes consume an empty set of card data; their cards are
                            // held in CardsInTasks instead of being consumed.
                            if (m_activeTasks.Count > l_previousTasksCount)
                            {
                                l_cardDataToBeUsed.Clear();
                                m_activeTasks[m_activeTasks.Count - 1].DefineCardsToConsume(l_cardDataToBeUsed);
                            }
                        }
                    }

                    if (p_headOfStack?.Card != null)
                    {
                        p_headOfStack.Card.CombineStackCollisions();
                    }

                    // Relies on the new task being the last in m_activeTasks, as CreateTask
                    // appends it there.
                    CardsInTasks.Add(m_activeTasks[m_activeTasks.Count - 1], l_cardsInQueue);

                    // Removal is applied only after the walk and after CardsInTasks is filled.
                    for (int i = 0; i < l_cardToRemoveFromStack.Count; i++)
                    {
                        l_cardToRemoveFromStack[i].Stackable.RemoveFromMiddleStack(true);
                    }
                }
                else
                {
                    // Ordinary recipes consume the configs of the chosen cards, and only when the
                    // task count shows a new task was created.
                    l_cardDataToBeUsed.Clear();
                    for (int i = 0; i < l_cardsToBeUsed.Count; i++)
                    {
                        l_cardDataToBeUsed.Add(l_cardsToBeUsed[i].CardBehavior.Config);
                    }

                    if (m_activeTasks.Count > l_previousTasksCount)
                    {
                        m_activeTasks[m_activeTasks.Count - 1].DefineCardsToConsume(l_cardDataToBeUsed);
                    }
                }
            }

            return l_startedTask;
        }

        /// <summary>
        /// Needs to return the cards to be used in the task
        /// </summary>
        private bool ReadStackForTask(List<Card> p_cards, RecipeConfig p_recipeConfig, Stackable p_headOfStack, out List<Card> p_cardsToBeUsed, bool p_load)
        {
            // The cards to use come back through the out list even when the check fails; the
            // affinity scan and the task attempt happen only on success.
            l_hasAllIngredients = HasAllIngredientsForRecipe(p_cards, p_recipeConfig, out p_cardsToBeUsed);

            l_hasElementAffinity = false;
            if (l_hasAllIngredients)
            {
                for (int i = 0; i < p_cards.Count; i++)
                {
                    // Affinity needs a Solbevio-tagged card whose element equals the recipe's
                    // elementAffinity exactly. A card that only shares some element flags does not
                    // count.
                    if (p_cards[i].CardBehavior.Tag.HasFlag(CardTag.Solbevio) && p_cards[i].CardBehavior.Config.Element == p_recipeConfig.elementAffinity)
                    {
                        l_hasElementAffinity = true;
                        break;
                    }
                }

                return TryRecipeForStack(p_recipeConfig, p_headOfStack, l_hasElementAffinity, p_load);
            }

            return false;
        }

        /// <summary>
        /// Refuses targets with the Aether element flag, Stacka configs and corrupted cards.
        /// Otherwise the capture starts only for a WildSolbevio-tagged, unconscious fighter owned
        /// by neither a trainer nor the player, and the capture task is parented to the target.
        /// </summary>
        public bool TryStartCapture(Card p_target, CardBehavior p_cardBehavior)
        {
            if(p_target.CardBehavior.Config.Element.HasFlag(Element.Aether))
            {
                return false;
            }
            if(p_target.CardBehavior.Config  is StackaCardDataConfig)
            {
                return false;
            }

            if(p_target.Corrupted)
            {
                return false;
            }

            if ((p_target.CardBehavior.Tag & CardTag.WildSolbevio) != 0 && p_target.Fighter != null && p_target.Fighter.Unconscious && !p_target.Fighter.OwnedByTrainer && !p_target.Fighter.OwnedByPlayer)
            {
                l_capture = InstantiatorManager.Instance.Instantiate(m_captureTaskPrefab, p_target.transform.position, p_target.transform);

                l_capture.StartTask(p_target, p_cardBehavior);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Restore path used when loading: it skips every capture check and resumes with the stored
        /// progress and device id.
        /// </summary>
        public void StartCaptureLoad(Card p_target, float p_progress, int p_captureDeviceId)
        {
            l_capture = InstantiatorManager.Instance.Instantiate(m_captureTaskPrefab, p_target.transform.position, p_target.transform);

            l_capture.StartTaskLoad(p_target, p_progress, p_captureDeviceId);
        }

        /// <summary>
        /// Returns true only when a task was created. The first task action for the recipe decides
        /// the priority: if it differs from the parser's CurrentPriority, the action is parked and
        /// the recipe fails for now. Otherwise the preconditions run on the stack, and if they pass
        /// CanExecuteTask decides, with the load flag passed through. A recipe without an action
        /// skips the priority and precondition steps but still goes through CanExecuteTask with a
        /// null action.
        /// </summary>
        private bool TryRecipeForStack(RecipeConfig p_recipeConfig, Stackable p_headOfStack, bool p_withAffinity, bool p_load = false)
        {
            l_taskAction = null;
            for (int i = 0; i < m_taskActionsCatalogue.taskActions.Length; i++)
            {
                if (m_taskActionsCatalogue.taskActions[i].recipe == p_recipeConfig)
                {
                    l_taskAction = m_taskActionsCatalogue.taskActions[i];
                    break;
                }
            }

            if (l_taskAction != null && l_taskAction.executionPriority != m_taskActionParser.CurrentPriority)
            {
                m_secondaryTasks.TryAdd(l_taskAction.executionPriority, l_taskAction);
                return false;
            }

            l_startTask = true;

            if (l_taskAction != null)
            {
                m_taskActionParser.ExecutePreConditions(l_taskAction, p_headOfStack);
                l_startTask = m_taskActionParser.PassedConditions;
            }

            if (l_startTask)
            {
                l_canExecuteTask = m_taskActionParser.CanExecuteTask(p_recipeConfig, l_taskAction, p_headOfStack, p_load);
                if (l_canExecuteTask)
                {
                    CreateTask(p_recipeConfig, l_taskAction, p_headOfStack, p_withAffinity);
                }

                return l_canExecuteTask;
            }


            return false;
        }

        /// <summary>
        /// Copies the parked actions and sorts them by ascending priority. For example, {3: X, 1:
        /// Y} is tried as Y then X, and the first to start a task wins. Each retry goes through the
        /// priority comparison in TryRecipeForStack again, so it starts only if the parser's
        /// CurrentPriority now equals that action's priority.
        /// </summary>
        private bool TrySecondaryTasks(Stackable p_headOfStack)
        {
            if (m_secondaryTasks.Count == 0)
            {
                return false;
            }

            l_orderedPairs.Clear();
            l_enumerator = m_secondaryTasks.GetEnumerator();
            while (l_enumerator.MoveNext())
            {
                l_orderedPairs.Add(l_enumerator.Current);
            }

            l_orderedPairs.Sort((a, b) => a.Key.CompareTo(b.Key));

            for (int i = 0; i < l_orderedPairs.Count; i++)
            {
                l_startedTask = TryRecipeForStack(l_orderedPairs[i].Value.recipe, p_headOfStack, false);

                if (l_startedTask)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Public check that keeps the chosen cards in the shared l_cardsToBeUsed field rather than
        /// returning them.
        /// </summary>
        public bool HasAllIngredientsForRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig)
        {
            return HasAllIngredientsForRecipe(p_cards, p_recipeConfig, out l_cardsToBeUsed);
        }

        /// <summary>
        /// Explicit cards are matched first; the tag check then runs only on the cards left over,
        /// and it adds the cards it claims to the same used list.
        /// </summary>
        private bool HasAllIngredientsForRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, out List<Card> p_cardsToBeUsed)
        {
            l_hasAllCards = HasAllCardsForRecipe(p_cards, p_recipeConfig, out p_cardsToBeUsed);

            if (l_hasAllCards)
            {
                l_remainingCards = ListSeparatedFromSubList(p_cards, p_cardsToBeUsed);
                l_hasAllTags = HasAllTagsForRecipe(l_remainingCards, p_recipeConfig, p_cardsToBeUsed);
                if (l_hasAllTags)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a multiset of the required configs; each stack card removes one matching entry
        /// and is marked used. For example, recipe [Wood, Wood, Stone] with stack [Wood, Stone,
        /// Wood, Wood] uses the first three cards and leaves the last. A fresh list is made each
        /// call, so lists returned by earlier calls are not cleared.
        /// </summary>
        private bool HasAllCardsForRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, out List<Card> p_cardsToBeUsed)
        {
            l_cardsMissing.Clear();
            l_cardsToBeUsed = new List<Card>();
            if (p_recipeConfig.recipe != null)
            {
                for (int i = 0; i < p_recipeConfig.recipe.Length; i++)
                {
                    l_cardsMissing.Add(p_recipeConfig.recipe[i]);
                }
            }

            for (int i = 0; i < p_cards.Count; i++)
            {
                // With dontTriggerIfHomogeneousStack set, a homogeneous stack fails on the first
                // pass before any card is matched; an empty stack never enters the loop.
                if (p_cards[0].Stackable.IsHomogenousStack() && p_recipeConfig.dontTriggerIfHomogeneousStack)
                {
                    p_cardsToBeUsed = l_cardsToBeUsed;

                    return false;
                }

                if (l_cardsMissing.Contains(p_cards[i]?.CardBehavior?.Config))
                {
                    l_cardsMissing.Remove(p_cards[i]?.CardBehavior?.Config);
                    l_cardsToBeUsed.Add(p_cards[i]);
                }
            }

            // The subtype checks run only once every explicit card is found, and they are tried in
            // this order, so a config matching several of these types takes the first branch.
            if (l_cardsMissing.Count == 0)
            {
                p_cardsToBeUsed = l_cardsToBeUsed;

                if (p_recipeConfig is RepeatedCardRecipeConfig)
                {
                    return CheckRepeatedCardsRecipe(p_cards, p_recipeConfig, ref p_cardsToBeUsed);
                }
                if (p_recipeConfig is BreedingRecipeConfig)
                {
                    return CheckBreedingRecipe(p_cards, p_recipeConfig, ref p_cardsToBeUsed);
                }
                if (p_recipeConfig is TraderRecipeConfig)
                {
                    return CheckTraderRecipe(p_cards, p_recipeConfig, ref p_cardsToBeUsed);
                }
                if (p_recipeConfig is CardTaskRecipeConfig)
                {
                    return CheckTaskRecipe(p_cards, p_recipeConfig as CardTaskRecipeConfig);
                }

                // Plain recipes pass unless dontTriggerIfNullStack is set.
                return !p_recipeConfig.dontTriggerIfNullStack;
            }

            p_cardsToBeUsed = l_cardsToBeUsed;

            return l_cardsMissing.Count == 0;
        }

        /// <summary>
        /// The recipe will trigger if there is a Solbevio not Unconscious
        /// </summary>
        private bool CheckTaskRecipe(List<Card> p_cards, CardTaskRecipeConfig p_task )
        {
            l_hasSolbevio = false;

            // When the recipe rewards through Solbevios, every card with a conscious fighter
            // counts, and those cards are taken back out of the used list so they are not
            // consumed.
            if(p_task.m_useSolbeviosToReward)
            {
                for (int i = 0; i < p_cards.Count; i++)
                {
                    if (p_cards[i].Fighter != null && !p_cards[i].Fighter.Unconscious)
                    {
                        l_hasSolbevio = true;
                        l_cardsToBeUsed.Remove(p_cards[i]);
                    }
                }

                if (!l_hasSolbevio)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the recipe which config to repeat from all configs in the stack. It then appends up
        /// to cardsCountToTriggerRecipe cards of that config to the used list, after the explicit
        /// matches already there. For example, with a count of 3 and five matching cards, three are
        /// appended. The result is true whenever the list holds any card, including those added by
        /// the explicit match.
        /// </summary>
        private bool CheckRepeatedCardsRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, ref List<Card> p_cardsToBeUsed)
        {
            l_configs.Clear();
            for (int i = 0; i < p_cards.Count; i++)
            {
                l_configs.Add(p_cards[i].CardBehavior.Config);
            }

            var l_recipeConfig = (RepeatedCardRecipeConfig)p_recipeConfig;
            var l_cardToUse = l_recipeConfig.GetCardConfigToUse(l_configs);

            if (l_cardToUse == null)
            {
                return false;
            }

            var l_count = 0;

            for (int i = 0; i < p_cards.Count; i++)
            {
                if (p_cards[i].CardBehavior.Config == l_cardToUse)
                {
                    l_cardsToBeUsed.Add(p_cards[i]);
                    l_count++;

                    if (l_count >= l_recipeConfig.cardsCountToTriggerRecipe)
                    {
                        break;
                    }
                }
            }

            p_cardsToBeUsed = l_cardsToBeUsed;
            return p_cardsToBeUsed.Count > 0;
        }

        private bool CheckBreedingRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, ref List<Card> p_cardsToBeUsed)
        {
            l_breedingRecipe = (BreedingRecipeConfig)p_recipeConfig;
            l_hasBuilding = false;
            l_configs.Clear();
            for (int i = 0; i < p_cards.Count; i++)
            {
                // Fighters count only when usable and conscious; every other card always counts.
                var canAddSolbevio = p_cards[i].Fighter != null ? p_cards[i].Usable && !p_cards[i].Fighter.Unconscious : true;

                if (canAddSolbevio)
                {
                    l_configs.Add(p_cards[i].CardBehavior.Config);

                    // Only the first breeding building is added to the used list.
                    if (p_cards[i].CardBehavior.Config == l_breedingRecipe.m_breedingBuilding && !l_hasBuilding)
                    {
                        l_hasBuilding = true;
                        p_cardsToBeUsed.Add(p_cards[i]);
                    }
                }
            }

            if (!l_hasBuilding)
            {
                return false;
            }

            l_solbeviosOfSameTypeCount.Clear();
            l_cardToBreed = null;
            // Picks the first non-evolving battle config seen a second time. For example, configs
            // [Building, A, B, A] select A at the second A.
            for (int i = 0; i < l_configs.Count; i++)
            {
                if (l_configs[i] is BattleCardDataConfig && !((BattleCardDataConfig)l_configs[i]).CanEvolve)
                {
                    l_solbeviosOfSameTypeCount.TryGetValue(l_configs[i], out var l_count);
                    if (l_count == 1)
                    {
                        l_cardToBreed = l_configs[i];
                        break;
                    }
                    l_solbeviosOfSameTypeCount.Add(l_configs[i], 1);
                }
            }

            if (l_cardToBreed == null)
            {
                return false;
            }

            // Adds the first two stack cards with the chosen config.
            int l_index = 0;
            for (int i = 0; i < p_cards.Count; i++)
            {
                if (p_cards[i].CardBehavior.Config == l_cardToBreed)
                {
                    p_cardsToBeUsed.Add(p_cards[i]);
                    l_index++;

                    if (l_index == 2)
                    {
                        break;
                    }
                }
            }

            return p_cardsToBeUsed.Count > 0;
        }

        /// <summary>
        /// The first card with a trader component becomes the trader, and every non-trader card is
        /// appended to the used list. The backward walk then keeps only the request's card, up to
        /// the requested quantity counted from the end. For example, quantity 2 with [Berry, Rock,
        /// Berry, Berry] keeps the last two Berries. The check succeeds only when the full quantity
        /// is found, and with no trader it fails.
        /// </summary>
        private bool CheckTraderRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, ref List<Card> p_cardsToBeUsed)
        {
            l_trader = null;
            for (int i = 0; i < p_cards.Count; i++)
            {
                if(p_cards[i].TraderComponent != null)
                {
                    if(l_trader == null)
                    {
                        l_trader = p_cards[i].TraderComponent;
                    }
                }
                else
                {
                    p_cardsToBeUsed.Add(p_cards[i]);
                }
            }

            if (l_trader != null)
            {
                int l_requestCount = l_trader.CurrentRequest.Quantity;
                for (int i = p_cardsToBeUsed.Count - 1; i >= 0; i--)
                {
                    if (p_cardsToBeUsed[i].CardBehavior.Config == l_trader.CurrentRequest.Card)
                    {
                        if (l_requestCount == 0)
                        {
                            p_cardsToBeUsed.RemoveAt(i);
                        }
                        else
                        {
                            l_requestCount--;
                        }
                    }
                    else
                    {
                        p_cardsToBeUsed.RemoveAt(i);
                    }
                }

                if (l_requestCount == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each remaining card claims the first still-missing tag it shares any flag with. It may
        /// do so when it is not a Solbevio, or when its fighter's state is allowed by the recipe's
        /// solbevioState. A claimed card moves from p_cards into the used list, and i-- keeps the
        /// index on the next card. For example, tags [Food, Tool] with cards [Stone(Tool),
        /// Apple(Food)] are both claimed and the check passes. A Solbevio whose fighter state is
        /// null never claims a tag.
        /// </summary>
        private bool HasAllTagsForRecipe(List<Card> p_cards, RecipeConfig p_recipeConfig, List<Card> p_cardsToBeUsed)
        {
            if (p_recipeConfig.cardsWithTag == null || p_recipeConfig.cardsWithTag.Length == 0)
            {
                return true;
            }

            l_tagsMissing.Clear();
            for (int i = 0; i < p_recipeConfig.cardsWithTag.Length; i++)
            {
                l_tagsMissing.Add(p_recipeConfig.cardsWithTag[i]);
            }

            if (l_tagsMissing.Count > 0)
            {
                for (int i = 0; i < p_cards.Count; i++)
                {
                    l_cardTags = p_cards[i].CardBehavior.Tag;
                    l_missingTags = 0;

                    for (int j = 0; j < l_tagsMissing.Count; j++)
                    {
                        if ((l_cardTags & l_tagsMissing[j]) != 0)
                        {
                            l_missingTags = l_tagsMissing[j];
                            break;
                        }
                    }

                    l_notSolbevio = !l_cardTags.HasFlag(CardTag.Solbevio);
                    l_isSolbevioMatchingState = p_cards[i].Fighter?.State != null && l_cardTags.HasFlag(CardTag.Solbevio) && p_recipeConfig.solbevioState.HasFlag(p_cards[i].Fighter?.State);
                    if (l_missingTags != 0)
                    {
                        if (l_notSolbevio || l_isSolbevioMatchingState)
                        {
                            l_tagsMissing.Remove(l_missingTags);
                            p_cardsToBeUsed.Add(p_cards[i]);
                            // This removes from the caller's list, which is usually the shared
                            // l_result, so that list shrinks as tags are claimed.
                            p_cards.RemoveAt(i);
                            i--;

                            if (l_tagsMissing.Count == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return l_tagsMissing.Count == 0;
        }

        /// <summary>
        /// Returns the shared l_result, whose contents are replaced on the next call; callers must
        /// finish with it before calling again.
        /// </summary>
        private List<Card> ListSeparatedFromSubList(List<Card> p_original, List<Card> p_toBeRemoved)
        {
            l_result.Clear();
            for (int i = 0; i < p_original.Count; i++)
            {
                if (!p_toBeRemoved.Contains(p_original[i]))
                {
                    l_result.Add(p_original[i]);
                }
            }

            return l_result;
        }

        /// <summary>
        /// Instantiates the task under the anchor stackable with an identity local transform. The
        /// task time is the sum of every fighter's and trainer's TaskSpeed in the stack, and every
        /// fighter is told the task started. l_fighterInTask ends up as the last fighter in stack
        /// order, and only that fighter receives the consume, cancel and complete notifications.
        /// </summary>
        private void CreateTask(RecipeConfig p_recipeConfig, TaskActionConfig p_taskAction, Stackable p_headOfStack, bool p_withAffinity)
        {
            CardTask l_task = InstantiatorManager.Instance.Instantiate(m_cardTaskPrefab, p_headOfStack.transform.position, p_headOfStack.transform);
            l_task.transform.localPosition = Vector3.zero;
            l_task.transform.localRotation = Quaternion.identity;
            l_task.transform.localScale = Vector3.one;
            l_task.gameObject.SetActive(true);
            float l_taskTime = 0;
            Fighter l_fighterInTask = null;
            List<Card> l_cardList = new List<Card>();

            List<Stackable> l_stack = p_headOfStack.GetAllInStack();
            for (int i = 0; i < l_stack.Count; i++)
            {
                if(l_stack[i].Card.HouseComponent != null)
                {
                    l_cardList.AddRange(l_stack[i].Card.HouseComponent.Owners);
                }

                if (l_stack[i].Card.Fighter != null)
                {
                    l_taskTime += l_stack[i].Card.Fighter.TaskSpeed;
                    l_fighterInTask = l_stack[i].Card.Fighter;
                    l_fighterInTask.StartedTask(p_recipeConfig);
                }

                if (l_stack[i].Card.TrainerComponent != null)
                {
                    l_taskTime += l_stack[i].Card.TrainerComponent.TaskSpeed;
                }
            }

            // The task must be started before equipment effects are added, because the equipment
            // step reads p_task.RecipeConfig.
            l_task.StartTask(p_recipeConfig, p_headOfStack, l_taskTime, p_withAffinity);

            AddEquipmentEffectToTask(l_task, p_headOfStack.GetAllInStack());

            // onComplete listeners run in the order added: reveal the recipe, raise
            // OnCompleteTask, run an EarnXp action, notify the fighter, then complete the mission.
            l_task.onComplete.AddListener(() =>
            {
                TryRevealRecipe(l_task.RecipeConfig);
            });

            l_task.onComplete.AddListener(() =>
            {
                OnCompleteTask?.Invoke(l_task.RecipeConfig, p_taskAction);
            });

            if (p_taskAction != null)
            {
                // Exact type comparisons, so subclasses of these action configs are not registered
                // here.
                if (p_taskAction.GetType() == typeof(EarnXpTaskActionConfig) || p_taskAction.GetType() == typeof(EvolutionTaskActionConfig))
                {
                    Utilities.IsReceivingXpOrEvolving.AddTask(l_task.gameObject);
                }

                // XP actions run on completion and prefer the task's StackHandle, falling back to
                // the original anchor; every other action runs before the recipe is processed.
                if (p_taskAction.GetType() == typeof(EarnXpTaskActionConfig))
                {
                    l_task.onComplete.AddListener(() =>
                    {
                        m_taskActionParser.Execute(p_taskAction, l_task.StackHandle ?? p_headOfStack, p_recipeConfig);
                    });
                }
                else
                {
                    l_task.onBeforeProcessRecipe.AddListener(() =>
                    {
                        m_taskActionParser.Execute(p_taskAction, p_headOfStack, p_recipeConfig);
                    });
                }
            }
            else
            {
                l_routeBlocker = null;
                // The last route-tagged card in the recipe becomes the route to unlock. An
                // exact tag match is needed, not just a shared flag.
                for (var i = 0; i < p_recipeConfig.recipe.Length; i++)
                {
                    if (p_recipeConfig.recipe[i].Tag == CardTag.Route)
                    {
                        l_routeBlocker = p_recipeConfig.recipe[i];
                    }
                }

                // Recipes without a task action unlock a route only when one of their cards is
                // tagged exactly Route.
                if (l_routeBlocker != null)
                {
                    l_task.routeToUnlock = l_routeBlocker;

                    l_task.onComplete.AddListener(() =>
                    {
                        m_taskActionParser.CompleteRouteTask(l_task.routeToUnlock, p_headOfStack.transform.position);
                    });
                }
            }

            l_task.OnConsumeCard += (Card p_card) =>
            {
                OnConsumeCardInTask?.Invoke(p_card);
            };

            l_task.OnConsumeCard += (_) =>
            {
                if (l_fighterInTask != null)
                {
                    l_fighterInTask.ConsumedCardInTask();
                }
            };

            l_task.OnCancelTask.AddListener(() =>
            {
                if (l_fighterInTask != null)
                {
                    l_fighterInTask.StoppedTask();
                }
            });

            l_task.onComplete.AddListener(() =>
            {
                if (l_fighterInTask != null)
                {
                    l_fighterInTask.CompletedTask(p_recipeConfig);
                }
            });

            // Non-feed missions store this task and complete when it completes; feed missions
            // advance their own progress in TryFeedSolbevioMissionTask instead.
            if (p_headOfStack.Card.Mission != null && p_headOfStack.Card.Mission.MissionDataConfig.missionType != MissionType.FeedSolbevio)
            {
                p_headOfStack.Card.Mission.m_completingTask = l_task;
                l_task.onComplete.AddListener(() => 
                {
                    p_headOfStack.Card.Mission.CompleteMission();
                });
            }

            // Removes the task from m_activeTasks when it is destroyed, so the list tracks only
            // live tasks.
            l_task.onDestroyed.AddListener(OnTaskDestroyEventListeners);

            m_activeTasks.Add(l_task);
        }

        /// <summary>
        /// Pause, Resume and Stop do nothing when the stack or its task is missing.
        /// </summary>
        public void PauseTask(Stackable p_headOfStack)
        {
            p_headOfStack?.CardTask?.Pause();
        }

        public void ResumeTask(Stackable p_headOfStack)
        {
            p_headOfStack?.CardTask?.Resume();
        }

        public void StopTask(Stackable p_headOfStack, bool p_instant = false)
        {
            p_headOfStack?.CardTask?.Stop(false, true, p_instant);
        }

        /// <summary>
        /// Applies every equipment speed modifier that matches the task's recipe, under a key of
        /// the config name plus the instance id, and removes it when that equipment is unequipped.
        /// The shiny bonus comes from the first equipment returning a non-zero value. For example,
        /// bonuses 0, 0.1 and 0.2 set 0, then 0.1, then skip the third.
        /// </summary>
        private void AddEquipmentEffectToTask(CardTask p_task, List<Stackable> p_stack)
        {
            l_shinyChanceModifier = 0;
            for (int i = 0; i < p_stack.Count; i++)
            {
                if (p_stack[i].Card.EquipmentBehavior == null)
                {
                    continue;
                }

                l_equipments = p_stack[i].Card.EquipmentBehavior.CurrentEquipments;
                for (int j = 0; j < l_equipments.Count; j++)
                {
                    l_equipment = l_equipments[j];

                    if (l_equipment == null)
                    {
                        continue;
                    }

                    l_modifier = l_equipment.GetTaskSpeedModifierForRecipe(p_task.RecipeConfig);
                    if (l_modifier != null)
                    {   
                        p_task.AddSpeedMultiplier(l_equipment.Config.name + l_equipment.GetInstanceID(), l_modifier.speedModifier);

                        // This lambda captures a local copy, so at unequip time it reads the
                        // equipment being unequipped.
                        Equipment l_unequipped = l_equipment;
                        l_equipment.onUnequipOneTime.AddListener(() =>
                        {
                            p_task.RemoveSpeedMultiplier(l_unequipped.Config.name + l_unequipped.GetInstanceID());
                        });
                    }

                    // Shiny bonuses are considered only for recipes that allow them, and each zero
                    // result is still written to the task.
                    if (p_task.RecipeConfig.AllowsShinyBonus && Mathf.Approximately(0, l_shinyChanceModifier))
                    {
                        l_shinyChanceModifier = l_equipment.GetShinyChanceBonus();
                        p_task.SetShinyChanceBonus(l_shinyChanceModifier);

                        if (!Mathf.Approximately(0, l_shinyChanceModifier))
                        {
                            l_equipment.onUnequipOneTime.AddListener(() =>
                            {
                                p_task.SetShinyChanceBonus(0);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same sum used by CreateTask. For example, fighters at 1.5 and 0.5 plus a trainer at 1
        /// give 3.
        /// </summary>
        private float CalculateTaskSpeed(Stackable p_headOfStack)
        {
            l_calcValue = 0;

            List<Stackable> l_stack = p_headOfStack.GetAllInStack();
            for (int i = 0; i < l_stack.Count; i++)
            {
                if (l_stack[i].Card.Fighter != null)
                {
                    l_calcValue += l_stack[i].Card.Fighter.TaskSpeed;
                }

                if (l_stack[i].Card.TrainerComponent != null)
                {
                    l_calcValue += l_stack[i].Card.TrainerComponent.TaskSpeed;
                }
            }

            return l_calcValue;
        }
        /// <summary>
        /// Updates the task progress based on the new task speed calculated with the new stack
        /// </summary>
        public void UpdateTaskSpeed(Stackable p_headOfStack)
        {
            // The head must already carry a task, since it is used without a null check.
            l_task = p_headOfStack.CardTask;

            l_task.UpdateTaskTime(CalculateTaskSpeed(p_headOfStack));
            // Equipment effects are applied again for the new stack, under the same keys as
            // before.
            AddEquipmentEffectToTask(l_task, p_headOfStack.GetAllInStack());
        }

        private void OnTaskDestroyEventListeners(CardTask p_task)
        {
            m_activeTasks.Remove(p_task);
        }

        /// <summary>
        /// Called on every task completion; GameDataManager decides what happens to recipes it
        /// already knows.
        /// </summary>
        public void TryRevealRecipe(RecipeConfig p_recipe)
        {
            GameDataManager.Instance.AddNewRecipe(p_recipe);
        }

        /// <summary>
        /// For every recipe listing the card, merges the RandomCard results and the day and night
        /// results into one map from each result config to its highest chance. For example, 0.3 in
        /// one recipe and 0.6 at night in another gives 0.6. A recipe listing the card twice is
        /// merged twice, which leaves the maxima unchanged. The returned dictionary is shared and
        /// cleared on the next call.
        /// </summary>
        public Dictionary<CardDataConfig, float> GetRecipesResultsWithCard(CardDataConfig p_card)
        {
            l_recipes.Clear();

            for (int i = 0; i < m_allRecipes.Count; i++)
            {
                if (m_allRecipes[i]?.recipe != null)
                {
                    for (int j = 0; j < m_allRecipes[i].recipe.Length; j++)
                    {
                        if (p_card == m_allRecipes[i].recipe[j])
                        {
                            for (int k = 0; k < m_allRecipes[i].Results.Length; k++)
                            {
                                // Results that are not RandomCard, or that have no config, are
                                // skipped.
                                l_resultCard = m_allRecipes[i].Results[k] as RandomCard;
                                if (l_resultCard != null && l_resultCard.m_cardDataConfig != null)
                                {
                                    if (l_recipes.ContainsKey(l_resultCard.m_cardDataConfig))
                                    {
                                        if (m_allRecipes[i].Results[k].chance > l_recipes[l_resultCard.m_cardDataConfig])
                                        {
                                            l_recipes[l_resultCard.m_cardDataConfig] = m_allRecipes[i].Results[k].chance;
                                        }
                                    }
                                    else
                                    {
                                        l_recipes.Add(l_resultCard.m_cardDataConfig, m_allRecipes[i].Results[k].chance);
                                    }
                                }
                            }

                            for (int k = 0; k < m_allRecipes[i].possibleResultsDuringDay.Length; k++)
                            {
                                if (l_recipes.ContainsKey(m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig))
                                {
                                    if (m_allRecipes[i].possibleResultsDuringDay[k].chance > l_recipes[m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig])
                                    {
                                        l_recipes[m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig] = m_allRecipes[i].possibleResultsDuringDay[k].chance;
                                    }
                                }
                                else
                                {
                                    l_recipes.Add(m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig, m_allRecipes[i].possibleResultsDuringDay[k].chance);
                                }
                            }

                            for (int k = 0; k < m_allRecipes[i].possibleResultsDuringNight.Length; k++)
                            {
                                if (l_recipes.ContainsKey(m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig))
                                {
                                    if (m_allRecipes[i].possibleResultsDuringNight[k].chance > l_recipes[m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig])
                                    {
                                        l_recipes[m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig] = m_allRecipes[i].possibleResultsDuringNight[k].chance;
                                    }
                                }
                                else
                                {
                                    l_recipes.Add(m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig, m_allRecipes[i].possibleResultsDuringNight[k].chance);
                                }
                            }
                        }
                    }
                }
            }

            return l_recipes;
        }

        /// <summary>
        /// Keeps only Solbevio-tagged results, first occurrence wins, with each level drawn from
        /// the result's levelRange. The levels are random on each call, and the returned dictionary
        /// is shared.
        /// </summary>
        public Dictionary<CardDataConfig, int> GetRecipesResultsSolbeviosLevel(CardDataConfig p_card)
        {
            l_recipesSolbevios.Clear();

            for (int i = 0; i < m_allRecipes.Count; i++)
            {
                if (m_allRecipes[i]?.recipe != null)
                {
                    for (int j = 0; j < m_allRecipes[i].recipe.Length; j++)
                    {
                        if (p_card == m_allRecipes[i].recipe[j])
                        {
                            for (int k = 0; k < m_allRecipes[i].Results.Length; k++)
                            {
                                l_resultCard = m_allRecipes[i].Results[k] as RandomCard;
                                if (l_resultCard != null && l_resultCard.m_cardDataConfig != null)
                                {
                                    if (l_resultCard.m_cardDataConfig.Tag.HasFlag(CardTag.Solbevio) && !l_recipesSolbevios.ContainsKey(l_resultCard.m_cardDataConfig))
                                    {
                                        l_recipesSolbevios.TryAdd(l_resultCard.m_cardDataConfig, m_allRecipes[i].Results[k].levelRange.RandomizeInt());
                                    }
                                }
                            }

                            for (int k = 0; k < m_allRecipes[i].possibleResultsDuringDay.Length; k++)
                            {
                                if (m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig.Tag.HasFlag(CardTag.Solbevio) && !l_recipesSolbevios.ContainsKey(m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig))
                                {
                                    l_recipesSolbevios.Add(m_allRecipes[i].possibleResultsDuringDay[k].m_cardDataConfig, m_allRecipes[i].possibleResultsDuringDay[k].levelRange.RandomizeInt());
                                }
                            }

                            for (int k = 0; k < m_allRecipes[i].possibleResultsDuringNight.Length; k++)
                            {
                                if (m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig.Tag.HasFlag(CardTag.Solbevio) && !l_recipesSolbevios.ContainsKey(m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig))
                                {
                                    l_recipesSolbevios.Add(m_allRecipes[i].possibleResultsDuringNight[k].m_cardDataConfig, m_allRecipes[i].possibleResultsDuringNight[k].levelRange.RandomizeInt());
                                }
                            }
                        }
                    }
                }
            }

            return l_recipesSolbevios;
        }

        #region Save&Load

        public int LoadOrder => 10;
        /// <summary>
        /// Running index for the save keys; Save resets it before writing.
        /// </summary>
        int l_cardsInTaskCount = 0;
        /// <summary>
        /// Writes every hidden task card's config reference, world position and the card's own data
        /// under keys indexed by a single counter across all tasks. Cards without a config are
        /// skipped without using up an index, so indices stay contiguous. For example, tasks
        /// holding 2 and 1 cards write indices 0 to 2 and a count of 3. The count is written last.
        /// </summary>
        public void Save()
        {
            l_cardsInTaskCount = 0;
            if (CardsInTasks != null)
            {
                foreach (KeyValuePair<CardTask, List<Card>> cardsInTask in CardsInTasks)
                {
                    if (cardsInTask.Value != null)
                    {
                        for (int i = 0; i < cardsInTask.Value.Count; i++)
                        {
                            Card l_card = cardsInTask.Value[i];
                            if (l_card.CardBehavior?.Config != null)
                            {
                                SaveHandlerManager.Instance.Save($"IN_TASK_CARD_CONFIG_{l_cardsInTaskCount}", new SaveReference(l_card.CardBehavior.Config));
                                SaveHandlerManager.Instance.Save($"IN_TASK_CARD_POSITION_{l_cardsInTaskCount}", l_card.transform.position);
                                l_card.Save($"IN_TASK_CARD_{l_cardsInTaskCount}");

                                l_cardsInTaskCount++;
                            }
                        }
                    }
                }
            }
            SaveHandlerManager.Instance.Save("IN_TASK_CARDS_COUNT", l_cardsInTaskCount);
        }

        /// <summary>
        /// Waits one frame and reads none of the keys that Save wrote.
        /// </summary>
        public IEnumerator Load()
        {
            yield return null;
        }

        #endregion
    }
}
