using System.Globalization;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Data;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// Trips out of the hub on the Game scene that the host builds: the routes that open on the way, the hazards of
    /// the routes, and the way home.
    /// </summary>
    public class ExplorationJobTests : GameSceneTest
    {
        /// <summary>
        /// The partner in the backpack, the compass and its preparation screen, the map open.
        /// </summary>
        private static void OpenMapFromHub(bool p_toDayTwo = false, int p_level = 5)
        {
            StartGame();
            NewCard("CRD_Trainer_2", 0f, 2f);
            PartnerInBackpack(p_level);
            if (p_toDayTwo)
            {
                // The player fast-forwards to the second day.
                Run("key <Keyboard>/f");
                EngineLoop.RunSeconds(GameTime.Instance.SecondsInDay / 2f + 1f);
                Run("key <Keyboard>/f");
            }
            Run("click ExploreButton", "wait 1", "click ExploreButton", "wait 3");
            Assert.True(IsMapOpen.MAP_OPEN);
        }

        /// <summary>
        /// A Splashkin of the given level moved into its house, then into the backpack, with adventure points to explore.
        /// </summary>
        internal static void PartnerInBackpack(int p_level = 5)
        {
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Splashkin"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, p_level, false);
            GameDataManager.Instance.AddAdventurePoints(3);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);
            Vector3 l_from = l_partner.transform.position;
            Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} BackpackSlot0", l_from.x, l_from.y - 0.9f), "wait 1");
        }

        /// <summary>
        /// The partner pressed out of the backpack and let go onto a card of the route board.
        /// </summary>
        private static void PartnerOutOfBackpackOnto(Card p_card)
        {
            Vector3 l_board = Board.Current.transform.position;
            Vector3 l_to = p_card.transform.position;
            Run(string.Format(CultureInfo.InvariantCulture, "move {0} {1}", l_board.x, l_board.y - 1f), "press <Mouse>/leftButton", "click BackpackSlot0",
                string.Format(CultureInfo.InvariantCulture, "move {0} {1}", (l_board.x + l_to.x) / 2f, (l_board.y + l_to.y) / 2f),
                string.Format(CultureInfo.InvariantCulture, "move {0} {1}", l_to.x, l_to.y - 0.2f), "release <Mouse>/leftButton", "wait 1");
        }

        /// <summary>
        /// Game time runs until the partner's battles with the wild Solbevios that chase it are over.
        /// </summary>
        private static void UntilTheWildOnesAreKnockedOut(Card p_partner)
        {
            for (int i = 0; i < 40 && (p_partner.Fighter.IsFighting || CardsInBoardManager.Instance.GetCards(true).Exists(l_c => l_c.Fighter != null && l_c.Fighter.IsWild && !l_c.Fighter.Unconscious)); i++)
            {
                EngineLoop.RunSeconds(1f);
            }
        }

        [Fact]
        public void RocksAndTrailOnRoute1OpenRoute2AndTheTrainerComesHome()
        {
            // A partner at the level cap, a point more and a long day (the desert heats only by day): the wild Solbevios
            // chase the partner, and their battles take time.
            OpenMapFromHub(false, 10);
            GameDataManager.Instance.AddAdventurePoints(1);
            SetField(GameTime.Instance, "m_secondsInDay", 600f);
            ExplorationMapManager l_map = ExplorationMapManager.Instance;
            ExplorationPointBehaviour l_route2 = l_map.Points.Find(l_p => l_p.RouteData.name == "RTE_Route2");
            ExplorationRouteBehaviour l_blocked = l_map.Routes.Find(l_r => l_r.PointB == l_route2);

            // Route 2 needs a badge from the hub: refused, and its line from Route 1 is blocked by the rocks.
            Run("click Point_RTE_Route2", "wait 1");
            Assert.False(l_route2.IsSelected);
            Assert.True(l_blocked.IsBlocked);
            Run("click Point_RTE_Route1", "click GoToExplorationButton", "wait 6");
            Assert.Same(Board.RouteA, Board.Current);

            // The route's pack deals the trail and Route 2's card; the partner smashes the rocks, then follows the trail.
            for (int i = 0; i < 2; i++)
            {
                Click(CardsInBoardManager.Instance.GetPacksInBoard()[0].transform.position);
                EngineLoop.RunSeconds(1.5f);
            }
            PartnerOutOfBackpackOnto(OnBoard("CRD_Rocks")[0]);
            // The wild Pebblit and Zapling chase the partner off the rocks; it knocks them out and goes back on.
            Card l_partner = OnBoard("BCD_Splashkin")[0];
            UntilTheWildOnesAreKnockedOut(l_partner);
            Drag(l_partner, OnBoard("CRD_Rocks")[0]);
            EngineLoop.RunSeconds(7f);
            Assert.Empty(OnBoard("CRD_Rocks"));
            Drag(l_partner, OnBoard("CRD_Trail")[0]);
            EngineLoop.RunSeconds(7f);
            Assert.Empty(OnBoard("CRD_Trail"));

            // Keep exploring: the preparation screen, then the map, where the rocks' blocker goes; Route 2 is reached.
            Run("click ExploreButton", "wait 3", "click ExploreButton", "wait 6");
            Assert.False(l_blocked.IsBlocked);
            Run("click Point_RTE_Route2", "wait 1", "click GoToExplorationButton", "wait 8");
            Assert.Same(Board.RouteB, Board.Current);
            Assert.Equal("RTE_Route2", Board.Current.routeDataConfig.name);

            // The desert heats the partner on the board (on the trainer).
            PartnerOutOfBackpackOnto(CardCreator.Instance.TrainerCard);
            EngineLoop.RunSeconds(2f);
            Assert.True(l_partner.RouteMechanicsBehavior.HasHeat);

            // Home: the trainer comes back to the hub's centre, not the route's.
            Run("click ReturnToHubBtn", "wait 1", "click Prompt/ConfirmButton", "wait 1", "click ExploreButton", "wait 5");
            Assert.Same(Board.Hub, Board.Current);
            Card l_trainer = CardCreator.Instance.TrainerCard;
            Assert.Equal(0f, l_trainer.transform.position.magnitude, 3);
            Assert.True(CardsInBoardManager.Instance.IsCardInCurrentBoard(l_trainer));
        }

        [Fact]
        public void SootCorruptsRoute4AndItsRiftIsPurified()
        {
            // On the second day soot is unlocked (its tutorial step) and corrupts Route 4.
            OpenMapFromHub(true);
            RouteDataConfig l_route4 = Assets.Get<RouteDataConfig>("RTE_Route4");
            Assert.Contains(l_route4, ExplorationManager.Instance.CorruptedPoints);
            Run("click Point_RTE_Route4", "wait 1", "click GoToExplorationButton", "wait 6");
            Assert.Same(l_route4, Board.Current.routeDataConfig);

            // The rift on the route: the partner's route task opens its preparation screen, Go takes the team in.
            PartnerOutOfBackpackOnto(OnBoard("CRD_SootRift")[0]);
            EngineLoop.RunSeconds(6f);
            Run("click ExploreButton", "wait 8");
            Assert.Equal("RTE_SootRift", Board.Current.routeDataConfig.name);
            Assert.True(IsExploring.SOOT_RIFT);

            // The partner purifies the rift's totem: the rift closes and Route 4 is clean.
            PartnerOutOfBackpackOnto(OnBoard("CRD_SootTotem")[0]);
            EngineLoop.RunSeconds(10f);
            Assert.Same(l_route4, Board.Current.routeDataConfig);
            Assert.False(IsExploring.SOOT_RIFT);
            Assert.DoesNotContain(l_route4, ExplorationManager.Instance.CorruptedPoints);
        }

        [Fact]
        public void Route3FreezesTheTrainerAndItsLooseRocksBringARockSlide()
        {
            OpenMapFromHub();
            Run("click Point_RTE_Route3", "wait 1", "click GoToExplorationButton", "wait 6");
            Assert.Equal("RTE_Route3", Board.Current.routeDataConfig.name);
            Assert.True(RouteMechanicsManager.Instance.IsRockSlideActive);
            Card l_trainer = CardCreator.Instance.TrainerCard;
            for (int i = 0; i < 12 && !l_trainer.RouteMechanicsBehavior.IsFrozen; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            Assert.True(l_trainer.RouteMechanicsBehavior.IsFrozen);

            // Three clicks break the ice.
            for (int i = 0; i < 3; i++)
            {
                Click(l_trainer.transform.position);
                EngineLoop.RunSeconds(0.3f);
            }
            Assert.False(l_trainer.RouteMechanicsBehavior.IsFrozen);

            // The rocks' points fill up: the slide sends the team home.
            for (int i = 0; i < 15 && RouteMechanicsManager.Instance.CurrentRockSlidePoints > 0f; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            EngineLoop.RunSeconds(1f);
            Assert.Contains("A rock slide closed the route", Run("show"));
            Run("click ExploreButton", "wait 5");
            Assert.Same(Board.Hub, Board.Current);
        }

        [Fact]
        public void TravelFromSnowyRoute3ToThunderRoute4EndsTheSnow()
        {
            OpenMapFromHub();
            Run("click Point_RTE_Route3", "wait 1", "click GoToExplorationButton", "wait 6");
            Assert.True(RouteMechanicsManager.Instance.IsSnowRouteActive);

            // The board's call as the team travels on from Route 3 to Route 4.
            RouteMechanicsManager.Instance.BoardChanged(Assets.Get<RouteDataConfig>("RTE_Route4"), false);
            Assert.False(RouteMechanicsManager.Instance.IsSnowRouteActive);
        }

        [Fact]
        public void RockSlideWarningKeepsShakingWhileThePointsRiseAboveItsLimit()
        {
            StartGame();
            RouteMechanicsUI l_meter = UIManager.Instance.RouteMechanicsUI;
            Transform l_warning = SceneWiring.Get<Transform>(l_meter, "m_warningIMG");
            l_meter.ShowRockSlideWarning(80f);
            // Each point the rocks add updates the meter; past its limit the warning shakes.
            l_meter.SetRockSlidePoints(90f);
            l_meter.SetRockSlidePoints(91f);
            EngineLoop.RunSeconds(0.5f);
            Vector3 l_shaken = l_warning.localPosition;
            EngineLoop.RunSeconds(0.5f);
            Assert.NotEqual(l_shaken, l_warning.localPosition);
            l_meter.HideRockSlideWarning();
        }

        [Fact]
        public void Route4ThrowsThunder()
        {
            OpenMapFromHub();
            Run("click Point_RTE_Route4", "wait 1", "click GoToExplorationButton", "wait 6");
            Assert.Equal("RTE_Route4", Board.Current.routeDataConfig.name);
            Component l_mechanics = RouteMechanicsManager.Instance;
            SpriteRenderer l_warning = SceneWiring.Get<SpriteRenderer>(l_mechanics, "m_thunderWarningSprite");
            bool l_warned = false;
            for (int i = 0; i < 120 && !l_warned; i++)
            {
                EngineLoop.RunSeconds(0.1f);
                l_warned = l_warning.gameObject.activeSelf;
            }
            Assert.True(l_warned);

            // The strike falls where the warning was.
            Component l_strike = SceneWiring.Get<Component>(l_mechanics, "m_thunderParticle");
            EngineLoop.RunSeconds(2.5f);
            Assert.True(l_strike.gameObject.activeSelf);
            Assert.Equal(l_warning.transform.position, l_strike.transform.position);
        }
    }
}
