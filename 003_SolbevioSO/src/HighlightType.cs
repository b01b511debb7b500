/*
 * Elements a tutorial dialog line can highlight, stored in DialogData's highlight and
 * highlightGamepad, with NONE at zero. CombatHighlightZoom's tooltip covers the attack speed bar,
 * KO timer and status icon entries.
 */
namespace Solbevio.SO
{
    public enum HighlightType
    {
        NONE,
        CARD,
        CARD_PRICE,
        COMPASS,
        BACKPACK,
        CLOCK,
        DAY,
        STORES_SELL,
        STORES_BUY,
        RECIPE_BOOK,
        PAUSE_BUTTON,
        FAST_FORWARD_BUTTON,
        STACK_PC,
        PACK,
        AP_AMOUNT,
        RETURN_TO_HUB,
        DAWN_OF_ADVENTURE_STORE,
        ROCKSLIDE_BAR,
        AP_BAR,
        TENT,
        CARD_ZOOM,
        LAST_CAPTURED_SOLBEVIO,
        ATTACK_SPEED_BAR,
        KO_TIMER,
        STATUS_EFFECT_ICON,
        COMBAT_ARENA,
    }
}
