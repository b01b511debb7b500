/*
 * Each test starts the game scene, places cards by asset name at board coordinates, and runs the
 * engine loop for frames or seconds so each move can play out. It then checks which cards are on
 * the board and what their components report. Input comes through Drag and Click on cards and
 * points, or through Run's text steps such as "drag", "move", "click" and "wait". Housed sets up a
 * creature already living in its own house, which the team and breeding tests need. Store finds a
 * store's carousel root by its title text.
 */
using Solbevio.Cards;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The helper cards on the hub board: days past an exhausted mission pool, houses, the trader, the crate,
    /// breeding and hatching, unsellable cards and the store carousel.
    /// </summary>
    public class BoardCardsJobTests : GameSceneTest
    {
        [Fact]
        public void DaysGoOnPastAnExhaustedMissionPoolAndDayTwoBringsTheRadio()
        {
            StartGame(true);
            // Three coins: the player is not out of cards.
            NewCard("CRD_Coin", 2f, -3f);
            NewCard("CRD_Coin", 3f, -3f);
            NewCard("CRD_Coin", 4f, -3f);

            // The pool's one mission is dealt at a day's end (or was, in an earlier game of this session); by the
            // second day's end the pool is exhausted and the day still ends.
            Run("wait 250");
            // Day 3 means two day ends passed within the 250 seconds, and the second of them came
            // with the pool already empty.
            Assert.Equal(3, GameTime.Instance.CurrentDay);
            Assert.True(OnBoard("CRD_Mission").Count <= 1);
            // Only one radio card appears over those two day ends.
            Assert.Single(OnBoard("CRD_Radio"));
        }

        [Fact]
        public void AClickOnTheHouseSlotTakesTheCreatureOutAndItMovesBackIn()
        {
            StartGame();
            Card l_house = NewCard("CRD_House", 0f, -2.5f);
            Card l_creature = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Pebblit"), true, new Vector3(3f, 1f, 0f), 0f, 0f, false);
            // The creature gets two seconds on the board before it is dragged onto the house.
            EngineLoop.RunSeconds(2f);
            Drag(l_creature, l_house);
            EngineLoop.RunSeconds(3f);
            // Moving in puts the creature among the house's owners and makes it Usable. The script
            // below checks that both are undone.
            Assert.Contains(l_creature, l_house.HouseComponent.Owners);
            Assert.True(l_creature.Usable);

            // Off the house (still housed), then a click on the house's slot.
            Run("drag 0 -2.9 3 1", "wait 2", "move 0 -2.5", "wait 0.5", "click 0 -2.5", "wait 2");
            Assert.Empty(l_house.HouseComponent.Owners);
            Assert.False(l_creature.Usable);
        }

        [Fact]
        public void TheTraderSwapsTwoBerriesForItsOffer()
        {
            StartGame();
            Card l_trader = NewCard("CRD_Trader", 0f, 0f);
            Card l_berry = NewCard("CRD_Berry", 3f, -2f);
            Card l_otherBerry = NewCard("CRD_Berry", -3f, -2f);
            EngineLoop.Frames(10);
            // The ten frames come before reading the description, which names the offer the drags
            // below must pay for.
            Assert.Equal("Trades 2x Berry for a HP Skewer.", l_trader.TraderComponent.GetDescription());

            Drag(l_berry, l_trader);
            EngineLoop.RunSeconds(1f);
            Drag(l_otherBerry, l_trader);
            // Six seconds after the second berry, both berries are gone, one skewer has been made
            // and the trader's stock reads 2.
            EngineLoop.RunSeconds(6f);
            Assert.Empty(OnBoard("CRD_Berry"));
            Assert.Single(OnBoard("CRD_HpSkewer"));
            Assert.Equal(2, l_trader.TraderComponent.CurrentStock);
        }

        [Fact]
        public void TheNearestCompanionIsOnTheCurrentBoardAndTheTeamKeepsItsMembersOnOtherBoards()
        {
            StartGame();
            Card l_first = Housed(-4f);
            Card l_second = Housed(-1f);
            Card l_third = Housed(3f);
            // The team lists the creatures in the order they were housed.
            Assert.Equal(new[] { l_first, l_second, l_third }, TeamManager.Instance.Team);

            // The first two are on a route board.
            CardsInBoardManager.Instance.GetCardInBoard(l_first).board = Boards.Board.RouteA;
            CardsInBoardManager.Instance.GetCardInBoard(l_second).board = Boards.Board.RouteA;
            // The second's house stands at x -1. The first's house, 3 units away at x -4, is now
            // on RouteA, so the nearest companion is the third, 4 units away at x 3.
            Assert.Same(l_third, CardsInBoardManager.Instance.GetNearestCompanionCard(l_second.transform.position));
            // The result is dropped. The next line only checks that this query leaves the team,
            // including its two RouteA members, unchanged.
            CardsInBoardManager.Instance.IsCardNearFire(Vector3.zero, 1f, 1f);
            Assert.Equal(new[] { l_first, l_second, l_third }, TeamManager.Instance.Team);
        }

        [Fact]
        public void ACrateStoresResourcesAndAClickGivesOneBack()
        {
            StartGame();
            Card l_crate = NewCard("CRD_Storage", 0f, 1f);
            Card l_berry = NewCard("CRD_Berry", 3f, -2f);
            Card l_coin = NewCard("CRD_Coin", -3f, -2f);
            EngineLoop.Frames(10);

            Drag(l_berry, l_crate);
            EngineLoop.RunSeconds(2f);
            // One berry dropped on the crate is stored as an amount of 1, and the berry card
            // leaves the board.
            Assert.Equal(1, l_crate.StorageComponent.StoredAmount);
            Assert.Empty(OnBoard("CRD_Berry"));

            // A coin is not a resource.
            Drag(l_coin, l_crate);
            EngineLoop.RunSeconds(2f);
            // After the coin is dropped, the amount stays at 1.
            Assert.Equal(1, l_crate.StorageComponent.StoredAmount);

            Click(l_crate.transform.position);
            EngineLoop.RunSeconds(3f);
            // A click on the crate takes the amount from 1 back to 0 and puts one berry card on
            // the board again.
            Assert.Equal(0, l_crate.StorageComponent.StoredAmount);
            Assert.Single(OnBoard("CRD_Berry"));
        }

        [Fact]
        public void TwoHousedCreaturesOfAKindLayAnEggThatTheIncubatorHatches()
        {
            StartGame();
            Card l_den = NewCard("CRD_BreedingDen", 0f, 0f);
            Card l_incubator = NewCard("CRD_Incubator", 4f, 2f);
            Card l_first = Housed(-4f);
            Card l_second = Housed(4f);

            Drag(l_first, l_den);
            EngineLoop.RunSeconds(1f);
            Drag(l_second, l_den);
            // The second creature joins the den one second after the first. Seven seconds later an
            // egg has been laid.
            EngineLoop.RunSeconds(7f);
            Card l_egg = Assert.Single(OnBoard("CRD_Egg"));
            // Both parents are still on the board after the egg is laid.
            Assert.Equal(2, OnBoard("BCD_Pebblit").Count);

            Drag(l_egg, l_incubator);
            EngineLoop.RunSeconds(7f);
            Assert.Empty(OnBoard("CRD_Egg"));
            // The hatch uses up the egg and adds a third Pebblit.
            Assert.Equal(3, OnBoard("BCD_Pebblit").Count);
        }

        [Fact]
        public void TheProfessorAndAHousedStarterStayWhenDroppedOnTheSellStore()
        {
            StartGame(true);
            Card l_house = NewCard("CRD_House", 0f, -2.5f);
            Card l_starter = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Splashkin"), true, new Vector3(3f, 1f, 0f), 0f, 0f, false);
            Card l_berry = NewCard("CRD_Berry", 3f, -2f);
            EngineLoop.RunSeconds(2f);
            Drag(l_starter, l_house);
            EngineLoop.RunSeconds(3f);

            // Each drag onto Sell starts at a card's spot: first -4 2, where the Professor is
            // expected to stay, then the housed starter's house at 0 -2.5, then the berry at 3 -2.
            // Of these, only the berry leaves the board.
            Run("drag -4 2 Sell", "wait 2", "drag 0 -2.5 Sell", "wait 2", "drag 3 -2 Sell", "wait 2");
            Assert.Single(OnBoard("CRD_Professor"));
            Assert.Single(OnBoard("CRD_House"));
            Assert.Single(OnBoard("BCD_Splashkin"));
            Assert.Empty(OnBoard("CRD_Berry"));
        }

        [Fact]
        public void ABadgeOnTheHubCompletesTheAssistantsMission()
        {
            StartGame();
            Card l_assistant = NewCard("CRD_Assistant", 0f, 2f);
            EngineLoop.RunSeconds(1f);
            // After one second, the new assistant is the one CardCreator names as its assistant.
            Assert.Same(l_assistant, CardCreator.Instance.AssistantCard);

            // The assistant tells of the badge; a click goes on and it hands out its reward where it stood.
            NewCard("CRD_Badge_Plant", 3f, 0f);
            EngineLoop.RunSeconds(2f);
            Run("click 0 3", "wait 4");
            Assert.Single(OnBoard("CRD_Badge_Plant"));
            Assert.Empty(OnBoard("CRD_Assistant"));
            // The mission ends with the assistant gone, the badge still on the board and three
            // coins handed out.
            Assert.Equal(3, OnBoard("CRD_Coin").Count);
        }

        [Fact]
        public void TheCarouselArrowsTurnTheStores()
        {
            StartGame();
            RectTransform l_homestead = Store("Homestead");
            Vector3 l_before = l_homestead.localPosition;

            Run("click BtnNext", "wait 1");
            Assert.NotEqual(l_before, l_homestead.localPosition);
            Run("click BtnPrevious", "wait 1");
            // Next followed by Previous brings the Homestead store back to its starting local
            // position.
            Assert.Equal(l_before, l_homestead.localPosition);
        }

        // A pacified Pebblit that moved into a house of its own.
        private static Card Housed(float p_x)
        {
            Card l_house = NewCard("CRD_House", p_x, -3f);
            // The creature starts 5.5 units above its house at the same x. The drag then moves it
            // in.
            Card l_creature = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Pebblit"), true, new Vector3(p_x, 2.5f, 0f), 0f, 0f, false);
            EngineLoop.RunSeconds(2f);
            Drag(l_creature, l_house);
            EngineLoop.RunSeconds(3f);
            // Usable is the sign that the creature has moved in.
            Assert.True(l_creature.Usable);
            return l_creature;
        }

        // The carousel root of the store with that title.
        private static RectTransform Store(string p_title)
        {
            // Inactive objects are included in the search, so a store's title is found even when
            // its objects are not active.
            foreach (TMPro.TextMeshProUGUI l_text in Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            {
                if (l_text.text == p_title && l_text.name == "TitleTMP")
                {
                    Transform l_root = l_text.transform;
                    // The walk climbs until it reaches the ancestor that is a direct child of
                    // StoresContainer. Because it reads parent.name on each step, the title must
                    // lie under that container.
                    while (l_root.parent.name != "StoresContainer")
                    {
                        l_root = l_root.parent;
                    }
                    return (RectTransform)l_root;
                }
            }
            // No title matching both the text and the TitleTMP name gives null.
            return null;
        }
    }
}
