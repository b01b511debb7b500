/*
 * Defines an enumeration of tutorial trigger kinds whose members take consecutive integer values
 * from zero in declaration order.
 */
namespace Solbevio.SO
{
    public enum TutorialTrigger
    {
        /// <summary>
        /// NONE is zero, so it is the default value; inserting a member before the end renumbers
        /// every member after it.
        /// </summary>
        NONE,
        CARD_APPEAR,
        CARD_WITH_TAG_APPEAR,
        CARD_WITH_VALUE_APPEAR,
        BLUEPRINT_CARD_APPEAR,
        PACK_APPEAR,
        FINISH_OPENING_PACK,
        LOSE_BATTLE,
        LEVEL_UP,
        EVOLVE,
        WILD_SOLBEVIO_APPEAR,
        WILD_SOLBEVIO_DEFEATED,
        START_BATTLE,
        DAY_PASS,
        CAPTURE_SOLBEVIO,
        LEARN_ABILITY,
        STATUS_EFFECT_APPLIED,
        DEFEAT_GYM_LEADER,
        INTRO_OPEN_PACK,
        INTRO_TASK,
        INTRO_RECIPE,
        INTRO_CHOOSE_SOLBEVIO,
        START_TRAINER_BATTLE,
        GO_TO_ROUTE,
        REACH_LEVEL_CAP,
        LOW_AP,
        STACKA_APPEAR,
    }
}
