/*
 * Defines a route asset: its number, board limits, localized name and description, card, icon,
 * theme, unlock rules, starting packs and cards, map styling, rare-card chances, Stacka settings
 * and soot rift rewards. FormatedRouteName is the one computed member, and it inserts routeNumber
 * into the name.
 */
using Solbevio.Adaptors;
using System.Linq;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "RouteData",
    menuName = "ScriptableObjects/Interactables/Route Data", order = 1)]
    public class RouteDataConfig : ScriptableObject
    {
        public int routeNumber;
        public Vector2 boardLimits = new Vector2(12, 6);

        public LocalizedString routeName;
        public LocalizedString routeDescription;
        public CardDataConfig routeCard;
        public Sprite icon;
        public Environment wallsTheme;
        public RouteUnlocker routeUnlocker;
        private string l_routeName;
        /// <summary>
        /// Recomputed on each read. A name containing "{0}" is formatted with routeNumber, so
        /// "Route {0}" with 3 gives "Route 3"; any other name is returned as is. l_routeName only
        /// holds the last result.
        /// </summary>
        public string FormatedRouteName
        {
            get
            {
                if (routeName.ToString().Contains("{0}"))
                {
                    l_routeName = string.Format(routeName, routeNumber);
                }
                else
                {
                    l_routeName = routeName;
                }
                return l_routeName;
            }
        }
        public int badgesToUnlock;
        public bool unlockWithOdem;
        public bool hideIfLocked;
        public PackDataConfig[] firstExplorationPacks;
        public PackDataConfig[] initialPacks;
        public CardDataConfig[] initialCards;
        public bool isRouteBiggerOnMap;
        public Color nameSignColor;
        public Color borderColor;

        [Header("Stackpedia")]
        public bool dontAddToStackpedia;

        [Header("Rare cards chance")]
        [Range(0f, 1f)] public float shinySolbevioChance;
        [Range(0f, 1f)] public float foilSolbevioChance;
        [Range(0f, 1f)] public float goldenSolbevioChance;
        [Range(0f, 1f)] public float foilCardChance;

        [Header("Stacka")]
        public CardDataConfig m_stackaRitualCardDataConfig;
        public StackaCardDataConfig m_stackaCardDataConfig;
        public int m_stackaLevel;

        [Header("Rift")]
        public PackDataConfig m_sootRiftRewards;
        public RandomReward[] m_sootRiftRewardsCards;
        public ApplyStatusEffectEffectConfig m_sootRiftEffect;
        public bool m_useDefaultRoutesCorruptionLevel;
    }
}
