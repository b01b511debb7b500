/*
 * Lists the game events an achievement can react to. Values are implicit, so OnObtainSolbevio is 0
 * and each later member is one higher. Inserting a member renumbers the rest, which changes the
 * meaning of integers Unity has already stored.
 */
using UnityEngine;

namespace Solbevio.SO
{
    public enum AchievementType
    {
        OnObtainSolbevio,
        OnCaptureSolbevio,
        OnSolbevioSeen,
        OnDefeatRival,
        OnCloseSootRift,
        OnBreedSolbevio,
        OnCreateFoilSolbevio,
        OnEvolveSolbevio,
        OnBuildStructure,
        OnWinMedal,
        OnDefeatSolbevio,
        OnCompleteMission,
        OnWinMoney,
        OnBuyPack,
        OnUpgradeEquipment,
        OnUpgradeStructure,
        OnDiscoverRecipes,
        OnLevelUpSolbevio,
    }
}
