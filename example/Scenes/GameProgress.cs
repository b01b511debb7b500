// The host's part: the Game scene's end-game and achievement settings, as the scene's inspector sets them: the final
// boss that ends the game, its dialog and egg (CardsInBoardManager), and the achievements that AchievementsManager
// counts, with the recipe catalogues that they read.
using Solbevio.Example.Host;
using UnityEngine;

namespace Solbevio.Example.Scenes
{
    public static class GameProgress
    {
        public static void Set()
        {
            Component l_cards = GameScene.Part("CardsInBoardManager");
            GameData.Ref(l_cards, "m_finalBossConfig", "BCD_FinalBoss");
            GameData.Ref(l_cards, "m_endGameDialogue", "DLG_EndGame");
            GameData.Ref(l_cards, "m_eggCardToSpawn", "CRD_Egg_Final");
            // The egg waits at home, on the hub board, where the end of the game takes the team.
            SceneWiring.Set(l_cards, "m_eggSpawnPosition", Vector3.zero);

            Component l_achievements = GameScene.Part("AchievementsManager");
            GameData.Ref(l_achievements, "m_achievements", "ACH_DiscoverRecipes", "ACH_ObtainSolbevio", "ACH_SeeSolbevios",
                "ACH_WinMoney", "ACH_DefeatSolbevio", "ACH_CaptureSolbevio", "ACH_LevelUp", "ACH_CompleteMission", "ACH_BuyPack",
                "ACH_DefeatRival");
            GameData.Ref(l_achievements, "m_validRecipeCatalogues", "RCT_Consumables", "RCT_Planting", "RCT_Resources", "RCT_Tools");
            GameData.Ref(l_achievements, "m_structuresCatalogue", "RCT_Structures");
        }
    }
}
