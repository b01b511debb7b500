/*
 * Tests that play card jobs on the hub board. Each test first calls StartGame, places cards with
 * NewCard and then drives the scene with simulated input (Drag, Click). It advances time with
 * EngineLoop in frames or game seconds, and checks results through OnBoard lookups by config name.
 * The waits between an action and its asserts set how long a stack, task, recipe or pack is given
 * to finish.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Example.Host;
using Solbevio.SO;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The player's card jobs on the hub board of the Game scene that the host builds, after the intro.
    /// </summary>
    public class CardJobTests : GameSceneTest
    {
        [Fact]
        public void DroppedCardStaysStackedAndAMismatchedOneIsRefused()
        {
            StartGame();
            Card l_wood = NewCard("CRD_Wood", -3f, 0f);
            Card l_otherWood = NewCard("CRD_Wood", 3f, 0f);
            Card l_coin = NewCard("CRD_Coin", 0f, -3f);
            EngineLoop.Frames(10);

            Drag(l_otherWood, l_wood);
            EngineLoop.RunSeconds(2f);
            // A card dropped on another becomes its stack child, so the dragged card's Stackable
            // points to the target's Stackable as its parent, and the bottom card counts both
            // cards.
            Assert.Same(l_wood.Stackable, l_otherWood.Stackable.Parent);
            Assert.Equal(2, l_wood.StackCount);

            // A coin stacks only on money.
            Drag(l_coin, l_wood);
            EngineLoop.RunSeconds(2f);
            // A refused drop leaves both sides unlinked: the coin has no parent, the top wood
            // gains no child, and the count stays at 2.
            Assert.Null(l_coin.Stackable.Parent);
            Assert.Null(l_otherWood.Stackable.Child);
            Assert.Equal(2, l_wood.StackCount);
        }

        [Fact]
        public void ASootRandomCardRewardComesCorrupted()
        {
            StartGame();
            // A chance of 1 and a level range of 1 to 1 make the reward certain and fix its level,
            // so only the soot flag can account for the corruption asserted below.
            CardCreator.Instance.CreateReward(new RandomCard { m_cardDataConfig = Assets.Get<CardDataConfig>("BCD_Pebblit"), chance = 1f, soot = true,
                levelRange = new Solbevio.Utilities.Range(1f, 1f) }, new Vector3(3f, 0f, 0f), 0f, 0f);
            EngineLoop.RunSeconds(1f);
            // Assert.Single also proves that exactly one Pebblit was created.
            Assert.True(Assert.Single(OnBoard("BCD_Pebblit")).Corrupted);
        }

        [Fact]
        public void TrainerOnABushGathersABerryOverGameTime()
        {
            StartGame();
            Card l_bush = NewCard("CRD_BerryBush", -2f, 0f);
            Card l_trainer = NewCard("CRD_Trainer_1", 2f, 0f);
            EngineLoop.Frames(10);

            Drag(l_trainer, l_bush);
            // Three seconds in, the gathering task is running but has not yet produced a berry.
            EngineLoop.RunSeconds(3f);
            Assert.NotNull(l_bush.Stackable.CardTask);
            Assert.Empty(OnBoard("CRD_Berry"));

            // Another 4 seconds, 7 in total, gives the task time to finish.
            EngineLoop.RunSeconds(4f);
            Assert.Single(OnBoard("CRD_Berry"));
            // The gathering uses the bush up and lets the trainer go.
            Assert.Empty(OnBoard("CRD_BerryBush"));
            Assert.Single(OnBoard("CRD_Trainer_1"));
            Assert.Null(l_trainer.Stackable.Parent);
        }

        [Fact]
        public void BerryAndWoodStackedCraftAnHpSkewer()
        {
            StartGame();
            Card l_berry = NewCard("CRD_Berry", -2f, 0f);
            Card l_wood = NewCard("CRD_Wood", 2f, 0f);
            EngineLoop.Frames(10);

            Drag(l_wood, l_berry);
            // Seven game seconds is the time allowed for the stacked pair to finish crafting.
            EngineLoop.RunSeconds(7f);
            Assert.Single(OnBoard("CRD_HpSkewer"));
            Assert.Empty(OnBoard("CRD_Berry"));
            Assert.Empty(OnBoard("CRD_Wood"));
        }

        [Fact]
        public void TheProfessorsBooksLeaveOutABookWhoseConditionFails()
        {
            StartGame(true);
            // An OR group with no conditions never passes.
            ConditionGroupConfig l_never = Asset<ConditionGroupConfig>("Never");
            // The test edits the shared asset's private fields through SetField, giving it an
            // empty condition list in OR mode.
            SetField(l_never, "m_conditions", new List<ConditionConfig>());
            SetField(l_never, "m_allConditionsRequired", false);
            RandomRewardBase l_bubble = Assets.Get<RecipeConfig>("RCP_Books").Results[0];
            l_bubble.condition = l_never;
            // Only the recipe's first result has its condition changed here, and the change is
            // undone in the finally block so later tests see the asset unchanged.
            try
            {
                Drag(NewCard("CRD_Berry", 0f, -3f), OnBoard("CRD_Professor")[0]);
                EngineLoop.RunSeconds(5f);
                Assert.Empty(OnBoard("CRD_Book_Bubble"));
                Assert.Single(OnBoard("CRD_Book_Tackle"));
                Assert.Empty(OnBoard("CRD_Berry"));
                // Once the recipe has finished, the professor no longer holds a task.
                Assert.Null(OnBoard("CRD_Professor")[0].Stackable.CardTask);
            }
            finally
            {
                l_bubble.condition = null;
            }
        }

        [Fact]
        public void ClickingAPackDrawsItsCardsOneByOne()
        {
            StartGame();
            Pack l_pack = CardCreator.Instance.CreatePack(Assets.Get<PackDataConfig>("PCK_Initial"), Vector3.zero);
            List<Pack> l_opened = new List<Pack>();
            // Collects every pack that reports it has finished opening, so the last assert can
            // check that only this pack finished, and only once.
            CardCreator.Instance.OnFinishOpeningPack += l_opened.Add;
            EngineLoop.RunSeconds(1f);

            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(1f);
            // One click deals one card. The three clicks in this test deal the coin, the berry and
            // the wood.
            Assert.Single(CardsInBoardManager.Instance.GetCards());

            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(1f);
            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(2f);
            Assert.Single(OnBoard("CRD_Coin"));
            Assert.Single(OnBoard("CRD_Berry"));
            Assert.Single(OnBoard("CRD_Wood"));
            Assert.Equal(new[] { l_pack }, l_opened);
            Assert.False(l_pack.gameObject.activeSelf);
        }

        [Fact]
        public void TheFirstBoughtStarterPackDealsItsIdeaCard()
        {
            StartGame();
            // The first pack bought in a game (here the starter pack, which deals its cards in order) gives the idea.
            Pack l_pack = CardCreator.Instance.CreatePack(Assets.Get<PackDataConfig>("PCK_Initial"), Vector3.zero, 0, false, true);
            EngineLoop.RunSeconds(1f);

            // Up to 8 clicks are made, stopping as soon as the pack deactivates, so the test does
            // not depend on how many cards the pack holds.
            for (int i = 0; i < 8 && l_pack.gameObject.activeSelf; i++)
            {
                Click(l_pack.transform.position);
                EngineLoop.RunSeconds(1f);
            }
            Assert.False(l_pack.gameObject.activeSelf);
            Assert.Single(OnBoard("CRD_Idea_HpSkewer"));
        }
    }
}
