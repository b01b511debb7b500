/*
 * Pairs a card config with a storage config.
 */
using System;

namespace Solbevio.SO
{
    [Serializable]
    public struct StorageCapacityReference
    {
        public CardDataConfig cardDataConfig;
        public StorageConfig storageConfig;
    }
}
