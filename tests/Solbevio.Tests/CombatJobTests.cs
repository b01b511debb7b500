using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Core;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Example.Host;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// Fights on the Game scene that the host builds, as the player plays them: the capture kit and its vacuum, the
    /// tent and the Stack PC; the auto-battle with elements, abilities and status effects; knock-out, wipe-out and
    /// healing; XP, passives learnt at a level; gym battles and badges.
    /// </summary>
    public class CombatJobTests : GameSceneTest
    {
        [Fact]
        public void CaptureKitsVacuumCapturesAKnockedOutWildSolbevioAndBringsTheTent()
        {
            StartGame();
            Card l_partner = Partner("BCD_Emberling", 10);
            Card l_wild = NewCard("BCD_Pebblit", 3f, 0f);
            Card l_coin = NewCard("CRD_Coin", -5f, -4f);
            EngineLoop.RunSeconds(1f);

            // A coin on the Capture Kit store buys its pack; two clicks deal the vacuum (and the first bought pack's
            // idea).
            Run(Cmd("drag {0} {1} Capture Kit", l_coin.transform.position), "wait 2");
            Pack l_pack = Assert.Single(UnityEngine.Object.FindObjectsOfType<Pack>());
            Assert.Equal("PCK_Capture", l_pack.PackDataConfig.name);
            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(1f);
            Click(l_pack.transform.position);
            EngineLoop.RunSeconds(1f);
            Card l_vacuum = Assert.Single(OnBoard("CRD_Vacuum"));

            // The partner knocks the wild one out; the vacuum dropped on it captures it, and the first capture puts
            // the tent (the Stack PC's) on the board.
            Drag(l_partner, l_wild);
            WaitUntil(() => l_wild.Fighter.Unconscious, 20f);
            EngineLoop.RunSeconds(1f);
            Drag(l_vacuum, l_wild);
            EngineLoop.RunSeconds(5f);
            Assert.True(l_wild.Fighter.OwnedByPlayer);
            Tent l_tent = CardCreator.Instance.Tent;
            Assert.NotNull(l_tent);
            // Clicks go through the capture's screens (the new card, then its Stackpedia page, closed by its button).
            Run("click 0 3", "wait 3", "click 0 3", "wait 3", "click StackpediaPage/CloseButton", "wait 4");

            // A click on the tent opens the Stack PC.
            Click(l_tent.transform.position);
            EngineLoop.RunSeconds(1f);
            Assert.True(UIManager.Instance.StackPcUI.IsOpen);
        }

        [Fact]
        public void AbilitiesAndStatusEffectsPlayInABattleAndTheWildLoserRunsOffWithItsDrops()
        {
            StartGame(true);
            // A Water starter; an XP card on it levels it past level 2, where it learns its passive, to level 3, where
            // it evolves (a click closes the evolution screen).
            Card l_partner = Partner("BCD_Splashkin", 0);
            List<Fighter> l_unlocked = new List<Fighter>();
            CardsInBoardManager.Instance.OnUnlockAbility += l_unlocked.Add;
            Card l_xp = NewCard("CRD_XpCard", 3f, -2f);
            EngineLoop.RunSeconds(1f);
            Drag(l_xp, l_partner);
            WaitUntil(() => UIManager.Instance.EvolutionCardUI.IsActive, 15f);
            Run("wait 6", "click 0 0");
            WaitUntil(() => !IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING, 15f);
            Assert.True(l_partner.Fighter.Level >= 2);
            Assert.Equal(new[] { l_partner.Fighter }, l_unlocked);

            List<StatusEffectConfig.StatusEffectType> l_onPartner = new List<StatusEffectConfig.StatusEffectType>();
            l_partner.Fighter.OnAddStatusEffect += l_f => l_onPartner.AddRange(Types(l_f));
            Card l_wild = NewCard("BCD_Pebblit", 3f, 1f);
            EngineLoop.RunSeconds(1f);
            int l_attack = l_wild.Fighter.AttackPower;
            string l_log = Logged(() =>
            {
                // In the arena the player clicks the partner's ability button (Splash: the foe is soaked, its attack
                // halved); the partner's passive guards it when it is hit.
                Drag(l_partner, l_wild);
                EngineLoop.RunSeconds(2f);
                // The button sits below the card and follows it as it strikes, so the pointer goes to it where it is.
                for (int i = 0; i < 5 && !Types(l_wild.Fighter).Contains(StatusEffectConfig.StatusEffectType.WEAKENED); i++)
                {
                    Vector3 l_button = l_partner.transform.position + new Vector3(0f, -1.3f, 0f);
                    Run(Cmd("move {0} {1}", l_button), "frames 2", Cmd("click {0} {1}", l_button), "wait 0.3");
                }
                Assert.Contains(StatusEffectConfig.StatusEffectType.WEAKENED, Types(l_wild.Fighter));
                Assert.Equal(l_attack / 2, l_wild.Fighter.AttackPower);
                WaitUntil(() => l_wild.Fighter.Unconscious, 20f);
            });
            Assert.Contains("SFX/AbilityUse", l_log);
            // Rock hits on Water are weak.
            Assert.Contains("SFX/AttackRockWeak", l_log);
            Assert.Contains(StatusEffectConfig.StatusEffectType.DEFENSE, l_onPartner);
            // Saved from the pause menu while the partner is still guarded.
            string l_partnerName = l_partner.CardBehavior.Config.name;
            Assert.Contains(StatusEffectConfig.StatusEffectType.DEFENSE, Types(l_partner.Fighter));
            Run("key <Keyboard>/escape", "wait 0.5", "click PauseUI/SaveButton", "wait 3", "click PauseUI/ResumeButton", "wait 1");

            // Knocked out, the wild one wakes after its time, runs off and drops an XP card and a berry.
            EngineLoop.RunSeconds(l_wild.Fighter.Behavior.BattleCardDataConfig.UnconsciousTime + 3f);
            Assert.Empty(OnBoard("BCD_Pebblit"));
            Assert.Single(OnBoard("CRD_XpCard"));

            // The save loads back whole, the partner guarded again.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
            EngineLoop.Frames(30);
            Assert.Contains(StatusEffectConfig.StatusEffectType.DEFENSE, Types(Assert.Single(OnBoard(l_partnerName)).Fighter));
            Assert.Single(OnBoard("BCD_Pebblit"));
        }

        [Fact]
        public void AStatusEffectAddedAfterAnotherEndsLeavesTheOthersBonusAndARenewedOnHitEffectStillHeals()
        {
            StartGame();
            Fighter l_fighter = Partner("BCD_Splashkin", 10).Fighter;
            StatusEffectBehavior l_effects = l_fighter.StatusEffectBehaviour;
            float l_defense = l_fighter.Defense;

            // Soaked, then guarded (+0.3 defense); the soak is washed off and a brittleness (-0.1 defense) comes and
            // goes: the guard's bonus stays through both.
            l_effects.AddStatusEffect(Assets.Get<ApplyStatusEffectEffectConfig>("EFF_Soak").statusEffect, 0.5f, 8f);
            l_effects.AddStatusEffect(Assets.Get<ApplyStatusEffectEffectConfig>("EFF_Guard").statusEffect, 0.3f, 5f);
            l_effects.RemoveStatusEffect(StatusEffectConfig.StatusEffectType.WEAKENED);
            l_effects.AddStatusEffect(Effect(StatusEffectConfig.StatusEffectBuffType.NEGATIVE, StatusEffectConfig.StatusEffectType.ENVENOMED,
                StatusEffectConfig.StatusEffectOccurrence.ONCE, Solbevio.SO.Attribute.Defense, StatusEffectConfig.StatusEffectOperation.ADD_VALUE), -0.1f, 0f);
            Assert.Equal(l_defense + 0.2f, l_fighter.Defense, 3);
            l_effects.RemoveStatusEffect(StatusEffectConfig.StatusEffectType.ENVENOMED);
            Assert.Equal(l_defense + 0.3f, l_fighter.Defense, 3);

            // A regrowth (each hit taken heals half its damage) renewed before a hit still heals on the next one.
            l_fighter.TakeDamage(30, Element.None, out bool _, out AttackStrength _, 0f, 0f, false);
            StatusEffectConfig l_regrowth = Effect(StatusEffectConfig.StatusEffectBuffType.POSITIVE, StatusEffectConfig.StatusEffectType.HEALING,
                StatusEffectConfig.StatusEffectOccurrence.ON_HIT, Solbevio.SO.Attribute.Current_Health, StatusEffectConfig.StatusEffectOperation.HIT_PERCENTAGE);
            l_effects.AddStatusEffect(l_regrowth, 0.5f, 0f);
            l_effects.AddStatusEffect(l_regrowth, 0.5f, 0f);
            int l_health = l_fighter.CurrentHealth;
            l_fighter.OnDamageTaken(20f);
            Assert.Equal(l_health + 10, l_fighter.CurrentHealth);
        }

        private static StatusEffectConfig Effect(StatusEffectConfig.StatusEffectBuffType p_buffType, StatusEffectConfig.StatusEffectType p_type,
            StatusEffectConfig.StatusEffectOccurrence p_occurrence, Solbevio.SO.Attribute p_attribute, StatusEffectConfig.StatusEffectOperation p_operation)
        {
            return new StatusEffectConfig { buffType = p_buffType, statusEffectType = p_type, occurrence = p_occurrence, attribute = p_attribute, operation = p_operation };
        }

        [Fact]
        public void AnHpSkewerRevivesAPartnerKnockedOutByAStrongerFoe()
        {
            StartGame();
            Card l_partner = Partner("BCD_Splashkin", 0);
            Card l_wild = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Zapling"), null, false, new Vector3(3f, 1f, 0f), 0f, 0f, 6, false);
            EngineLoop.RunSeconds(1f);
            string l_log = Logged(() =>
            {
                Drag(l_partner, l_wild);
                WaitUntil(() => l_partner.Fighter.Unconscious, 20f);
            });
            // Thunder hits on Water are strong.
            Assert.Contains("SFX/AttackThunderStrong", l_log);
            EngineLoop.RunSeconds(2f);
            Assert.False(l_partner.Fighter.IsFighting);
            Assert.Equal(0, l_partner.Fighter.CurrentHealth);

            // A skewer dropped on the knocked-out partner is eaten: it comes round with the skewer's health.
            Card l_skewer = NewCard("CRD_HpSkewer", -3f, -4f);
            EngineLoop.RunSeconds(1f);
            Drag(l_skewer, l_partner);
            EngineLoop.RunSeconds(4f);
            Assert.Empty(OnBoard("CRD_HpSkewer"));
            Assert.False(l_partner.Fighter.Unconscious);
            Assert.Equal(10, l_partner.Fighter.CurrentHealth);
        }

        [Fact]
        public void AKnockedOutPartnerHitAgainIsNotKnockedOutTwice()
        {
            StartGame();
            Card l_partner = Partner("BCD_Splashkin", 0);
            Card l_wild = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Zapling"), null, false, new Vector3(3f, 1f, 0f), 0f, 0f, 6, false);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_wild);
            WaitUntil(() => l_partner.Fighter.Unconscious, 20f);
            EngineLoop.RunSeconds(2f);

            // A route's lightning hits the player's fighters, a knocked-out one too.
            int l_knockOuts = 0;
            l_partner.Fighter.OnSolbevioKnockedOut += _ => l_knockOuts++;
            l_partner.Fighter.TakeDamage(3, Element.Thunder, out bool l_defeated, out _, 0f, 0f, false);
            EngineLoop.RunSeconds(1f);
            Assert.False(l_defeated);
            Assert.Equal(0, l_knockOuts);
        }

        [Fact]
        public void APartnerKnockedOutOnARouteShowsTheKnockOutScreenAndTheWipedOutTeamGoesHome()
        {
            StartGame();
            NewCard("CRD_Trainer_2", 0f, 2f);
            Card l_partner = Partner("BCD_Splashkin", 0);
            GameDataManager.Instance.AddAdventurePoints(3);
            Vector3 l_from = l_partner.transform.position;
            Run(Cmd("drag {0} {1} BackpackSlot0", l_from), "wait 1", "click ExploreButton", "wait 1", "click ExploreButton", "wait 3",
                "click Point_RTE_Route1", "click GoToExplorationButton", "wait 5");
            Assert.Same(Board.RouteA, Board.Current);
            Assert.Single(OnBoard("CRD_Rival"));
            Assert.Single(OnBoard("CRD_Gym_Plant"));

            // The partner, pressed out of the backpack and let go onto the wild Zapling, loses to it.
            Card l_wild = OnBoard("BCD_Zapling")[0];
            Run("move 100 -1", "press <Mouse>/leftButton", "click BackpackSlot0", Cmd("move {0} {1}", l_wild.transform.position),
                "release <Mouse>/leftButton");
            WaitUntil(() => l_partner.Fighter.Unconscious, 30f);

            // The knock-out screen; once its prompt shows, a click ends it: the team is wiped out, put back in the
            // backpack, and the compass (Go) takes it home.
            EngineLoop.RunSeconds(7f);
            Assert.Contains("All your Solbevios were defeated!", Run("show"));
            Run("click 100 0", "wait 4");
            Assert.False(UIManager.Instance.ExploreUI.CardSlots[0].ContainsConsciousSolbevio());
            Run("click ExploreButton", "wait 6");
            Assert.Same(Board.Hub, Board.Current);
            Assert.Equal(0, l_partner.Fighter.CurrentHealth);
        }

        [Fact]
        public void ThePlantGymLeadersTeamBeatenItsBadgeDropsAndRaisesTheLevelCap()
        {
            StartGame(true);
            // The partner at the level cap of a player with no badge: an XP card dropped on it warns of the cap.
            Card l_partner = Partner("BCD_Blazling", 3);
            List<Fighter> l_capped = new List<Fighter>();
            CardsInBoardManager.Instance.OnLevelCapReached += l_capped.Add;
            Card l_xp = NewCard("CRD_XpCard", 3f, -2f);
            EngineLoop.RunSeconds(1f);
            Drag(l_xp, l_partner);
            EngineLoop.RunSeconds(2f);
            Assert.Equal(new[] { l_partner.Fighter }, l_capped);
            Card l_gym = NewCard("CRD_Gym_Plant", 3f, 0f);
            EngineLoop.RunSeconds(1f);

            // The player's trainer on the gym: the leader's intro screen, which goes, and its team.
            Drag(OnBoard("CRD_Trainer_2")[0], l_gym);
            Assert.Contains("TrainerBattleUI/RivalNameTXT: Plant Gym", Run("wait 3", "show"));
            Assert.DoesNotContain("TrainerBattleUI", Run("wait 9", "show"));
            Card l_member = Assert.Single(OnBoard("BCD_Sproutle"));
            Assert.True(l_member.Fighter.OwnedByTrainer);

            // The partner beats the team: the gym's victory, and the leader leaves its badge.
            Drag(l_partner, l_member);
            WaitUntil(() => BadgesManager.Instance.HasBadge(Assets.Get<CardDataConfig>("CRD_Badge_Plant")), 30f);

            // The badge raised the cap (a click closes the badge's dialog): the XP card now levels the partner up.
            Run("wait 6", "click 0 3", "wait 3");
            Drag(l_xp, l_partner);
            WaitUntil(() => l_partner.Fighter.Level == 4, 15f);
        }

        [Fact]
        public void ASecondSolbevioDroppedOnTheFoeJoinsItsPartnersBattle()
        {
            StartGame();
            Card l_partner = Partner("BCD_Emberling", 10);
            Card l_second = Partner("BCD_Splashkin", 10, 0f);
            Card l_wild = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Zapling"), null, false, new Vector3(3f, 1f, 0f), 0f, 0f, 8, false);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_wild);
            EngineLoop.RunSeconds(2f);
            CombatArena l_arena = l_partner.Fighter.CombatArena;
            Assert.NotNull(l_arena);

            // The second one let go on the fighting foe takes the arena's free ally slot.
            Drag(l_second, l_wild);
            EngineLoop.RunSeconds(2f);
            Assert.Same(l_arena, l_second.Fighter.CombatArena);
            Assert.Equal(new[] { l_partner.Fighter, l_second.Fighter }, l_arena.allies);
            WaitUntil(() => l_wild.Fighter.Unconscious, 30f);
        }

        /// <summary>
        /// The player's partner of that config and level, moved into its house (the team's one slot).
        /// </summary>
        private static Card Partner(string p_config, int p_level, float p_x = -3f)
        {
            Card l_house = NewCard("CRD_House", p_x, -2f);
            Card l_partner = CardCreator.Instance.Create(Assets.Get<CardDataConfig>(p_config), null, true, new Vector3(p_x, 1f, 0f), 0f, 0f, p_level, false);
            EngineLoop.RunSeconds(1f);
            Drag(l_partner, l_house);
            EngineLoop.RunSeconds(1f);
            Vector3 l_at = l_partner.transform.position;
            Run(Cmd("drag {0} {1} " + p_x.ToString(CultureInfo.InvariantCulture) + " 1", l_at), "wait 1");
            Assert.True(l_partner.Fighter.OwnedByPlayer);
            return l_partner;
        }

        private static List<StatusEffectConfig.StatusEffectType> Types(Fighter p_fighter)
        {
            return p_fighter.StatusEffectBehaviour.GetStatusEffects.ConvertAll(l_effect => l_effect.Config.statusEffectType);
        }

        private static void WaitUntil(Func<bool> p_done, float p_seconds)
        {
            for (float l_t = 0f; l_t < p_seconds && !p_done(); l_t += 0.5f)
            {
                EngineLoop.RunSeconds(0.5f);
            }
            Assert.True(p_done());
        }

        private static string Cmd(string p_format, Vector3 p_at)
        {
            return string.Format(CultureInfo.InvariantCulture, p_format, p_at.x, p_at.y);
        }
    }
}
