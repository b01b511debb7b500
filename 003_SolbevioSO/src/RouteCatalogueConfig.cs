/*
 * Looks up routes and their route cards in both directions, using linear search over the route
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "RoutesCatalogue", menuName = "ScriptableObjects/Catalogues/Routes", order = 3)]
    public class RouteCatalogueConfig : ScriptableObject
    {
        public List<RouteDataConfig> routesData = new List<RouteDataConfig>();

        /// <summary>
        /// Returns the card only when p_route is in routesData; a route outside the list gives null
        /// even if it has a card.
        /// </summary>
        public CardDataConfig GetRouteCard(RouteDataConfig p_route)
        {
            for (int i = 0; i < routesData.Count; i++)
            {
                if (routesData[i] == p_route)
                {
                    return routesData[i].routeCard;
                }
            }

            return null;
        }

        /// <summary>
        /// When several routes share a card, the first one in list order wins; no match gives null.
        /// </summary>
        public RouteDataConfig GetRouteByCard(CardDataConfig p_card)
        {
            for (int i = 0; i < routesData.Count; i++)
            {
                if (routesData[i].routeCard == p_card)
                {
                    return routesData[i];
                }
            }

            return null;
        }
    }
}
