/*
 * Serializable pairing of a level with an array of RandomCard entries.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public class CardDataGroup
    {
        public int level;
        public RandomCard[] randomCardsData;
    }
}
