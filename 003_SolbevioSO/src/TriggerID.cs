/*
 * Conditions that can activate an effect, with NONE at zero. Values are implicit integers, so
 * assets Unity has serialized depend on member order.
 */
namespace Solbevio.SO
{
    public enum TriggerID
    {
        NONE, 
        ALWAYS_ON, 
        HIT, 
        GET_HIT, 
        DURING_DAY, 
        DURING_NIGHT, 
        CONSUME_ITEM,
        STACK_WITH_RECIPE,
        HEAL, 
        USE_ACTIVE_ABILITY, 
        DEFEAT_ENEMY, 
        APPLY_STATUS_EFFECT,
        HAS_STATUS_EFFECT,
        HP_AMOUNT,
        NEAR_CARD,
        LEVEL_UP,
        WHEN_DEFEATED,
        DURING_BATTLE,
        CRITICAL_HIT,
        GET_HIT_BY_SOLBEVIO,
    }
}
