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

        [Fact]
        public void OnceEventsAreUnlockedADaysEndPutsAnEventOnARouteThatTheRadioTellsOf()
        {
            StartGame();
            ExplorationJobTests.PartnerInBackpack();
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

            // On the map, Route 1's hint shows while that event (a wild Solbevio) runs; the map's close button brings
            // the hub back.
            string l_map = null;
            Assert.DoesNotContain("Exception", Logged(() => l_map = Run("click ExploreButton", "wait 1", "click ExploreButton", "wait 3", "hover Point_RTE_Route1", "wait 1", "show")));
            Assert.Contains("MapUI/RouteNameText: Route 1", l_map);
            Run("click MapUI/CloseButton", "wait 2");
            Assert.False(IsMapOpen.MAP_OPEN);

            // Once that one is over, a later day starts the pool's other event (foil cards), which the radio tells of.
            Vector3 l_radio = OnBoard("CRD_Radio")[0].transform.position;
            EngineLoop.RunSeconds(GameTime.Instance.SecondsInDay);
            string l_hint = Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "move {0} {1}", l_radio.x, l_radio.y), "wait 1", "show");
            Assert.Contains("FlavourText: Foil cards turn up more often - Route 1 (", l_hint);
        }

        [Fact]
        public void ARivalTrainerSendsOutItsTeamAndLeavesOnceThePartnerKnocksItOut()
        {
            StartGame(true);
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 0f, 0f), 0f, 0f, 10, false);
            Card l_rival = NewCard("CRD_Rival", 3f, 0f);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);

            // The player's trainer dropped on the rival starts the battle: both trainers take their places in the
            // arena and the rival summons its team (one Pebblit, not a wild one); the player's inputs come back once
            // the intro's camera lets go.
            Drag(OnBoard("CRD_Trainer_2")[0], l_rival);
            EngineLoop.RunSeconds(4f);
            Assert.True(l_rival.TrainerComponent.IsFighting);
            Card l_member = Assert.Single(OnBoard("BCD_Pebblit"));
            Assert.False(l_member.Fighter.IsWild);

            // The partner fights the team's last member; once it is knocked out the rival is defeated and leaves.
            Drag(l_partner, l_member);
            for (int i = 0; i < 20 && OnBoard("CRD_Rival").Count > 0; i++)
            {
                EngineLoop.RunSeconds(1f);
            }
            Assert.Empty(OnBoard("CRD_Rival"));
            Assert.False(l_partner.Fighter.Unconscious);
        }
    }
}
