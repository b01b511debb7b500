/*
 * Decides whether a card stack may run a task action and then carries out that action's effect on
 * the cards in the stack. A caller runs ExecutePreConditions and CanExecuteTask to gate a recipe
 * and reads PassedConditions and CurrentPriority afterwards. It then calls Execute, which
 * dispatches on the concrete TaskActionConfig type to private helpers for healing, housing,
 * breeding, incubating, foil making, trading and more. The instance keeps scratch lists and cached
 * references (house, route block, trader, card lists) in fields that are refilled on each call. It
 * also keeps a priority counter that only grows until ResetPriority sets it back to zero. Results
 * that other systems must react to leave through the instance events and two static actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solbevio.Combat;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    /// <summary>
    /// One instance carries the priority counter, the pre-condition flag and cached lookups across
    /// calls, and the next check or execution overwrites its scratch lists.
    /// </summary>
    public class CardTaskActionParser
    {
        /// <summary>
        /// Raised by one for each house check that fails and never lowered except by ResetPriority,
        /// so it counts those failures since the last reset.
        /// </summary>
        private int m_currentPriority = 0;

        public int CurrentPriority => m_currentPriority;

        /// <summary>
        /// Set to true at the start of each ExecutePreConditions call; only the house and route
        /// checks there lower it.
        /// </summary>
        private bool m_passedConditions = false;
        public bool PassedConditions => m_passedConditions;

        /// <summary>
        /// Static, so subscribers hear about breeding from every parser instance; it is raised
        /// after an egg is queued and the parents are detached.
        /// </summary>
        public static Action OnBreed;
        /// <summary>
        /// Raised at the end of FoilMaker, and only when the kept card is a fighter.
        /// </summary>
        public static Action OnCreateFoilSolbevio;

        /// <summary>
        /// Raised by CompleteRouteTask with the route card's config and world position.
        /// </summary>
        public event Action<CardDataConfig, Vector3> onCompleteRouteTask;

        /// <summary>
        /// The Action argument performs the backpack upgrade, and Execute does not upgrade by
        /// itself, so the upgrade happens only when a subscriber invokes that callback.
        /// </summary>
        public event Action<CardDataConfig, Vector3, Action> onCompleteBackpackTask;

        private TeamMemberHouse l_house;
        private RouteBlock l_routeBlock;
        private StatusEffectTaskActionConfig l_statusTaskAction;
        /// <summary>
        /// Working values for Breeding; l_eggConfig is cleared at the start of every Breeding call.
        /// </summary>
        private CardDataConfig l_eggConfig;
        private BattleCardDataConfig l_breedCardConfig;
        /// <summary>
        /// Configs of the stack's cards in stack order, fed to
        /// RepeatedCardRecipeConfig.GetCardConfigToUse by both the foil check and FoilMaker.
        /// </summary>
        private List<CardDataConfig> l_cardConfigs = new List<CardDataConfig>();

        /// <summary>
        /// Scratch buffers for FoilMaker; the three l_cardsToBeUsed lists stay index-aligned, with
        /// one entry per consumed card.
        /// </summary>
        private List<Stackable> l_stack = new List<Stackable>();
        private List<Card> l_cards = new List<Card>();
        private List<Card> l_cardsToBeUsed = new List<Card>();
        private List<CardRarity> l_cardsToBeUsedRarity = new List<CardRarity>();
        private List<Attributes> l_cardsToBeUsedAttributes = new List<Attributes>();

        /// <summary>
        /// Union of both parents' equipped abilities; Breeding copies them into the egg's stats, so
        /// clearing them on the next call leaves the egg unaffected.
        /// </summary>
        private List<AbilityConfig> l_eggPassiveAbilities = new List<AbilityConfig>();
        private List<AbilityConfig> l_eggActiveAbilities = new List<AbilityConfig>();

        /// <summary>
        /// Holds exactly two cards when a matching pair was found, otherwise none.
        /// </summary>
        private List<Card> l_parents = new List<Card>();
        /// <summary>
        /// Shared by the trader check in CanExecuteTask and by Trader; l_trader keeps the last
        /// trader found.
        /// </summary>
        private List<Stackable> l_cardsTrader;

        private Trader l_trader;

        /// <summary>
        /// Computes PassedConditions for house and route actions; every other action type passes.
        /// For a house action outside exploration it calls OccupyHouse at once when a free slot
        /// exists, so the move happens here rather than in Execute, and PassedConditions then comes
        /// out false. A full house passes, so that Execute can evict an occupant and re-occupy.
        /// </summary>
        public void ExecutePreConditions(TaskActionConfig p_taskAction, Stackable p_headOfStack)
        {
            // Starts from passing, so action types without pre-conditions pass.
            m_passedConditions = true;

            if (p_taskAction is HouseTaskActionConfig)
            {
                // House handling is skipped entirely while exploring, which leaves the flag true.
                if (!IsExploring.EXPLORING)
                {
                    l_house = p_headOfStack.GetHouseInStack();
                    // Example: a house with a free slot gives false here, and the card is moved in
                    // on the next step instead.
                    m_passedConditions = !l_house.HasAvailableSlot();

                    // OccupyHouse returns false when the Solbevio already owns this house; in that
                    // case the priority counter rises instead.
                    if (l_house.HasAvailableSlot() && !OccupyHouse(l_house))
                    {
                        m_currentPriority++;
                    }
                }
            }
            else if (p_taskAction is RouteTaskActionConfig)
            {
                // Cached before the tag checks, so it is stored even when an early return follows.
                l_routeBlock = p_headOfStack.Card.RouteBlockComponent;

                // Automatic-terrain cards pass regardless of their Route tag or unlocker.
                if (p_headOfStack.Card.CardBehavior.Tag.HasFlag(CardTag.AutomaticTerrainIncrease))
                {
                    m_passedConditions = true;
                    return;
                }

                // A card that is neither automatic-terrain nor Route-tagged fails.
                if (!p_headOfStack.Card.CardBehavior.Tag.HasFlag(CardTag.Route))
                {
                    m_passedConditions = false;
                    return;
                }

                // A Route-tagged card without a RouteBlock component has no unlocker to wait for,
                // so it passes.
                if (l_routeBlock == null)
                {
                    m_passedConditions = true;
                    return;
                }

                // Any unlocker other than None blocks the task; with None the flag stays true from
                // the top of the method.
                if (l_routeBlock != null && l_routeBlock.Unlocker != RouteUnlocker.None)
                {
                    m_passedConditions = false;

                    return;
                }
            }
        }

        /// <summary>
        /// Returns whether the recipe may run now. Every recipe condition must pass first, and an
        /// empty list passes. After that, the answer depends on the task action type, tested in the
        /// order of the branches below. Some branches have side effects: the house check raises the
        /// priority counter, house heals pull unhealable fighters out of the stack, and the trader
        /// and foil branches refill cached fields.
        /// </summary>
        public bool CanExecuteTask(RecipeConfig p_recipeConfig, TaskActionConfig p_taskAction, Stackable p_headOfStack, bool p_load)
        {
            for (int i = 0; i < p_recipeConfig.Conditions.Count; i++)
            {
                if (p_recipeConfig.Conditions[i].Result() == false)
                {
                    return false;
                }
            }

            // Recipes without a task action are gated only by the fighter in the stack; a stack
            // with no fighter always passes.
            if (p_taskAction == null)
            {
                Solbevio.Combat.Fighter l_fighterInHeadOfStack = p_headOfStack.GetFighterInStack();

                if (l_fighterInHeadOfStack == null) return true;
                // An unconscious fighter blocks every recipe without a task action, even while
                // loading.
                if (l_fighterInHeadOfStack.Unconscious) return false;

                // With p_load set, card-task recipes skip the usability and alternate-recipe
                // checks below.
                if (p_recipeConfig is CardTaskRecipeConfig && p_load)
                    return true;

                if (!l_fighterInHeadOfStack.Usable) return false;

                // An alternate recipe is allowed only if the fighter lists it. A base recipe is
                // blocked when the fighter has an alternate whose baseRecipe points to it.
                // Example: the fighter lists alternate A with baseRecipe B, so B returns false and
                // A returns true.
                if (p_recipeConfig.isAlternateRecipe) return l_fighterInHeadOfStack.AvailableAlternateRecipes.Contains(p_recipeConfig);

                for (int i = 0; i < l_fighterInHeadOfStack.AvailableAlternateRecipes.Count; i++)
                {
                    if (l_fighterInHeadOfStack.AvailableAlternateRecipes[i].baseRecipe == p_recipeConfig) return false;
                }

                return true;
            }

            if (p_taskAction is UpgradeBackpackTaskActionConfig l_upgradeBackpackTaskAction)
            {
                return UIManager.Instance.CanUpgradeBackpack(l_upgradeBackpackTaskAction.Type, l_upgradeBackpackTaskAction.AmountIncreased);
            }
            else if (p_taskAction is HouseTaskActionConfig)
            {
                TeamMemberHouse l_houseInStack = p_headOfStack.GetHouseInStack();

                // Fails while any owner of the house is already in the house's own stack; each
                // failure raises the priority counter by one.
                bool l_canTask = !l_houseInStack.IsAnyOwnerInStackOf(l_houseInStack.House);
                if (!l_canTask)
                {
                    m_currentPriority += 1;
                }
                return l_canTask;
            }
            else if (p_taskAction is EvolutionTaskActionConfig)
            {
                Solbevio.Combat.Fighter l_fighterInHeadOfStack = p_headOfStack.GetFighterInStack();
                if (l_fighterInHeadOfStack != null)
                {
                    BattleCardBehavior l_battleCardBehavior = l_fighterInHeadOfStack.GetFighterData().cardBehavior;

                    // Passes only for an item-type evolution on a player-owned fighter that can
                    // evolve, while no XP gain or evolution is running and the evolution UI is
                    // closed.
                    return l_battleCardBehavior != null && l_battleCardBehavior.BattleCardDataConfig.CanEvolve && l_battleCardBehavior.BattleCardDataConfig.EvolutionType == EvolutionType.Item && !IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING && !UIManager.Instance.EvolutionCardUI.IsActive && l_fighterInHeadOfStack.OwnedByPlayer;
                }

                return false;
            }
            else if (p_taskAction is UnlockAbilityTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is HealTaskActionConfig l_healTaskAction)
            {
                // House heals filter the stack in place. Fighters that CanHealFighter rejects are
                // removed, iterating from the end so that removals do not shift entries not yet
                // visited. The check fails if no fighter is left.
                if (l_healTaskAction.IsHouseHeal)
                {
                    List<Stackable> l_stackables = p_headOfStack.GetAllInStack();

                    for (int i = l_stackables.Count - 1; i >= 0; i--)
                    {
                        if (l_stackables[i].Card?.Fighter != null && !CanHealFighter(l_stackables[i].Card.Fighter, l_healTaskAction))
                        {
                            l_stackables[i].RemoveFromMiddleStack(false);
                        }
                    }

                    if (p_headOfStack.GetFightersInStack().Count <= 0) return false;
                }

                return true;
            }
            else if (p_taskAction is UnlockGreatOdemTotemTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is PurifyTaskActionConfig l_purifyTaskAction)
            {
                // Item purification needs any corrupted card in the stack; purification by a
                // Solbevio needs a fighter able to purify others.
                if (!l_purifyTaskAction.IsBySolbevio)
                    return p_headOfStack.GetAllInStack().Any(s => s.Card?.Corrupted ?? false);

                List<Solbevio.Combat.Fighter> l_fighters = p_headOfStack.GetFightersInStack();
                for (int i = 0; i < l_fighters.Count; i++)
                {
                    if (l_fighters[i].CanPurifyOtherSolbevio)
                        return true;
                }
                return false;
            }
            else if (p_taskAction is DecreaseHeatTaskActionConfig)
            {
                List<Stackable> l_stackables = p_headOfStack.GetAllInStack();
                for (int i = 0; i < l_stackables.Count; i++)
                {
                    // Cards without route mechanics are skipped; the first card with heat makes
                    // the check pass.
                    if (l_stackables[i]?.Card?.RouteMechanicsBehavior == null) continue;
                    if (l_stackables[i].Card.RouteMechanicsBehavior.HasHeat)
                        return true;
                }
                return false;
            }
            else if (p_taskAction is ResetColdTaskActionConfig)
            {
                return true;
            }

            else if (p_taskAction is StopRaisingRockSlideTaskActionConfig)
            {
                return RouteMechanicsManager.Instance.IsRockSlideActive;
            }
            else if (p_taskAction is EarnXpTaskActionConfig)
            {
                // Uses the first card in stack order that has a fighter. That fighter must be
                // conscious and able to level up, and it must sit on a parent card whose config is
                // part of this recipe.
                Stackable l_stackable = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.Fighter != null);
                Fighter l_fighter = l_stackable?.Card.Fighter;

                if (l_fighter == null) return false;

                if (l_fighter.Unconscious) return false;

                if (!l_fighter.CanLevelUp(true)) return false;

                return l_stackable.Parent != null && p_recipeConfig.recipe.Contains(l_stackable.Parent.CardBehavior.Config);
            }
            else if (p_taskAction is RouteTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is UpgradeEquipmentTaskActionConfig l_upgradeEquipmentTaskAction)
            {
                // The equipment must be exactly one level below UpgradesTo and must have a level
                // entry beyond its current one. Example: three levels, current level 1 and
                // UpgradesTo 2 give 3 > 2 and 1 == 2 - 1, so it passes; at level 2, 3 > 3 fails.
                Card l_card = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.CardBehavior.Tag.HasFlag(CardTag.Equipment))?.Card;

                if (l_card != null && l_card.Equipment != null && l_card.Equipment.Config.equipmentLevels.Count > l_card.Equipment.Level + 1 && l_card.Equipment.Level == l_upgradeEquipmentTaskAction.UpgradesTo - 1)
                    return true;
                else
                    return false;
            }
            else if (p_taskAction is BreedingTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is IncubatorTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is PermanentAttributeTaskActionConfig)
            {
                return true;
            }
            else if (p_taskAction is TraderTaskActionConfig)
            {
                // Caches the first card with a trader component in l_trader, which Trader reads
                // later; the check passes while that trader has stock.
                l_cardsTrader = p_headOfStack.GetAllInStack();
                for (int i = 0; i < l_cardsTrader.Count; i++)
                {
                    if (l_cardsTrader[i].Card.TraderComponent != null)
                    {
                        l_trader = l_cardsTrader[i].Card.TraderComponent;
                        break;
                    }
                }
                return l_trader.CurrentStock > 0;
            }

            else if (p_taskAction is FoilMakerTaskActionConfig)
            {
                // Foil making needs a repeated-card recipe that can name one config among the
                // stack's cards.
                if (!(p_recipeConfig is RepeatedCardRecipeConfig l_repeatedRecipeConfig))
                    return false;

                // FoilMaker clears and refills these buffers itself before it uses them.
                l_cardConfigs.Clear();

                l_stack = p_headOfStack.GetAllInStack();
                for (int i = 0; i < l_stack.Count; i++)
                {
                    l_cards.Add(l_stack[i].Card);
                    l_cardConfigs.Add(l_stack[i].Card.CardBehavior.Config);
                }
                return l_repeatedRecipeConfig.GetCardConfigToUse(l_cardConfigs) != null;
            }
            else if (p_taskAction is StatusEffectTaskActionConfig l_statusEffectTaskAction && l_statusEffectTaskAction.IsRemoveAnyEffect())
            {
                // Reached only for remove-any status actions; other status actions fall through to
                // the generic branch below and pass. It passes when some fighter carries soot and
                // the action removes SOOT, or when the action removes that fighter's negative
                // effect type.
                List<Solbevio.Combat.Fighter> l_fighters = p_headOfStack.GetFightersInStack();
                for (int i = 0; i < l_fighters.Count; i++)
                {
                    if (l_fighters[i].StatusEffectBehaviour.HasSootEffect() && l_statusEffectTaskAction.IsRemoveEffect(Solbevio.SO.StatusEffectConfig.StatusEffectType.SOOT))
                    {
                        return true;
                    }

                    if (l_statusEffectTaskAction.IsRemoveEffect(l_fighters[i].StatusEffectBehaviour.GetNegativeEffectType()))
                    {
                        return true;
                    }
                }
                return false;
            }
            else if (p_taskAction != null)
            {
                // Every non-null action type not matched above passes without checks.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the task action to the stack. Heat and cold handling for actions that implement
        /// IDecreaseHeat or IDecreaseCold runs first, apart from the type dispatch; then at most
        /// one branch of the chain runs. Branches that compare GetType() with typeof match only
        /// that exact class, so a derived config falls through to the later is-based branches.
        /// </summary>
        public void Execute(TaskActionConfig p_taskAction, Stackable p_headOfStack, RecipeConfig p_recipeConfig)
        {
            // Heat is lowered here only when a fighter is present; the DecreaseHeat branch further
            // down makes the same check.
            if (p_taskAction is IDecreaseHeat
                && p_headOfStack.GetFighterInStack() != null)
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();
                if (l_fighter != null)
                {
                    DecreaseHeat(((IDecreaseHeat)p_taskAction).ResetHeat, ((IDecreaseHeat)p_taskAction).HeatDecreaseAmount, l_fighter);
                }
            }

            // The cold reset prefers the fighter; without one it falls back to the trainer card in
            // the stack, and it does nothing if neither is present.
            if (p_taskAction is IDecreaseCold && ((IDecreaseCold)p_taskAction).ResetCold)
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();

                if (l_fighter != null)
                {
                    ResetCold(l_fighter);
                }
                else
                {
                    Card trainerCard = p_headOfStack.GetTrainerInStack()?.Card;
                    if (trainerCard != null)
                    {
                        ResetCold(trainerCard);
                    }
                }
            }
            // Outside exploration, a full house first evicts its last occupant, so OccupyHouse has
            // a free slot to fill.
            if (p_taskAction.GetType() == typeof(HouseTaskActionConfig))
            {
                if (!IsExploring.EXPLORING)
                {
                    TeamMemberHouse l_house = p_headOfStack.GetHouseInStack();

                    if (!l_house.HasAvailableSlot())
                    {
                        l_house.RemoveLastFromHouse();
                    }

                    OccupyHouse(l_house);
                }
            }
            else if (p_taskAction is UpgradeBackpackTaskActionConfig l_upgradeBackpackTaskAction)
            {
                // The upgrade itself is wrapped in the callback passed to onCompleteBackpackTask;
                // with no trainer card or no subscriber, nothing changes.
                Card l_trainerCard = p_headOfStack.GetBackpackUpgraderInStack();

                if (l_trainerCard != null)
                {
                    onCompleteBackpackTask?.Invoke(l_trainerCard.CardBehavior.Config, l_trainerCard.transform.position, () => { UIManager.Instance.UpgradeBackpack(l_upgradeBackpackTaskAction.Type, l_upgradeBackpackTaskAction.AmountIncreased); });
                }
            }
            else if (p_taskAction.GetType() == typeof(UnlockAbilityTaskActionConfig))
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();
                CardDataConfig abilityBookCard = null;

                // The ability book is the first card in stack order whose config appears in the
                // task's recipe list; it stays null if none does.
                List<Stackable> stackables = p_headOfStack.GetAllInStack();

                for (int i = 0; i < stackables.Count; i++)
                {
                    if (p_taskAction.recipe.recipe.Contains(stackables[i].Card.CardBehavior.Config))
                    {
                        abilityBookCard = stackables[i].Card.CardBehavior.Config;
                        break;
                    }
                }
                UnlockAbility(l_fighter, ((UnlockAbilityTaskActionConfig)p_taskAction).ability, abilityBookCard);
            }
            else if (p_taskAction.GetType() == typeof(EvolutionTaskActionConfig))
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();
                EvolutionTaskActionConfig llEvolutionTaskActionConfig = p_taskAction as EvolutionTaskActionConfig;
                // The target is the configured evolveTo when the override is set, otherwise the
                // next evolution from the fighter's battle card data.
                BattleCardDataConfig evolveTo = llEvolutionTaskActionConfig.overrideDefaultSolbevioToEvolve ? llEvolutionTaskActionConfig.evolveTo : l_fighter.GetFighterData().cardBehavior.BattleCardDataConfig.NextEvolutionBattleCardData;

                Evolve(l_fighter, evolveTo);

                // Evolve ignores a null fighter, and ConsumeTaskAction runs only after it for a
                // non-null one.
                if (l_fighter != null)
                    l_fighter.ConsumeTaskAction(p_taskAction);
            }
            else if (p_taskAction.GetType() == typeof(HealTaskActionConfig))
            {
                HealTaskActionConfig l_healTaskAction = (HealTaskActionConfig)p_taskAction;

                // HealAllInStack walks every card: unhealable fighters are removed from the stack
                // and the rest are healed. Non-house heals apply the configured status effect
                // before the CanHealFighter check. Because ApplyStatusEffect alone makes that
                // check pass, those fighters are always healed rather than removed.
                if (l_healTaskAction.HealAllInStack)
                {
                    List<Stackable> l_stackables = p_headOfStack.GetAllInStack();

                    for (int i = 0; i < l_stackables.Count; i++)
                    {
                        if (l_healTaskAction.IsHouseHeal)
                        {
                            if (l_stackables[i].Card.Fighter != null)
                            {
                                if (!CanHealFighter(l_stackables[i].Card.Fighter, l_healTaskAction))
                                {
                                    l_stackables[i].RemoveFromMiddleStack(false);
                                }
                                else
                                {
                                    Heal(l_healTaskAction, l_stackables[i].Card.Fighter);
                                }
                            }
                        }
                        else
                        {
                            if (l_stackables[i].Card.Fighter != null)
                            {
                                if (l_healTaskAction.ApplyStatusEffect)
                                {
                                    // This status effect uses its own configured value and
                                    // duration, not the EffectParser bonuses used by status
                                    // actions.
                                    l_stackables[i].Card.Fighter.StatusEffectBehaviour.AddStatusEffect(l_healTaskAction.StatusEffectToApply, l_healTaskAction.StatusEffectToApply.value, l_healTaskAction.StatusEffectToApply.effectDuration);
                                }

                                if (!CanHealFighter(l_stackables[i].Card.Fighter, l_healTaskAction))
                                {
                                    l_stackables[i].RemoveFromMiddleStack(false);
                                }
                                else
                                {
                                    Heal(l_healTaskAction, l_stackables[i].Card.Fighter);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Single-target heal. CanHealFighter accepts any unconscious fighter, so the
                    // second test catches unconscious fighters that this heal may not revive,
                    // unless the head card is tagged Hospital. Both rejections unstack the fighter
                    // instead of healing it.
                    Fighter l_fighter = p_headOfStack.GetFighterInStack();
                    if (l_fighter == null) return;
                    if (!CanHealFighter(l_fighter, l_healTaskAction))
                    {
                        l_fighter.TryUnstack();
                        return;
                    }
                    else if (l_fighter != null && l_fighter.Unconscious && !l_healTaskAction.canReviveUnconscious && !p_headOfStack.CardBehavior.Tag.HasFlag(CardTag.Hospital) && !p_headOfStack.CardBehavior.Tag.HasFlag(CardTag.Hospital))
                    {
                        l_fighter.TryUnstack();
                        return;
                    }
                    Heal(l_healTaskAction, l_fighter);
                }
            }
            else if (p_taskAction.GetType() == typeof(UnlockGreatOdemTotemTaskActionConfig))
            {
                SootManager.Instance.SetOdemTotemCompleted();
            }
            else if (p_taskAction.GetType() == typeof(PurifyTaskActionConfig))
            {
                // Purifies only the first corrupted card in stack order.
                p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.Corrupted)?.Card.Purify();
            }
            else if (p_taskAction.GetType() == typeof(EarnXpTaskActionConfig))
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();
                // EarnXp ignores a null fighter or one that cannot level up, yet ConsumeTaskAction
                // still runs for any non-null fighter.
                EarnXp(l_fighter, ((EarnXpTaskActionConfig)p_taskAction).amount);

                if (l_fighter != null)
                    l_fighter.ConsumeTaskAction(p_taskAction);
            }
            else if (p_taskAction.GetType() == typeof(StatusEffectTaskActionConfig))
            {
                // Targets the first card whose fighter has a status-effect behaviour; when there
                // is none, the null-conditional calls below do nothing.
                Card l_card = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.Fighter?.StatusEffectBehaviour != null)?.Card;

                l_statusTaskAction = p_taskAction as StatusEffectTaskActionConfig;

                if (l_statusTaskAction != null)
                {
                    // ADD uses the bonus value and duration that EffectParser computes for this
                    // fighter; any other operation removes each listed effect type.
                    if (l_statusTaskAction.statusEffectOperation == StatusEffectTaskActionConfig.StatusEffectOperation.ADD)
                    {
                        for (int i = 0; i < l_statusTaskAction.statusEffect.Count; i++)
                        {
                            l_card?.Fighter?.StatusEffectBehaviour?.AddStatusEffect(l_statusTaskAction.statusEffect[i], EffectParser.GetStatusBonusValue(l_statusTaskAction.statusEffect[i], l_card.Fighter), EffectParser.GetStatusBonusTime(l_statusTaskAction.statusEffect[i], l_card.Fighter));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < l_statusTaskAction.statusEffectType.Count; i++)
                        {
                            l_card?.Fighter?.StatusEffectBehaviour?.RemoveStatusEffect(l_statusTaskAction.statusEffectType[i]);
                        }
                    }
                }
            }
            else if (p_taskAction.GetType() == typeof(RouteTaskActionConfig))
            {
                // Matches the first Route or AutomaticTerrainIncrease card, the same tags
                // ExecutePreConditions accepts.
                Card l_card = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.CardBehavior.Tag.HasFlag(CardTag.Route) || s.Card.CardBehavior.Tag.HasFlag(CardTag.AutomaticTerrainIncrease))?.Card;

                if (l_card != null && l_card.CardBehavior.Config != null)
                {
                    CompleteRouteTask(l_card.CardBehavior.Config, l_card.transform.position);
                }
            }
            else if (p_taskAction is UpgradeEquipmentTaskActionConfig)
            {
                // Upgrades the first Equipment-tagged card; CanExecuteTask checked that a next
                // level exists.
                Card l_card = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.CardBehavior.Tag.HasFlag(CardTag.Equipment))?.Card;
                if (l_card != null && l_card.CardBehavior.Config != null)
                {
                    l_card.Equipment.UpgradeLevel();
                }
            }
            else if (p_taskAction is FoilMakerTaskActionConfig l_foilMakerTaskAction)
            {
                FoilMaker(p_headOfStack, p_recipeConfig, l_foilMakerTaskAction);
            }
            else if (p_taskAction is ResetColdTaskActionConfig l_resetColdTaskAction)
            {
                Solbevio.Combat.Fighter l_fighter = p_headOfStack.GetFighterInStack();
                if (l_fighter != null)
                {
                    ResetCold(l_fighter);
                }
                else
                {
                    Card trainerCard = p_headOfStack.GetTrainerInStack()?.Card;
                    if (trainerCard != null)
                    {
                        ResetCold(trainerCard);
                    }
                }
            }
            else if (p_taskAction is DecreaseHeatTaskActionConfig l_decreaseHeatTaskAction)
            {
                Fighter l_fighter = p_headOfStack.GetFighterInStack();

                if (l_fighter != null)
                    DecreaseHeat(l_decreaseHeatTaskAction.ResetHeat, l_decreaseHeatTaskAction.HeatDecreaseAmount, l_fighter);
            }
            else if (p_taskAction is StopRaisingRockSlideTaskActionConfig l_stopRaisingRockSlideTaskAction)
            {
                // When the stack has no RockSlide card, null is passed on to the manager.
                Card l_card = p_headOfStack.GetAllInStack().FirstOrDefault(s => s.Card.CardBehavior.Tag.HasFlag(CardTag.RockSlide))?.Card;
                StopRaisingRockSlide(l_card);
            }
            else if (p_taskAction is BreedingTaskActionConfig)
            {
                // The breeding and trader branches cast the recipe directly, so these actions must
                // be paired with BreedingRecipeConfig and TraderRecipeConfig respectively.
                Breeding((BreedingRecipeConfig)p_recipeConfig, p_headOfStack);
            }
            else if (p_taskAction is TraderTaskActionConfig)
            {
                Trader((TraderRecipeConfig)p_recipeConfig, p_headOfStack);
            }
            else if (p_taskAction is IncubatorTaskActionConfig l_incubatorTaskAction)
            {
                Incubator(p_headOfStack, l_incubatorTaskAction);
            }
            else if (p_taskAction is PermanentAttributeTaskActionConfig l_permanentAttributeTaskAction)
            {
                Solbevio.Combat.Fighter l_fighter = p_headOfStack.GetFighterInStack();
                if (l_fighter != null)
                {
                    l_fighter.CombatGraphics.LevelUpPopUp(l_permanentAttributeTaskAction.Attributes, false, true);
                    // The modifier key joins the action's name with the time since level load, so
                    // applications at different times get separate keys and add up.
                    l_fighter.AddAttributesModifier($"{l_permanentAttributeTaskAction.name}+{Time.timeSinceLevelLoad}", l_permanentAttributeTaskAction.Attributes);
                }
                else
                {
                    // Without a fighter, only an action that raises taskSpeed applies, and it goes
                    // to the trainer in the stack.
                    if (l_permanentAttributeTaskAction.Attributes.taskSpeed > 0)
                    {
                        Trainer trainer = p_headOfStack.GetTrainerInStack();
                        if (trainer != null)
                        {
                            trainer.Card.Graphics.PlayTaskSpeedAttributePopUp(l_permanentAttributeTaskAction.Attributes);
                            trainer.AddAttributesModifier($"{l_permanentAttributeTaskAction.name}+{Time.timeSinceLevelLoad}", l_permanentAttributeTaskAction.Attributes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether healing would do anything. An unconscious fighter always qualifies;
        /// otherwise missing health, a status effect to apply, or soot to remove qualifies.
        /// Example: 100 of 100 health, no status effect, and soot removal set but no soot gives
        /// false; 80 of 100 gives true.
        /// </summary>
        private bool CanHealFighter(Solbevio.Combat.Fighter p_fighter, HealTaskActionConfig p_taskAction)
        {
            if (p_fighter == null) return false;

            if (p_fighter.State.HasFlag(SolbevioState.Unconscious)) return true;

            bool l_isFullHealth = p_fighter.CurrentHealth >= p_fighter.CurrentMaxHealth;

            bool l_applyStatusEffect = p_taskAction.ApplyStatusEffect;
            bool l_removeSootEffect = p_taskAction.removeSootEffect;
            bool hasSootEffect = p_fighter.StatusEffectBehaviour.HasSootEffect();

            return !l_isFullHealth || l_applyStatusEffect || (l_removeSootEffect && hasSootEffect);
        }

        /// <summary>
        /// The two ResetCold overloads route either to the trainer card's handler or to the
        /// fighter.
        /// </summary>
        private void ResetCold(Card p_trainerCard)
        {
            p_trainerCard.HandleResetCold();
        }

        private void ResetCold(Solbevio.Combat.Fighter p_fighter)
        {
            p_fighter.ResetCold();
        }

        /// <summary>
        /// Either calls ResetHeat and ignores p_decreaseAmount, or passes the amount to the
        /// fighter's DecreaseHeat.
        /// </summary>
        private void DecreaseHeat(bool p_resetHeat, float p_decreaseAmount, Solbevio.Combat.Fighter p_fighter)
        {
            if (p_resetHeat)
            {
                p_fighter.ResetHeat();
            }
            else
            {
                p_fighter.DecreaseHeat(p_decreaseAmount);
            }
        }

        private void StopRaisingRockSlide(Card p_card)
        {
            RouteMechanicsManager.Instance.StopOneRockSlideCardIncrease(p_card);
        }

        /// <summary>
        /// Sets the failure counter back to zero; nothing else lowers it.
        /// </summary>
        public void ResetPriority()
        {
            m_currentPriority = 0;
        }

        /// <summary>
        /// Moves the first Solbevio-tagged card in the house's stack into the house; First throws
        /// if there is no such card. It returns false and changes nothing when that card already
        /// owns this house. Otherwise the card leaves the first team house that lists it as owner,
        /// is recorded as captured in the Stackpedia with its rarity, and populates this house.
        /// </summary>
        private bool OccupyHouse(TeamMemberHouse p_house)
        {
            Card solbevioCardToStore = p_house.House.Stackable.GetAllInStack().First(s => s.CardBehavior.Tag.HasFlag(CardTag.Solbevio)).Card;

            //If the card is in its own house we don't do anything
            if(solbevioCardToStore != null && p_house.Owners.Contains(solbevioCardToStore))
            {
                return false;
            }

            TeamMemberHouse l_teamMemberHouseToRemove = TeamManager.Instance.Houses.FirstOrDefault(h => h.Owners.Contains(solbevioCardToStore));

            if (l_teamMemberHouseToRemove != null)
            {
                l_teamMemberHouseToRemove.RemoveFromHouse(solbevioCardToStore);
            }

            UIManager.Instance.Stackpedia.CapturedSolbevio(solbevioCardToStore.CardBehavior.Config as BattleCardDataConfig, solbevioCardToStore.Rarity, false);

            p_house.Populate(solbevioCardToStore);

            return true;
        }

        private void UnlockAbility(Solbevio.Combat.Fighter p_fighter, AbilityConfig p_ability, CardDataConfig p_abilityBookCard)
        {
            p_fighter.TryUnlockAbilityByItem(p_ability, p_abilityBookCard);
        }

        /// <summary>
        /// Does nothing for a null fighter.
        /// </summary>
        private void Evolve(Solbevio.Combat.Fighter p_fighter, BattleCardDataConfig p_evolveTo)
        {
            if (p_fighter != null)
                p_fighter.EvolveByItem(p_evolveTo);
        }

        /// <summary>
        /// Heals by the configured amount, passing on the soot-removal flag, then consumes the task
        /// action from the fighter.
        /// </summary>
        private void Heal(HealTaskActionConfig p_taskAction, Solbevio.Combat.Fighter p_fighter)
        {
            if (p_fighter == null) return;

            p_fighter.Heal(p_taskAction.amount, PopUpType.HEAL_GENERAL, true, p_taskAction.removeSootEffect);

            p_fighter.ConsumeTaskAction(p_taskAction);
        }

        /// <summary>
        /// Checks CanLevelUp(false), while CanExecuteTask checked CanLevelUp(true).
        /// </summary>
        private void EarnXp(Solbevio.Combat.Fighter p_fighter, int p_amount)
        {
            if (p_fighter != null && p_fighter.CanLevelUp(false))
            {
                p_fighter.EarnXp(p_amount);
            }
        }

        /// <summary>
        /// Merges repeated copies of one card into a single card of new rarity. It rebuilds the
        /// stack's card and config lists and asks the recipe which config to use. It then takes
        /// matching cards in stack order until cardsCountToTriggerRecipe of them are gathered.
        /// Rarity and base attributes for the result come from the task action; one card is kept
        /// and upgraded, and the others are despawned.
        /// </summary>
        private void FoilMaker(Stackable p_headOfStack, RecipeConfig p_recipeConfig, FoilMakerTaskActionConfig p_taskAction)
        {
            RepeatedCardRecipeConfig l_repeatedRecipeConfig = p_recipeConfig as RepeatedCardRecipeConfig;

            if (l_repeatedRecipeConfig == null)
                return;

            l_cards.Clear();
            l_cardConfigs.Clear();
            l_cardsToBeUsed.Clear();
            l_cardsToBeUsedRarity.Clear();
            l_cardsToBeUsedAttributes.Clear();

            l_stack = p_headOfStack.GetAllInStack();
            for (int i = 0; i < l_stack.Count; i++)
            {
                l_cards.Add(l_stack[i].Card);
                l_cardConfigs.Add(l_stack[i].Card.CardBehavior.Config);
            }
            // GetCardConfigToUse picks which repeated config the recipe consumes; null ends the
            // method with no changes.
            CardDataConfig l_cardSaved = l_repeatedRecipeConfig.GetCardConfigToUse(l_cardConfigs);
            if (l_cardSaved == null)
                return;
            int counter = 0;
            for (int i = 0; i < l_cards.Count; i++)
            {
                if (l_cards[i].CardBehavior.Config == l_cardSaved)
                {
                    l_cardsToBeUsed.Add(l_cards[i]);
                    l_cardsToBeUsedRarity.Add(l_cards[i].Rarity);
                    // A non-fighter card adds a null attributes entry, which keeps the list
                    // aligned with l_cardsToBeUsedRarity.
                    l_cardsToBeUsedAttributes.Add(l_cards[i].Fighter?.BaseAttributes);
                    counter++;

                    // Stops at the recipe's count, so extra copies stay untouched. Example: a
                    // count of 3 with four copies stacked uses the first three.
                    if (counter >= l_repeatedRecipeConfig.cardsCountToTriggerRecipe)
                        break;
                }
            }
            // Rarity and attributes are derived only from the consumed cards, one value per card.
            CardRarity l_generatedCardRarity = p_taskAction.GetGeneratedCardRarity(l_cardsToBeUsedRarity);
            Attributes l_generatedAttributes = p_taskAction.GetGeneratedCardBaseAttribute(l_cardsToBeUsedAttributes);

            // The kept card defaults to the last gathered one and is replaced by any gathered
            // fighter of strictly higher level. Example: levels 7, 2, 4 keep the level 7 card;
            // levels 3, 5, 5 keep the last card, since a tie does not replace it.
            Card l_lastCard = l_cardsToBeUsed[l_cardsToBeUsed.Count - 1];
            if (l_lastCard.Fighter != null)
            {
                for (int i = 0; i < l_cardsToBeUsed.Count; i++)
                {
                    if (l_cardsToBeUsed[i].Fighter != null && l_cardsToBeUsed[i].Fighter.Level > l_lastCard.Fighter.Level)
                    {
                        l_lastCard = l_cardsToBeUsed[i];
                    }
                }
            }

            // Dropped from the consumed list before the despawn loop so it survives; it is then
            // lifted out of the stack.
            l_cardsToBeUsed.Remove(l_lastCard);
            l_lastCard.ChangeCardRarity(l_generatedCardRarity, l_generatedAttributes);

            // A fighter that is not usable after the change gets the grey card base.
            if (!l_lastCard.Usable && l_lastCard.Fighter != null)
            {
                l_lastCard.Graphics.ChangeCardBaseToGrey();
            }

            l_lastCard.Stackable.RemoveFromStack(true);

            for (int i = 0; i < l_cardsToBeUsed.Count; i++)
            {
                l_cardsToBeUsed[i].Despawn(null, true);
            }

            if (l_lastCard.Fighter != null)
            {
                OnCreateFoilSolbevio?.Invoke();
            }
        }

        /// <summary>
        /// Finds the first pair of cards in the stack that share a config, builds an egg from them
        /// and clears the stack. With no such pair the egg config stays null, and nothing is
        /// created or detached.
        /// </summary>
        private void Breeding(BreedingRecipeConfig p_recipeConfig, Stackable p_head)
        {
            List<Stackable> l_stack = p_head.GetAllInStack();
            bool l_findParents = false;

            l_eggConfig = null;

            l_eggPassiveAbilities.Clear();
            l_eggActiveAbilities.Clear();

            l_parents.Clear();

            // For each card in stack order, looks for a later card with the same config, and the
            // first match ends the search. Example: configs A, B, A, B pair the two A cards.
            for (int i = 0; i < l_stack.Count - 1; i++)
            {
                Card l_card = l_stack[i].Card;

                for (int j = i + 1; j < l_stack.Count; j++)
                {
                    if (l_stack[j].Card.CardBehavior.Config == l_card.CardBehavior.Config)
                    {
                        l_findParents = true;
                        l_parents.Add(l_card);
                        l_parents.Add(l_stack[j].Card);

                        break;
                    }
                }
                if (l_findParents)
                    break;
            }

            for (int i = 0; i < l_parents.Count; i++)
            {
                // Parent configs are cast to BattleCardDataConfig. The egg takes the first
                // evolution stage of an evolved parent, else the parent's own config. Both parents
                // share one config, so either parent yields the same egg config.
                l_breedCardConfig = (BattleCardDataConfig)l_parents[i].CardBehavior.Config;

                if (l_breedCardConfig != null && l_breedCardConfig.IsEvolution)
                {
                    l_eggConfig = l_breedCardConfig.FirstEvolutionBattleCardData;
                }

                if (l_eggConfig == null)
                {
                    l_eggConfig = l_parents[i].CardBehavior.Config;
                }

                // The equipped active and passive abilities of both parents are merged without
                // duplicates, in first-seen order.
                for (int j = 0; j < l_parents[i].AbilityBehaviour.EquippedActiveAbilities.Count; j++)
                {
                    if (!l_eggActiveAbilities.Contains(l_parents[i].AbilityBehaviour.EquippedActiveAbilities[j].ability))
                    {
                        l_eggActiveAbilities.Add(l_parents[i].AbilityBehaviour.EquippedActiveAbilities[j].ability);
                    }
                }

                for (int k = 0; k < l_parents[i].AbilityBehaviour.EquippedPassiveAbilities.Count; k++)
                {
                    if (!l_eggPassiveAbilities.Contains(l_parents[i].AbilityBehaviour.EquippedPassiveAbilities[k].ability))
                    {
                        l_eggPassiveAbilities.Add(l_parents[i].AbilityBehaviour.EquippedPassiveAbilities[k].ability);
                    }
                }
            }

            if (l_eggConfig != null)
            {
                Card.EggStats l_eggStats = new Card.EggStats
                {
                    CardDataConfig = l_eggConfig,
                    PassiveAbilities = new List<AbilityConfig>(l_eggPassiveAbilities),
                    ActiveAbilities = new List<AbilityConfig>(l_eggActiveAbilities)
                };
                // The egg for the species' element is created next frame at the head's position
                // and carries copies of the ability lists.
                CardCreator.Instance.CreateInNextFrame(p_recipeConfig.GetEgg(l_eggConfig.Element), true, p_head.transform.position, p_eggStats: l_eggStats);

                // Every card in the stack is detached, from the last index down to the first.
                for (int i = l_stack.Count - 1; i >= 0; i--)
                {
                    l_stack[i].Detach(true);
                }

                OnBreed?.Invoke();
            }
        }

        /// <summary>
        /// Finds the first card with a trader component and asks it to give an offer.
        /// </summary>
        private void Trader(TraderRecipeConfig p_recipe, Stackable p_head)
        {
            l_cardsTrader = p_head.GetAllInStack();
            for (int i = 0; i < l_cardsTrader.Count; i++)
            {
                if (l_cardsTrader[i].Card.TraderComponent != null)
                {
                    l_trader = l_cardsTrader[i].Card.TraderComponent;
                    break;
                }
            }

            if (l_trader != null)
            {
                l_trader.GiveOffer();
            }
        }

        /// <summary>
        /// Hatches the first Egg-tagged card in the stack. It creates the card stored in the egg's
        /// EggStats at the egg's position and unlocks abilities drawn from the egg's lists on it.
        /// It also rolls a rarity variation from the action's chances, then despawns the egg. An
        /// egg without a stored config is despawned and nothing is created.
        /// </summary>
        private void Incubator(Stackable p_head, IncubatorTaskActionConfig p_taskAction)
        {
            List<Stackable> stack = p_head.GetAllInStack();
            Card eggCard = null;

            for (int i = 0; i < stack.Count; i++)
            {
                if (stack[i].Card.CardBehavior.Config.Tag.HasFlag(CardTag.Egg))
                {
                    eggCard = stack[i].Card;
                    break;
                }
            }

            if (eggCard == null)
                return;

            if (eggCard.EggStatsValue.CardDataConfig == null)
            {
                Debug.LogError($"[Incubator] Egg {eggCard.CardBehavior.Config.name} has no EggStats, nothing to hatch");
                eggCard.Despawn(null, true);
                return;
            }

            // --- Abilities (up to two of each kind, picked from the egg) ---
            List<AbilityConfig> abilitiesToUnlock = new List<AbilityConfig>();

            if (eggCard.EggStatsValue.PassiveAbilities != null)
            {
                // Each draw picks uniformly from the whole list, since Random.Range excludes its
                // upper bound, so the same ability can be drawn twice; an empty list adds nothing.
                for (int passiveAbilityIndex = 0; passiveAbilityIndex < 2; passiveAbilityIndex++)
                {
                    if (eggCard.EggStatsValue.PassiveAbilities.Count == 0)
                        break;

                    abilitiesToUnlock.Add(eggCard.EggStatsValue.PassiveAbilities[UnityEngine.Random.Range(0, eggCard.EggStatsValue.PassiveAbilities.Count)]);
                }
            }

            if (eggCard.EggStatsValue.ActiveAbilities != null)
            {
                for (int activeAbilityIndex = 0; activeAbilityIndex < 2; activeAbilityIndex++)
                {
                    if (eggCard.EggStatsValue.ActiveAbilities.Count == 0)
                        break;

                    abilitiesToUnlock.Add(eggCard.EggStatsValue.ActiveAbilities[UnityEngine.Random.Range(0, eggCard.EggStatsValue.ActiveAbilities.Count)]);
                }
            }

            // --- Visual variation (roll per incubator) ---
            CardRarity variation = CardRarity.NORMAL;

            // Tried in the order golden, shiny, foil, each with its own random number, and the
            // first success wins. Example: golden 0.1 and shiny 0.2 give shiny with probability
            // 0.9 × 0.2 = 0.18.
            if (p_taskAction.GoldenChance > 0 && UnityEngine.Random.Range(0f, 1f) <= p_taskAction.GoldenChance)
            {
                variation = CardRarity.GOLDEN;
            }
            else if (p_taskAction.ShinyChance > 0 && UnityEngine.Random.Range(0f, 1f) <= p_taskAction.ShinyChance)
            {
                variation = CardRarity.SHINY;
            }
            else if (p_taskAction.FoilChance > 0 && UnityEngine.Random.Range(0f, 1f) <= p_taskAction.FoilChance)
            {
                variation = CardRarity.FOIL;
            }

            // Foil and shiny results are passed to Create as force flags.
            Card toStack = CardCreator.Instance.Create(
                eggCard.EggStatsValue.CardDataConfig,
                p_creatorPosition: eggCard.transform.position,
                p_forceFoil: variation == CardRarity.FOIL,
                p_forceShiny: variation == CardRarity.SHINY);

            for (int i = 0; i < abilitiesToUnlock.Count; i++)
            {
                // Abilities are unlocked on the new card in draw order, duplicates included.
                toStack.AbilityBehaviour.UnlockAbility(abilitiesToUnlock[i], false, null);
            }

            eggCard.Despawn(null, true);
        }

        /// <summary>
        /// For automatic-terrain cards, calls AddSootTotem with -1 before notifying subscribers;
        /// Execute calls this for route actions.
        /// </summary>
        public void CompleteRouteTask(CardDataConfig p_cardDataConfig, Vector3 p_position)
        {
            if (p_cardDataConfig.Tag.HasFlag(CardTag.AutomaticTerrainIncrease))
            {
                SootManager.Instance.AddSootTotem(-1);
            }

            onCompleteRouteTask?.Invoke(p_cardDataConfig, p_position);
        }
    }
}
