/*
 * Kinds of backpack upgrade, with NONE as the zero default.
 */
namespace Solbevio.SO
{
    public enum BackpackUpgradeType
    {
        NONE,
        SLOT_AMOUNT,
        SLOT_CAPACITY,
        SOLBEVIO_SLOT_AMOUNT,
    }
}
