/*
 * Mission kinds, from None at zero through QuestRoute.
 */
namespace Solbevio.SO
{
    public enum MissionType
    {
        None,
        Stack,
        Win,
        Capture,
        BattleTrainer,
        FeedSolbevio,
        ShopCoins,
        QuestRoute,
    }
}
