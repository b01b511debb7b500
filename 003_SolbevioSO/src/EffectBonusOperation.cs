/*
 * How a bonus is combined: NONE at zero, SUM, or MULTIPLY.
 */
namespace Solbevio.SO
{
    public enum EffectBonusOperation
    {
        NONE,
        SUM,
        MULTIPLY,
    }
}
