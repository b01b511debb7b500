/*
 * Declares two enums for combat code: AttackStrength grades an attack from WEAK to STRONG, and
 * PopUpType names the pop-up kinds, from level and attribute gains to heals, damage, ability use
 * and full storage.
 */
namespace Solbevio.Combat
{
    /// <summary>
    /// NONE comes first, so it is the value of any unassigned field of these types.
    /// </summary>
    public enum AttackStrength
    {
        NONE,
        WEAK,
        NORMAL,
        STRONG
    }

    public enum PopUpType
    {
        NONE,
        LEVEL_UP,
        ATTRIBUTE_UP,
        ATTR_LEVEL_HEALTH,
        ATTR_LEVEL_ATTACK,
        ATTR_LEVEL_ATTACK_SPEED,
        ATTR_LEVEL_TASK_SPEED,
        ATTR_LEVEL_DEFENSE,
        ATTR_EVOLUTION_HEALTH,
        ATTR_EVOLUTION_ATTACK,
        ATTR_EVOLUTION_ATTACK_SPEED,
        ATTR_EVOLUTION_TASK_SPEED,
        ATTR_EVOLUTION_DEFENSE,
        ATTR_ABILITY_HEALTH,
        ATTR_ABILITY_ATTACK,
        ATTR_ABILITY_ATTACK_SPEED,
        ATTR_ABILITY_TASK_SPEED,
        ATTR_ABILITY_DEFENSE,
        LEARN_ABILITY,
        EVOLVE,
        HEAL_GENERAL,
        HEAL_ABILITY,
        HEAL_EQUIPMENT,
        HEAL_STATUS_EFFECT,
        TAKE_DAMAGE,
        USE_ABILITY,
        STORAGE_FULL
    }
}
