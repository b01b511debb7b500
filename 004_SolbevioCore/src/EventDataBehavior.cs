/*
 * Runs one exploration event. CreateEvent stores its config and optional exploration point, then
 * CreateInitialCardConfig spawns the event's card and listens for the matching outcome. A trainer
 * battle waits for that trainer config to be defeated, a delivery waits for the trader recipe's
 * task to complete, and a Solbevio event waits for the spawned card's fighter to be captured. Any
 * of these outcomes asks the exploration point to end the event, and each listener is removed when
 * the spawned card despawns. The rarity helpers expose the config's chance only for the matching
 * event type.
 */
using System.Collections.Generic;
using System.Linq;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Core
{
    public class EventDataBehavior
    {
        public EventDataConfig Config => m_config;

        /// <summary>
        /// Empty when the event was created without an exploration point.
        /// </summary>
        public string RouteName => m_explorationPoint == null ? "" : m_explorationPoint.RouteData.FormatedRouteName;

        public int TimeLeft { get; set; }
        
        /// <summary>
        /// Null until CreateEvent runs, and every other member reads it, so CreateEvent must be
        /// called first.
        /// </summary>
        private EventDataConfig m_config;
        private ExplorationPointBehaviour m_explorationPoint;

        /// <summary>
        /// Reused between calls; GetSolbevioCardOnRoute clears this pool before each build.
        /// </summary>
        private Dictionary<CardDataConfig, int> l_possibleCards = new Dictionary<CardDataConfig, int>();
        private Dictionary<CardDataConfig, int> l_recipesResults = new Dictionary<CardDataConfig, int>();
        private CardDataConfig l_eventCard;
        private int l_level;
        private Card l_newCard;
        private (CardDataConfig, int) l_solbevioCard;
        private CardDataConfig l_card;
        
        public void CreateEvent(EventDataConfig p_event, ExplorationPointBehaviour p_point = null)
        {
            m_config = p_event;
            m_explorationPoint = p_point;
        }

        public bool ForceSolbevioAsFoil() => m_config.m_type == EventDataConfig.EventType.FoilChance;
        public bool ForceSolbevioAsShiny() => m_config.m_type == EventDataConfig.EventType.ShinyChance;
        public bool ForceSolbevioAsGolden() => m_config.m_type == EventDataConfig.EventType.GoldenChance;

        /// <summary>
        /// For example, a ShinyChance event with m_chance 0.3 gives 0.3 from ShinyChance() and 0
        /// from FoilChance() and GoldenChance().
        /// </summary>
        public float FoilChance() => m_config.m_type == EventDataConfig.EventType.FoilChance ? m_config.m_chance : 0;
        public float ShinyChance() => m_config.m_type == EventDataConfig.EventType.ShinyChance ? m_config.m_chance : 0;
        public float GoldenChance() => m_config.m_type == EventDataConfig.EventType.GoldenChance ? m_config.m_chance : 0;

        public void CreateInitialCardConfig(Vector3 p_position)
        {
            // Reset so that trainer and delivery cards spawn at level 0 rather than at a level
            // left over from an earlier Solbevio roll.
            l_level = 0;
            switch (m_config.m_type)
            {
                case EventDataConfig.EventType.TrainerBattle:
                    l_eventCard = m_config.m_trainerCard;
                    break;
                case EventDataConfig.EventType.Delivery:
                    l_eventCard = m_config.m_traderCard;
                    break;
                case EventDataConfig.EventType.Solbevio:
                    l_solbevioCard = GetSolbevioCardOnRoute();
                    l_eventCard = l_solbevioCard.Item1;
                    l_level = l_solbevioCard.Item2;
                    break;
                default:
                    l_eventCard = null;
                    break;
            }

            // An Unknown type, or a route with no eligible Solbevio, spawns nothing and subscribes
            // to nothing.
            if (l_eventCard != null)
            {
                // Each call spawns another card and adds another subscription below.
                l_newCard = Singleton<CardCreator>.Instance.Create(l_eventCard, null, false, p_position, 0f, maxOffset: 2, levelThatEvolved: l_level, p_forceNormal: true);
                l_newCard.Graphics.SetEventWarning(true);

                switch (m_config.m_type)
                {
                    case EventDataConfig.EventType.TrainerBattle:
                        Trainer.onTrainerDefeated += VerifyEventTrainerDefeated;
                        // Trainer.onTrainerDefeated is static, so the handler has to be detached
                        // when the card despawns or it would keep reacting to later defeats.
                        l_newCard.onDespawn += UnsubscribeTrainerEvent;
                        break;
                    case EventDataConfig.EventType.Delivery:
                        Singleton<CardTaskManager>.Instance.OnCompleteTask += VerifyEventDeliveryCompleted;
                        l_newCard.onDespawn += UnsubscribeDeliveryEvent;
                        break;
                    case EventDataConfig.EventType.Solbevio:
                        // The handler is attached to this card's own fighter, so any capture it
                        // receives belongs to this event and needs no further check.
                        l_newCard.Fighter.OnCaptured += EventFighterCaptured;
                        l_newCard.onDespawn += UnsubscribeCaptureEvent;
                        break;
                    default:
                        l_eventCard = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the pool of Solbevio for this route and picks one uniformly. Requires an
        /// exploration point with route data.
        /// </summary>
        private (CardDataConfig, int) GetSolbevioCardOnRoute()
        {
            l_possibleCards.Clear();
            for (int x = 0; x < m_explorationPoint.RouteData.initialPacks.Length; x++)
            {
                for (int y = 0; y < m_explorationPoint.RouteData.initialPacks[x].packCards.Length; y++)
                {
                    if (!(m_explorationPoint.RouteData.initialPacks[x].packCards[y].rewardData is CardDataConfig))
                    {
                        continue;
                    }

                    l_card = m_explorationPoint.RouteData.initialPacks[x].packCards[y].rewardData as CardDataConfig;
                    // The first occurrence wins: a card listed in several packs keeps the level
                    // rolled for the first pack that lists it.
                    if (l_card != null && l_card.Tag.HasFlag(CardTag.Solbevio))
                    {
                        if (l_possibleCards.ContainsKey(l_card))
                        {
                            continue;
                        }

                        l_possibleCards.Add(l_card, m_explorationPoint.RouteData.initialPacks[x].packCards[y].levelRange.RandomizeInt());
                    }

                    // Tall grass adds the Solbevio its recipes can yield, with the level the task
                    // manager reports for each.
                    if (l_card != null && l_card.IsTallGrass)
                    {
                        l_recipesResults = Singleton<CardTaskManager>.Instance.GetRecipesResultsSolbeviosLevel(l_card);
                        foreach (KeyValuePair<CardDataConfig, int> l_recipe in l_recipesResults)
                        {
                            if (l_recipe.Key == null)
                            {
                                continue;
                            }

                            if (!l_recipe.Key.Tag.HasFlag(CardTag.Solbevio))
                            {
                                continue;
                            }

                            if (l_possibleCards.ContainsKey(l_recipe.Key))
                            {
                                continue;
                            }

                            l_possibleCards.Add(l_recipe.Key, l_recipe.Value);
                        }
                    }
                }
            }

            if (l_possibleCards.Count == 0)
            {
                return (null, 0);
            }

            // The int overload of Random.Range excludes the maximum, so with 3 entries it yields
            // 0, 1 or 2. Each distinct card then has a one-in-three chance, however many packs
            // list it.
            int l_rand = Random.Range(0, l_possibleCards.Count);
            var l_result = l_possibleCards.ElementAt(l_rand);
            return (l_result.Key, l_result.Value);
        }

        private void VerifyEventTrainerDefeated(Trainer p_trainer)
        {
            // This compares configs, not instances, so defeating any trainer card with this config
            // completes the event.
            if (p_trainer.Card.CardBehavior.Config == m_config.m_trainerCard)
            {
                EventCardCompleted();
            }
        }

        private void UnsubscribeTrainerEvent(Card p_card, bool __)
        {
            Trainer.onTrainerDefeated -= VerifyEventTrainerDefeated;
        }

        private void EventFighterCaptured(Fighter p_fighter)
        {
            EventCardCompleted();
        }

        private void UnsubscribeCaptureEvent(Card p_card, bool __)
        {
            // If the card has no fighter at despawn, there is nothing to detach.
            if (p_card.Fighter == null)
            {
                return;
            }

            p_card.Fighter.OnCaptured -= EventFighterCaptured;
        }

        private void VerifyEventDeliveryCompleted(RecipeConfig p_recipeConfig, TaskActionConfig p_taskActionConfig)
        {
            // Any completed task that uses the trader recipe counts, whichever card performed it.
            if (m_config.m_traderRecipeConfig == p_recipeConfig)
            {
                EventCardCompleted();
            }
        }

        private void UnsubscribeDeliveryEvent(Card p_card, bool __)
        {
            Singleton<CardTaskManager>.Instance.OnCompleteTask -= VerifyEventDeliveryCompleted;
        }

        private void EventCardCompleted()
        {
            // Dereferences the exploration point, so completing any event type requires that
            // CreateEvent was given one.
            m_explorationPoint.TryToEndEvent(true);
        }
    }
}
