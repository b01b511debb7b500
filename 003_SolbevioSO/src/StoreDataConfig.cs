using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// This should be used when a new store must appear to the player 
    /// </summary>
    
    [CreateAssetMenu(fileName = "StoreData", menuName = "ScriptableObjects/Card Producers/Store Data", order = 1)]
    public class StoreDataConfig : ScriptableObject
    {
        public I2.Loc.LocalizedString newStoreName;
        public I2.Loc.LocalizedString newDescription;
        public PackDataConfig packData;
        public Sprite frontImage;
        public Sprite bottomImage;
        public Sprite dividerImage;
        public int price;
        public int amountOfBadgesToUnlock;
        public float priceYPosition;
        public float buyElementsYPosition;

        /// <summary>
        /// A store with no pack configured is treated as a selling store.
        /// </summary>
        public bool IsSellStore => packData == null;
    }
}
