/*
 * Asset holding two lists, card configs and card tags, that pick out the cards to keep on battle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Catalogue_CardsToKeepOnBattle", menuName = "ScriptableObjects/Catalogues/Cards To Keep On Battle")]
    public class CardsToKeepOnBattleCatalogueConfig : ScriptableObject
    {
        /// <summary>
        /// Serializing the backing field lets the inspector fill the list, while outside code can
        /// only read it.
        /// </summary>
        [field: SerializeField] public List<CardDataConfig> CardsToKeep { get; private set; } = new();
        [field: SerializeField] public List<CardTag> CardTagsToKeep { get; private set; } = new();
    }
}
