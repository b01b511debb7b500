using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The player's card jobs on the hub board of the Game scene that the host builds, after the intro.
    /// </summary>
    public class CardJobTests : EngineTest
    {
        /// <summary>
        /// The Game scene as the host builds it, left as the intro's end leaves it: the intro's cards gone, the start
        /// walls open, game time running.
        /// </summary>
        private static void StartGame()
        {
            if (Assets.Loaded.Count == 0)
            {
                Assets.LoadAll(Assets.DataDir);
            }
            Program.RegisterScenes();
            SceneManager.LoadScene("Game");
            EngineLoop.Frames(30);

            foreach (Card l_card in CardsInBoardManager.Instance.GetCards())
            {
                // Each intro step takes its listener off the professor when it ends; the pool reuses the card.
                l_card.Stackable.onReceiveStackable.RemoveAllListeners();
                l_card.RemoveCardsAttachedAndEndTasks();
                l_card.Despawn();
            }
            Object.FindObjectOfType<GameInitializer>().SetGameStartWallsState(false);
            GameTime.Instance.Initialize();
            IsSolbevioSelected.SELECTED = true;
            Tutorial.IN_INTRO = false;
            EngineLoop.Frames(30);
        }

        private static Card NewCard(string p_config, float p_x, float p_y)
        {
            return CardCreator.Instance.Create(Assets.Get<CardDataConfig>(p_config), new Vector3(p_x, p_y, 0f), 0f, 0f, false);
        }

        /// <summary>
        /// The player drags what lies at one board position onto another (the host's drag).
        /// </summary>
        private static void Drag(Card p_card, Card p_onto)
        {
            Vector3 l_from = p_card.transform.position;
            Vector3 l_to = p_onto.transform.position;
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", l_from.x, l_from.y, l_to.x, l_to.y), TextWriter.Null);
        }

        private static void Click(Vector3 p_at)
        {
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", p_at.x, p_at.y), TextWriter.Null);
        }

        private static List<Card> OnBoard(string p_config)
        {
            return CardsInBoardManager.Instance.GetCards(Assets.Get<CardDataConfig>(p_config));
        }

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
            Assert.Same(l_wood.Stackable, l_otherWood.Stackable.Parent);
            Assert.Equal(2, l_wood.StackCount);

            // A coin stacks only on money.
            Drag(l_coin, l_wood);
            EngineLoop.RunSeconds(2f);
            Assert.Null(l_coin.Stackable.Parent);
            Assert.Null(l_otherWood.Stackable.Child);
            Assert.Equal(2, l_wood.StackCount);
        }

        [Fact]
        public void TrainerOnABushGathersABerryOverGameTime()
        {
            StartGame();
            Card l_bush = NewCard("CRD_BerryBush", -2f, 0f);
            Card l_trainer = NewCard("CRD_Trainer_1", 2f, 0f);
            EngineLoop.Frames(10);

            Drag(l_trainer, l_bush);
            EngineLoop.RunSeconds(3f);
            Assert.NotNull(l_bush.Stackable.CardTask);
            Assert.Empty(OnBoard("CRD_Berry"));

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
            EngineLoop.RunSeconds(7f);
            Assert.Single(OnBoard("CRD_HpSkewer"));
            Assert.Empty(OnBoard("CRD_Berry"));
            Assert.Empty(OnBoard("CRD_Wood"));
        }

        [Fact]
        public void ClickingAPackDrawsItsCardsOneByOne()
        {
            StartGame();
            Pack l_pack = CardCreator.Instance.CreatePack(Assets.Get<PackDataConfig>("PCK_Initial"), Vector3.zero);
            List<Pack> l_opened = new List<Pack>();
            CardCreator.Instance.OnFinishOpeningPack += l_opened.Add;
            EngineLoop.RunSeconds(1f);

            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(1f);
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
    }
}
