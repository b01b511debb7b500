using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Solbevio.Cards;
using Solbevio.Core;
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
    /// The player's progress on the Game scene that the host builds, after the intro: board missions, creatures
    /// growing and evolving, badges.
    /// </summary>
    public class ProgressJobTests : GameSceneTest
    {
        [Fact]
        public void DayEndBringsAMissionThatAnHpSkewerCompletesForItsReward()
        {
            StartGame();
            List<Mission> l_completed = new List<Mission>();
            MissionManager.Instance.onCompleteMission += l_completed.Add;
            // Coins enough that the day's end doesn't find the player out of cards.
            for (int i = 0; i < 3; i++)
            {
                NewCard("CRD_Coin", -4f + i, 3f);
            }

            // At the day's end the board gets a mission from the catalogue's pool.
            EngineLoop.RunSeconds(GameTime.Instance.SecondsInDay + 1f);
            Card l_missionCard = Assert.Single(OnBoard("CRD_Mission"));
            Mission l_mission = l_missionCard.Mission;
            Assert.Equal("MIS_FirstMission", l_mission.MissionDataConfig.name);
            Assert.False(l_mission.IsCompleted);

            // The skewer it asks for, dropped on it, is used up by the mission's task; the mission completes, pays
            // its coin and leaves the board, and play goes on.
            Card l_skewer = NewCard("CRD_HpSkewer", 3f, -2f);
            EngineLoop.RunSeconds(1f);
            Drag(l_skewer, l_missionCard);
            EngineLoop.RunSeconds(7f);
            Assert.Equal(new[] { l_mission }, l_completed);
            Assert.Empty(OnBoard("CRD_HpSkewer"));
            Assert.Equal(4, OnBoard("CRD_Coin").Count);
            Assert.Empty(OnBoard("CRD_Mission"));
            Assert.False(IsAnimating.IS_ANIMATING);
            Assert.True(IsPauseEnabled.PAUSE_ENABLED);
        }

        [Fact]
        public void XpCardLevelsAStarterUpToItsEvolutionLevelAndItEvolves()
        {
            StartGame();
            // The player's partner (a starter one level short of its evolution) moves into its house, then is taken
            // off it.
            Card l_house = NewCard("CRD_House", -3f, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(-3f, 2f, 0f), 0f, 0f, 2, false);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);
            Vector3 l_at = l_partner.transform.position;
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} 2 2", l_at.x, l_at.y), TextWriter.Null);
            Card l_xp = NewCard("CRD_XpCard", 3f, -2f);
            EngineLoop.RunSeconds(1f);
            Assert.True(l_partner.Fighter.OwnedByPlayer);

            // An XP card dropped on it slides under it; its task uses the card up and the XP levels the partner up to
            // its evolution level, which opens the evolution screen.
            Drag(l_xp, l_partner);
            EngineLoop.RunSeconds(4f);
            Assert.Empty(OnBoard("CRD_XpCard"));
            Assert.Equal(3, l_partner.Fighter.Level);
            Assert.True(UIManager.Instance.EvolutionCardUI.IsActive);

            // At the reveal the card becomes its next form; a click closes the screen.
            EngineLoop.RunSeconds(6f);
            Commands.Execute("click 0 0", TextWriter.Null);
            EngineLoop.RunSeconds(3f);
            Assert.False(UIManager.Instance.EvolutionCardUI.IsActive);
            Assert.False(IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING);
            Assert.Equal("BCD_Blazling", l_partner.CardBehavior.Config.name);
            Assert.Equal(3, l_partner.Fighter.Level);
            Assert.True(l_partner.Fighter.OwnedByPlayer);
        }
    }
}
