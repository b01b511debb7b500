/*
 * Pairs an equipment card config with an equipment data config.
 */
namespace Solbevio.SO
{
    [System.Serializable]
    public struct EquipmentConfigAndCard
    {
        public CardDataConfig equipmentCardDataConfig;
        public EquipmentDataConfig equipmentDataConfig;
    }
}
