/*
 * Asset listing what a trader offers, with each entry a card config and a quantity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "TraderCatalogue", menuName = "ScriptableObjects/Catalogues/Trader", order = 6)]
    public class TraderCatalogueConfig : ScriptableObject
    {
        public List<TraderData> traderData = new List<TraderData>();
        
        /// <summary>
        /// A struct, so the list stores entries by value, and editing a copy taken from the list
        /// leaves the list unchanged.
        /// </summary>
        [Serializable]
        public struct TraderData
        {
            public CardDataConfig Card;
            public int Quantity;
        }
    }
}
