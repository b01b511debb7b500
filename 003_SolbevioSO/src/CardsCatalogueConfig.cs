/*
 * Asset, creatable from the Unity Create menu, holding a flat array of card configs.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CardsCatalogue", menuName = "ScriptableObjects/Catalogues/Cards", order = 0)]
    public class CardsCatalogueConfig : ScriptableObject
    {
        public CardDataConfig[] cardsData;
    }
}
