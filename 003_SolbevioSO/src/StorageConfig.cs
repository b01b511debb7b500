/*
 * Storage settings asset that holds a capacity, 10 by default, and the card tags it keeps.
 * GetStorageCapacityByCardData reads the capacity when a card is listed in the storage references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Storage_", menuName = "ScriptableObjects/Cards/Storage", order = 100)]
    public class StorageConfig : ScriptableObject
    {
        /// <summary>
        /// Both properties are set from the inspector and are read-only for code outside the asset.
        /// </summary>
        [field: SerializeField] public int MaxStorageAmount { get; private set; } = 10;
        [field: SerializeField] public List<CardTag> TagsToStore { get; private set; } = new List<CardTag>();
    }
}
