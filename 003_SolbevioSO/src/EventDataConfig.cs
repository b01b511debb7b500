/*
 * Defines one event asset: the routes it can appear on, a time limit, and a type that decides
 * which extra fields the inspector shows through NaughtyAttributes ShowIf.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Event_", menuName = "ScriptableObjects/Events/Event Data Config")]
    public class EventDataConfig : ScriptableObject
    {
        public enum EventType { FoilChance, ShinyChance, TrainerBattle, Delivery, GoldenChance, Solbevio, Chest }

        public List<RouteDataConfig> m_possibleRoutes = new List<RouteDataConfig>();
        public float m_timeLimit = 0;
        public EventType m_type = EventType.FoilChance;

        /// <summary>
        /// True for the three chance types. Only ShowIf reads it, so m_chance appears for
        /// FoilChance, ShinyChance or GoldenChance.
        /// </summary>
        private bool IsFoilShinyGolden => m_type == EventType.FoilChance
            || m_type == EventType.ShinyChance
            || m_type == EventType.GoldenChance;

        [ShowIf(nameof(IsFoilShinyGolden))]
        [Range(0f, 1f)][Header("This value is added to the route final foil/shiny/golden chance")]
        public float m_chance = 0;

        [ShowIf("m_type", EventType.TrainerBattle)]
        public CardDataConfig m_trainerCard = default;

        /// <summary>
        /// Delivery events show both a trader card and a trader recipe. Fields hidden by ShowIf
        /// still keep any serialized value.
        /// </summary>
        [ShowIf("m_type", EventType.Delivery)]
        public CardDataConfig m_traderCard = default;

        [ShowIf("m_type", EventType.Delivery)]
        public RecipeConfig m_traderRecipeConfig = default;
    }
}
