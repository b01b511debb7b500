using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.Example.Host;
using Solbevio.Example.Scenes;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The end of the game (the final boss, the credits, the end screen), the achievements that play counts, and the
    /// debug panel and keys that the host's debug setting turns on, on the Game scene that the host builds.
    /// </summary>
    public class EndGameJobTests : GameSceneTest
    {
        /// <summary>
        /// The Game scene with the host's debug setting on (as the inspector's debug flags), started as the intro's end
        /// leaves it; the setting is off again for the next test.
        /// </summary>
        private static void StartGameInDebugMode()
        {
            System.Environment.SetEnvironmentVariable(DebugPanel.SETTING, "1");
            try
            {
                StartGame();
            }
            finally
            {
                System.Environment.SetEnvironmentVariable(DebugPanel.SETTING, null);
            }
        }

        [Fact]
        public void BeatingTheFinalBossEndsTheGameThroughCreditsAndEndScreenBackToTheMenu()
        {
            StartGame();
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, 5, false);
            Card l_boss = NewCard("BCD_FinalBoss", 3f, 0f);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);
            // The first pack opened and its lines closed: the tutorial's steps on a battle (a click) and on a knocked-out
            // wild Solbevio come too.
            Pack l_pack = CardCreator.Instance.CreatePack(Assets.Get<PackDataConfig>("PCK_Initial"), new Vector3(5f, -3f, 0f));
            for (int i = 0; i < 3; i++)
            {
                Run("wait 1");
                Click(l_pack.transform.position);
            }
            Run("wait 2", "click 0 3", "wait 1", "click 0 3", "wait 1", "click 0 3", "wait 1");

            Drag(l_partner, l_boss);
            Run("wait 1", "click 0 3");
            for (int i = 0; i < 30 && !GameDataManager.Instance.HasGameEnded; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            Assert.True(GameDataManager.Instance.HasGameEnded);
            Assert.Single(OnBoard("CRD_Egg_Final"));
            Assert.Contains("DialogUI/DialogTMP: You beat the Final Boss.", Run("show"));

            // The dialog's two lines, then the tutorial's line, then the game saves and the credits roll; no back button.
            Assert.Contains("DialogTMP: The wild Solbevio is knocked out", Run("click 0 3", "wait 1", "click 0 3", "wait 2", "show"));
            Run("click 0 3", "wait 3");
            Assert.Equal("SCN_Credits", SceneManager.GetActiveScene().name);
            string l_credits = Run("wait 12", "show");
            Assert.Contains("ClickToContinue: Press any button", l_credits);
            Assert.DoesNotContain("BackButton", l_credits);

            Run("key <Keyboard>/space", "wait 4");
            Assert.Equal("SCN_EndScreen", SceneManager.GetActiveScene().name);
            Run("wait 4", "key <Keyboard>/space", "wait 4");
            Assert.Equal("SCN_Menu", SceneManager.GetActiveScene().name);

            // The end's save loads back whole, the egg with it.
            Run("click LoadGameButton", "wait 1", "click SaveSlot1/SlotButton", "wait 5");
            Assert.Single(OnBoard("CRD_Egg_Final"));
        }

        [Fact]
        public void CreditsFromTheMenuShowTheBackButtonWhichReturnsToTheMenu()
        {
            Example.Program.RegisterScenes();
            SceneManager.LoadScene("SCN_Menu");
            Run("wait 1", "click CreditsButton", "wait 3");
            Assert.Equal("SCN_Credits", SceneManager.GetActiveScene().name);
            Assert.Contains("BackButton/Text: Back", Run("show"));

            Run("click BackButton", "wait 2");
            Assert.Equal("SCN_Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AchievementsCountedInPlayShowInTheDebugPanelsLog()
        {
            StartGameInDebugMode();
            NewCard("CRD_Berry", 0f, 0f);
            EngineLoop.RunSeconds(1f);

            // Sold: the money achievement's stat counts the coin; F2 shows the log, F2 again closes it.
            Run("drag 0 0 Sell", "wait 3");
            string l_log = Run("key <Keyboard>/f2", "wait 1", "show");
            Assert.Contains("PanelAchievements/AchievementsText: ", l_log);
            Assert.Contains("<color=red>STAT_MONEY</color> updated to <color=red>1</color>!", l_log);
            Assert.DoesNotContain("PanelF1", l_log);
            Assert.DoesNotContain("PanelAchievements", Run("key <Keyboard>/f2", "wait 1", "show"));
        }

        [Fact]
        public void DebugPanelSpawnsCardsAndUnlocksRecipesAndDebugKeysWork()
        {
            StartGameInDebugMode();
            RecipeConfig l_recipe = Assets.Get<RecipeConfig>("RCP_EatBerry");
            Assert.DoesNotContain(l_recipe, GameDataManager.Instance.KnownRecipes);

            // F1: the card list; a row's click spawns its card on the board and shows its description.
            string l_panel = Run("key <Keyboard>/f1", "wait 1", "show");
            Assert.Contains("PanelF1/CardTab/Text: Cards [disabled]", l_panel);
            Assert.Contains("/Text: Vacuum", l_panel);
            string l_spawned = Run("click Vacuum", "wait 2", "show");
            Assert.Single(OnBoard("CRD_Vacuum"));
            Assert.Contains("DebugPanel/Tooltip: ", l_spawned);

            // The recipe tab lists the recipes; a row's click unlocks its recipe.
            Run("click RecipeTab", "wait 1", "click " + l_recipe.ListedName, "wait 1");
            Assert.Contains(l_recipe, GameDataManager.Instance.KnownRecipes);
            Assert.DoesNotContain("/Text: Vacuum", Run("show"));

            // F1 again closes the panel; DebugManager's key opens the Stackpedia (its Back closes it).
            Assert.DoesNotContain("DebugPanel/", Run("key <Keyboard>/f1", "wait 1", "show"));
            Run("key <Keyboard>/f10", "wait 2");
            Assert.True(Stackpedia.Open);
            Run("click StackpediaPage/CloseButton", "wait 2");
            Assert.False(Stackpedia.Open);
            // F8 hides the screens (the clock among them), and again shows them.
            Assert.DoesNotContain("TimeUI/CurrentDayTMP", Run("key <Keyboard>/f8", "wait 1", "show"));
            Assert.Contains("TimeUI/CurrentDayTMP", Run("key <Keyboard>/f8", "wait 1", "show"));
        }

        [Fact]
        public void AchievementProgressFollowsItsGoalType()
        {
            Assets.LoadAll(Assets.DataDir);
            AchievementDataConfig l_money = Assets.Get<AchievementDataConfig>("ACH_WinMoney");
            AchievementDataConfig l_seen = Assets.Get<AchievementDataConfig>("ACH_SeeSolbevios");
            AchievementDataConfig l_recipes = Assets.Get<AchievementDataConfig>("ACH_DiscoverRecipes");
            string l_completed = null;
            l_money.OnUpdateCompletion = p_id => l_completed = p_id;
            // Any goal: a value adds up (none counts one) until the goal completes it.
            l_money.UpdateProgress(new AchievementMetadata { IntValue = 6 });
            l_money.UpdateProgress(new AchievementMetadata());
            Assert.False(l_money.Completed);
            l_money.UpdateProgress(new AchievementMetadata { IntValue = 3 });
            Assert.True(l_money.Completed);
            Assert.Equal("ACH_WinMoney", l_completed);

            // A specific goal counts each config once.
            int l_stat = 0;
            l_seen.OnUpdateStat = (p_id, p_value) => l_stat = p_value;
            l_seen.UpdateProgress(new AchievementMetadata { DataConfig = Assets.Get<CardDataConfig>("BCD_Pebblit") });
            l_seen.UpdateProgress(new AchievementMetadata { DataConfig = Assets.Get<CardDataConfig>("BCD_Pebblit") });
            l_seen.UpdateProgress(new AchievementMetadata { DataConfig = Assets.Get<CardDataConfig>("BCD_Zapling") });
            Assert.Equal(2, l_stat);

            // A recipe counts only when one of the valid catalogues holds it.
            int l_recipesStat = 0;
            l_recipes.OnUpdateStat = (p_id, p_value) => l_recipesStat = p_value;
            System.Collections.Generic.List<RecipesCatalogueConfig> l_valid = new System.Collections.Generic.List<RecipesCatalogueConfig> { Assets.Get<RecipesCatalogueConfig>("RCT_Consumables") };
            l_recipes.UpdateProgress(new AchievementMetadata { DataConfig = Assets.Get<RecipeConfig>("RCP_LinkSolbevioToHouse"), RecipesCatalogueConfigs = l_valid });
            Assert.Equal(0, l_recipesStat);
            l_recipes.UpdateProgress(new AchievementMetadata { DataConfig = Assets.Get<RecipeConfig>("RCP_HpSkewer"), RecipesCatalogueConfigs = l_valid });
            Assert.Equal(1, l_recipesStat);
        }
    }
}
