using System.Globalization;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The player's jobs out in the world, on the Game scene that the host builds: fighting and capturing wild
    /// Solbevios, a trip to a route and back; and saving, which the intro keeps off.
    /// </summary>
    public class WorldJobTests : GameSceneTest
    {
        [Fact]
        public void PartnerKnocksOutAWildSolbevioAndAVacuumCapturesIt()
        {
            StartGame();
            // The player's partner (a starter, grown to the level cap) moves into its house, as at the intro's end.
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, 10, false);
            Card l_wild = NewCard("BCD_Pebblit", 3f, 0f);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);
            Assert.True(l_partner.Usable);
            Assert.True(l_partner.Fighter.OwnedByPlayer);
            Assert.True(l_wild.Fighter.IsWild);
            Assert.Equal("A wild Solbevio. Defeat it to capture it.", l_wild.CardBehavior.Description);

            // Dropped on the wild one, the partner fights it in an arena until it is knocked out.
            Drag(l_partner, l_wild);
            EngineLoop.RunSeconds(2f);
            Assert.True(l_partner.Fighter.IsFighting);
            Assert.True(l_wild.Fighter.IsFighting);
            Assert.Equal(new[] { l_wild.Fighter }, l_partner.Fighter.Opponents);
            for (int i = 0; i < 20 && !l_wild.Fighter.Unconscious; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            Assert.True(l_wild.Fighter.Unconscious);
            Assert.False(l_partner.Fighter.Unconscious);
            EngineLoop.RunSeconds(1f);
            Assert.False(l_partner.Fighter.IsFighting);

            // A vacuum dropped on it is used up and, after its catch time, the Solbevio is the player's.
            Card l_vacuum = NewCard("CRD_Vacuum", -3f, 2f);
            EngineLoop.RunSeconds(1f);
            Drag(l_vacuum, l_wild);
            EngineLoop.RunSeconds(1f);
            Assert.True(l_wild.IsBeingCaptured);
            Assert.False(l_vacuum.gameObject.activeSelf);
            EngineLoop.RunSeconds(4f);
            Assert.False(l_wild.IsBeingCaptured);
            Assert.Equal(CardTag.Solbevio, l_wild.CardBehavior.Tag);
            Assert.True(l_wild.Fighter.OwnedByPlayer);
            Assert.False(l_wild.Fighter.IsWild);
        }

        [Fact]
        public void CompassTakesTheTeamToARouteBoardAndTheReturnBringsItBack()
        {
            StartGame();
            NewCard("CRD_Trainer_2", 0f, 2f);
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, 5, false);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);

            // The compass's hint tells why it can't be used while the pointer is on it, and is gone when the pointer
            // is elsewhere.
            const string NO_POINT = "You need an adventure point to explore.";
            const string NO_SOLBEVIO = "Put a Solbevio in your backpack to explore.";
            Assert.DoesNotContain(NO_POINT, Run("show"));
            Assert.Contains(NO_POINT, Run("hover ExploreButton", "wait 1", "show"));
            Assert.DoesNotContain(NO_POINT, Run("hover BackpackSlot0", "wait 1", "show"));
            GameDataManager.Instance.AddAdventurePoints(1);
            Assert.Contains(NO_SOLBEVIO, Run("hover BackpackSlot0", "hover ExploreButton", "wait 1", "show"));

            // The partner, taken by its edge below the house, goes into the backpack: the compass can set out.
            ExploreUI l_explore = UIManager.Instance.ExploreUI;
            Vector3 l_from = l_partner.transform.position;
            Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} BackpackSlot0", l_from.x, l_from.y - 0.9f), "wait 1");
            Assert.True(l_explore.CardSlots[0].ContainsConsciousSolbevio());
            Assert.True(l_explore.ExploreButtonUI.MetAllRequirement);
            Assert.DoesNotContain(NO_SOLBEVIO, Run("hover ExploreButton", "wait 1", "show"));

            // Compass: the preparation screen; again (Go): the map.
            Run("click ExploreButton", "wait 1");
            Assert.True(UIManager.Instance.PreparationUI.IsActive);
            Run("click ExploreButton", "wait 3");
            Assert.True(IsMapOpen.MAP_OPEN);

            // The route's point, Go: the walk, then the route board with the route's cards; the point is paid.
            Run("click Point_RTE_Route1", "click GoToExplorationButton", "wait 5");
            Assert.False(IsMapOpen.MAP_OPEN);
            Assert.True(IsExploring.EXPLORING);
            Assert.Same(Board.RouteA, Board.Current);
            Assert.Equal(0, GameDataManager.Instance.AdventurePoints);
            Assert.Contains(CardsInBoardManager.Instance.GetCards(true), l_c => l_c.CardBehavior.Config.name == "BCD_Pebblit");
            Assert.Contains(CardsInBoardManager.Instance.GetCards(true), l_c => l_c.CardBehavior.Config.name == "BCD_Zapling");

            // The partner let out of the backpack beside them: a wild one chases it and their battle starts.
            Vector3 l_board = Board.Current.transform.position;
            Run(string.Format(CultureInfo.InvariantCulture, "move {0} {1}", l_board.x, l_board.y - 1f), "press <Mouse>/leftButton", "click BackpackSlot0",
                string.Format(CultureInfo.InvariantCulture, "move {0} {1}", l_board.x + 4f, l_board.y - 3f), "release <Mouse>/leftButton");
            for (int i = 0; i < 20 && !l_partner.Fighter.IsFighting; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            Assert.True(l_partner.Fighter.IsFighting);

            // Return: confirmed, then the compass (Go) takes the team home.
            Run("click ReturnToHubBtn", "wait 1", "click Prompt/ConfirmButton", "wait 1", "click ExploreButton", "wait 5");
            Assert.False(IsExploring.EXPLORING);
            Assert.Same(Board.Hub, Board.Current);
            Assert.DoesNotContain("PopupText", Run("show"));
            // The trip's point is spent: the gamepad's explore button, held, shows why the compass can't be used.
            try
            {
                Assert.Contains(NO_POINT, Run("key <Gamepad>/dpad/left", "press <Gamepad>/select", "wait 1.5", "release <Gamepad>/select", "show"));
            }
            finally
            {
                // A key hands control back to the keyboard and mouse (a save slot loads by its click only then), as the next
                // test's start expects.
                Run("key <Keyboard>/k", "wait 0.5");
                UnplugGamepad();
            }
            Assert.False(InputManager.InGamepadMode);
        }

        [Fact]
        public void SaveIsOffThroughTheIntroSoThePauseMenuStaysUsable()
        {
            Program.RegisterScenes();
            SceneManager.LoadScene("Game");
            EngineLoop.Frames(30);
            // Past the welcome and the trainer choice dialogs (a click each line).
            Run("key <Keyboard>/k", "click 0 3", "wait 0.5", "click 0 3", "wait 0.5", "click 0 3", "wait 0.5", "key <Keyboard>/escape", "wait 1");
            Assert.True(UIManager.Instance.PauseUI.IsActive);
            Assert.False(CanSaveGame.CAN_SAVE);

            // No Solbevio chosen yet: Save does nothing, and the menu still closes.
            Run("click PauseUI/SaveButton", "wait 2", "click PauseUI/ResumeButton", "wait 1");
            Assert.False(IsSaveLoading.IS_GAME_SAVING);
            Assert.False(UIManager.Instance.PauseUI.IsActive);
        }
    }
}
