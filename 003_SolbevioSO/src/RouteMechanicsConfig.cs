/*
 * Gathers the route mechanics settings into one asset, grouped by inspector headers for rock
 * slide, desert heat, snow cold, island and thunder. Each group lists the routes it applies to,
 * plus its thresholds, per-second rates, ranges and affected cards. Most values are read-only
 * properties set in the inspector. The island lists are public fields that other code can also
 * replace. Two small serializable structs pair cards: one maps a card to the card it turns into,
 * and the other pairs a trainer with a crew member.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Contains mechanic related configs, specialized in route so far
    /// </summary>
    [CreateAssetMenu(fileName = "CFG_Route_Mechanics", menuName = "ScriptableObjects/RouteMechanics/General Config")]
    public class RouteMechanicsConfig : ScriptableObject
    {
        //Rock Slide
        [field: Header("Rock Slide")]
        [field: SerializeField]
        public float RockSlidePointsToActivate { get; private set; } = 100;
        [field: SerializeField]
        public List<RouteDataConfig> RoutesWithRockSlide { get; private set; }
        [field: SerializeField]
        public List<CardDataConfig> CardsToIncreaseRockSlide { get; private set; }
        /// <summary>
        /// Points added per card draw; at the default 5, twenty draws add up to the default
        /// activation threshold of 100.
        /// </summary>
        [field: SerializeField]
        public float RockSlideDrawCardPointsIncrement { get; private set; } = 5;
        [field: SerializeField]
        public float RockSlideDefeatTrainerPointsDecrement { get; private set; } = 10f;
        [field: SerializeField]
        public float RockSlideCardIncrementBySecond { get; private set; } = 1f;


        //Desert Heat
        [field: Header("Desert Heat")]
        [field: SerializeField]
        public List<RouteDataConfig> RoutesWithDesertHeat { get; private set; }
        /// <summary>
        /// Heat cap, 100 by default; the night decrease and the increments below are rates per
        /// second.
        /// </summary>
        [field: SerializeField]
        public float HeatMaxValue { get; private set; } = 100;
        [field: SerializeField]
        public float HeatDecreaseBySecondAtNight { get; private set; } = 1f;
        [field: SerializeField]
        public float DefaultDesertHeatIncrementBySecond { get; private set; } = 1f;
        /// <summary>
        /// Water and fire Solbevio get their own heat rates instead of the default one; the
        /// defaults are all 1 until tuned.
        /// </summary>
        [field: SerializeField]
        public float WaterSolbevioDesertHeatIncrementBySecond { get; private set; } = 1f;
        [field: SerializeField]
        public float FireSolbevioDesertHeatIncrementBySecond { get; private set; } = 1f;
        [field: SerializeField]
        public StatusEffectConfig BurnStatusEffect { get; private set; }

        [field: Header("Snow Cold")]
        [field: SerializeField]
        public List<RouteDataConfig> RoutesWithSnowCold { get; private set; } = new List<RouteDataConfig>();

        /// <summary>
        /// Cold cap; at the default rate of 1 per second, rising from 0 to the default 100 takes
        /// 100 seconds.
        /// </summary>
        [field: SerializeField]
        public float ColdMaxValue { get; private set; } = 100;

        [field: SerializeField]
        public int AmountOfClicksToUnfreeze { get; private set; } = 3;

        /// <summary>
        /// Min keeps this at or above 0, and NaughtyAttributes MaxValue flags values over 1; the
        /// default 0.25 is a quarter of normal task speed.
        /// </summary>
        [field: SerializeField, Min(0), MaxValue(1)]
        public float PercentageOfTaskSpeedWhenInCold { get; private set; } = 0.25f;

        /// <summary>
        /// Held to the same 0 to 1 limits as the task speed fraction, 0.25 by default.
        /// </summary>
        [field: SerializeField, Min(0), MaxValue(1)]
        public float PercentageOfColdAfterClickUnfreeze { get; private set; } = 0.25f;

        [field: SerializeField]
        public float ColdIncreaseBySecond { get; private set; } = 1f;

        [field: SerializeField]
        public float ColdDecreaseBySecondWhenNearFire { get; private set; } = 1f;

        /// <summary>
        /// Card fire and fire Solbevio use separate ranges, so a fire Solbevio warms from further
        /// away by default (15 against 10).
        /// </summary>
        [field: SerializeField]
        public float RangeToConsiderNearCardFire { get; private set; } = 10f;

        [field: SerializeField]
        public float RangeToConsiderNearFireSolbevio { get; private set; } = 15f;

        /// <summary>
        /// A plain public field, so Header applies to it directly rather than through a field:
        /// target on a backing field.
        /// </summary>
        [Header("Island")]
        public List<RouteDataConfig> IslandRoutes = new List<RouteDataConfig>();

        public List<CrewMember> IslandCrewMembers = new List<CrewMember>();

        [field: Header("Thunder")]
        [field: SerializeField]
        public List<RouteDataConfig> RoutesWithThunder { get; private set; } = new List<RouteDataConfig>();


        [field: SerializeField]
        public float ThunderAttractionCardsRange { get; private set; } = 5;

        [field: SerializeField]
        public float ThunderHitRange { get; private set; } = 5;

        [field: SerializeField]
        public float TimeToFallThunder { get; private set; } = 4;

        /// <summary>
        /// x is the shortest wait and y the longest, kept within 0 to 160 by the slider; the
        /// default is 5 to 20.
        /// </summary>
        [field: SerializeField, MinMaxSlider(0, 160)]
        public Vector2 RandomTimeBetweenThunders { get; private set; } = new Vector2(5, 20);

        [field: SerializeField]
        public int ThunderDamage { get; private set; } = 10;

        [field: SerializeField]
        public List<CardDataConfig> CardsToRecoverUses { get; private set; } = new List<CardDataConfig>();

        [field: SerializeField]
        public int ThunderRecoverUses { get; private set; } = 2;

        [field: SerializeField]
        public StatusEffectConfig ThunderBuff { get; private set; }

        /// <summary>
        /// Before-and-after card pairs, one CardToTransform per transformation.
        /// </summary>
        [field: SerializeField]
        public List<CardToTransform> CardTransformations { get; private set; }

        /// <summary>
        /// Serializable so the inspector can edit the pairs inside CardTransformations.
        /// </summary>
        [System.Serializable]
        public struct CardToTransform
        {
            [field: SerializeField]
            public CardDataConfig CardBefore { get; set; }

            [field: SerializeField]
            public CardDataConfig CardAfter { get; set; }
        }

        /// <summary>
        /// Serializable pair used by IslandCrewMembers, linking a trainer card config with a crew
        /// member card config.
        /// </summary>
        [System.Serializable]
        public struct CrewMember
        {
            public CardDataConfig TrainerConfig;
            public CardDataConfig CrewMemberConfig;
        }
    }
}
