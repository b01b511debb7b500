/*
 * Fills a route tooltip whose title is always the route's formatted name and whose body depends on
 * how the route is unlocked. A route with no unlocker shows its description plus up to two columns
 * built from the found-card list: ordinary cards and treasure maps in the first, solbevio and
 * legendary cards in the second. Challenge routes and every other unlocker show only the
 * description, with both columns hidden. Show finishes by making the canvas group opaque.
 */
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using Solbevio.Adaptors;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class HoverHintRoute : HoverHint
    {
        [Header("References")]
        [SerializeField] private TextMeshProUGUI m_routeTitleTMP;
        [SerializeField] private TextMeshProUGUI m_routeDescriptionTMP;
        [SerializeField] private TextMeshProUGUI m_routeDescriptionCollumnOneTMP;
        [SerializeField] private TextMeshProUGUI m_routeDescriptionCollumnTwoTMP;
        [Header("Localization")]
        [SerializeField] private LocalizedString m_cardsLocalizedString;
        [SerializeField] private LocalizedString m_solbeviosLocalizedString;

        /// <summary>
        /// Reused builders, cleared before each list is built to avoid new allocations per hover.
        /// </summary>
        private StringBuilder l_stringCards = new StringBuilder();
        private StringBuilder l_stringSolbevios = new StringBuilder();
        private int l_cardCount;
        private int l_solbevioCount;
        
        private string l_routeName;

        public void Show(RouteDataConfig p_route, List<(CardDataConfig, bool)> p_foundCards, RouteCatalogueConfig p_catalogue)
        {
            switch (p_route.routeUnlocker)
            {
                // Only routes with no unlocker get the card columns.
                case RouteUnlocker.None:
                    GetRouteName(p_route);
                    GetRouteDescription(p_route, p_foundCards, p_catalogue);
                    break;

                case RouteUnlocker.Challenge:
                    GetChallengeName(p_route);
                    GetChallengeDescription(p_route);
                    break;

                // Any unlocker value other than None or Challenge is handled as a blocker.
                default:
                    GetBlockerName(p_route);
                    GetBlockerDescription(p_route);
                    break;
            }

            m_canvasGroup.alpha = 1;
        }
        
        private void GetRouteName(RouteDataConfig p_route)
        {
            m_routeTitleTMP.text = p_route.FormatedRouteName;
        }

        private void GetBlockerName(RouteDataConfig p_route)
        {
            m_routeTitleTMP.text = p_route.FormatedRouteName;
        }

        private void GetChallengeName(RouteDataConfig p_route)
        {
            m_routeTitleTMP.text = p_route.FormatedRouteName;
        }

        private void GetRouteDescription(RouteDataConfig p_route, List<(CardDataConfig, bool)> p_foundCards, RouteCatalogueConfig p_catalogue)
        {
            m_routeDescriptionTMP.text = p_route.routeDescription;
            // Both columns are hidden first, so they stay hidden on the early return or when a
            // column gets no entries.
            m_routeDescriptionCollumnOneTMP.gameObject.SetActive(false);
            m_routeDescriptionCollumnTwoTMP.gameObject.SetActive(false);

            // With no found cards only the description is shown.
            if (p_foundCards.Count == 0)
            {
                return;
            }

            l_stringCards.Clear();
            l_stringSolbevios.Clear();
            // Each column starts with its localized header line.
            l_stringCards.AppendLine(m_cardsLocalizedString);
            l_stringSolbevios.AppendLine(m_solbeviosLocalizedString);
            l_cardCount = l_solbevioCount = 0;

            for (int i = 0; i < p_foundCards.Count; i++)
            {
                // Null entries are skipped and not counted.
                if (p_foundCards[i].Item1 == null) continue;

                // Both normal and last-solbevio tags go to the solbevio column; undiscovered
                // entries show their name masked with '?'.
                if (p_foundCards[i].Item1.Tag.HasFlag(CardTag.Solbevio) 
                    || p_foundCards[i].Item1.Tag.HasFlag(CardTag.Legendary))
                {
                    l_stringSolbevios.AppendLine($"\\u2022 {(p_foundCards[i].Item2 ? p_foundCards[i].Item1.NewCardName : p_foundCards[i].Item1.NewCardName.ToString().ReplaceCharactersBy('?'))}");
                    l_solbevioCount++;
                }
                else if (p_foundCards[i].Item1.Tag.HasFlag(CardTag.TreasureMap))
                {
                    // The null-conditional gives null when the catalogue has no route for the
                    // card.
                    l_routeName = p_catalogue.GetRouteByCard(p_foundCards[i].Item1)?.FormatedRouteName;

                    // Treasure-map lines do not raise l_cardCount, so they appear only when at
                    // least one ordinary card is also listed.
                    l_stringCards.AppendLine($"\\u2022 {(p_foundCards[i].Item2 ? l_routeName : l_routeName.ReplaceCharactersBy('?'))}");
                }
                else
                {
                    l_stringCards.AppendLine($"\\u2022 {(p_foundCards[i].Item2 ? p_foundCards[i].Item1.NewCardName : p_foundCards[i].Item1.NewCardName.ToString().ReplaceCharactersBy('?'))}");
                    l_cardCount++;
                }
            }

            // A column is shown only if it has entries beyond its header. For example, one found
            // ordinary card and one unfound solbevio card show both columns, with the solbevio
            // name masked.
            if (l_cardCount > 0)
            {
                m_routeDescriptionCollumnOneTMP.text = l_stringCards.ToString();
                m_routeDescriptionCollumnOneTMP.gameObject.SetActive(true);
            }

            if (l_solbevioCount > 0)
            {
                m_routeDescriptionCollumnTwoTMP.text = l_stringSolbevios.ToString();
                m_routeDescriptionCollumnTwoTMP.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Blockers and challenges share the same layout: plain description, no columns.
        /// </summary>
        private void GetBlockerDescription(RouteDataConfig p_route)
        {
            m_routeDescriptionCollumnOneTMP.gameObject.SetActive(false);
            m_routeDescriptionCollumnTwoTMP.gameObject.SetActive(false);
            m_routeDescriptionTMP.text = p_route.routeDescription;
        }
        
        private void GetChallengeDescription(RouteDataConfig p_route)
        {
            m_routeDescriptionCollumnOneTMP.gameObject.SetActive(false);
            m_routeDescriptionCollumnTwoTMP.gameObject.SetActive(false);
            m_routeDescriptionTMP.text = p_route.routeDescription;
        }
    }
}
