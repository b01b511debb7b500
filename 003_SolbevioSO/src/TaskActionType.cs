/*
 * Kinds of task action, with None at zero. Values are implicit, so inserting a member mid-list
 * renumbers the ones after it.
 */
namespace Solbevio.SO
{
    public enum TaskActionType
    {
        None,
        Study,
        Npc,
        OpenTreasure,
        CompleteMission,
        Heal,
        LinkSolbevioToHouse,
        CreateSolbevio,
        PurefySoot,
        Explore,
        Eat,
        CaptureSolbevio,
        WildSolbevio,
        StatusEffect
    }
    
}
