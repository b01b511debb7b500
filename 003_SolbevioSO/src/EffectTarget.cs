/*
 * Targets an effect can apply to, from SELF through companions and rivals to a card stack; NONE is
 * zero.
 */
namespace Solbevio.SO
{
    public enum EffectTarget
    {
        NONE,
        SELF,
        STACKED_SOLBEVIO,
        NEAREST_COMPANION,
        COMPANIONS_IN_RANGE,
        ALL_COMPANIONS,
        RIVAL,
        ALL_RIVALS,
        CARD_STACK
    }
    
}
