using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The game's milestones on the Game scene that the host builds: badges and the route events the radio tells of.
    /// </summary>
    public class EventJobTests : GameSceneTest
    {
        [Fact]
        public void ABadgeCardRaisesTheLevelCapOfThePlayersSolbevios()
        {
            StartGame();
            try
            {
                // The player's partner, grown to the cap of a player with no badge, moves into its house.
                Card l_house = NewCard("CRD_House", -3f, -2f);
                Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, 10, false);
                EngineLoop.RunSeconds(1f);
                Drag(l_partner, l_house);
                EngineLoop.RunSeconds(1f);
                Assert.True(l_partner.Fighter.OwnedByPlayer);
                Assert.False(l_partner.Fighter.CanLevelUp(false));

                // A gym's badge card comes onto the board: the badge is the player's and the cap rises.
                NewCard("CRD_Badge_Plant", 3f, -2f);
                EngineLoop.RunSeconds(1f);
                Assert.Single(OnBoard("CRD_Badge_Plant"));
                Assert.True(BadgesManager.Instance.HasBadge(Assets.Get<CardDataConfig>("CRD_Badge_Plant")));
                Assert.True(l_partner.Fighter.CanLevelUp(false));
            }
            finally
            {
                // The cap's badge count lives on the shared asset, as it does over a Unity session.
                Assets.Get<LevelCapConfig>("CFG_LevelCap").BadgesCount = 0;
            }
        }

        [Fact]
        public void OnceEventsAreUnlockedADaysEndPutsAWildSolbevioEventOnARoute()
        {
            StartGame();
            ExplorationPointBehaviour l_route = ExplorationMapManager.Instance.Points.Find(l_p => l_p.RouteData.name == "RTE_Route1");

            // Events unlocked (as a tutorial step does), the radio comes onto the hub; no route has an event yet.
            EventsManager.Instance.UnlockEvents();
            EngineLoop.RunSeconds(1f);
            Assert.Single(OnBoard("CRD_Radio"));
            Assert.False(l_route.HasActiveEvent);

            // The player fast-forwards; at the day's end the catalogue's pool (an event after a day) picks its event for
            // the route, and the next day starts it there.
            Run("key <Keyboard>/f");
            Assert.Equal(2f, GameTime.TimeScale);
            EngineLoop.RunSeconds(GameTime.Instance.SecondsInDay / 2f + 1f);
            Assert.Equal(2, GameTime.Instance.CurrentDay);
            Assert.True(l_route.HasActiveEvent);
        }
    }
}
