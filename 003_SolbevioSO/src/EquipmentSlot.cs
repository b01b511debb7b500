/*
 * Equipment slot kinds, TOOL or WEAR, with NONE as the zero default.
 */
namespace Solbevio.SO
{
    public enum EquipmentSlot
    {
        NONE,
        TOOL,
        WEAR,
    }
}
