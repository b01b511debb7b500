/*
 * These tests play the inspect view, equipment, ability books, keyword hints, the recipe book and
 * the Stackpedia through the host's text commands, then check the scene's objects and the text
 * that "show" prints as "path: text" lines. StartGameWithSplashkin leaves a level-0 Splashkin at
 * (3, 0), so most tests open the inspect view with "move 3 0" and a right click. Skill reads the
 * ability that one of the view's slots holds, and EquippedSkills reads the creature's equipped
 * active abilities by name. Each test's waits give animations and timed tasks time to finish
 * before its assertions.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.UI;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The inspect view, equipment, ability books, the keyword hints and the Stackpedia's pages, played
    /// through the host on the Game scene after the intro (the professor at (-4, 2), the trainer at (-2, 2)).
    /// </summary>
    public class InspectJobTests : GameSceneTest
    {
        // The player's Splashkin (level 0), moved into its house (at (4, -3)) and taken off it to (3, 0).
        private static Card StartGameWithSplashkin()
        {
            StartGame(true);
            Card l_house = NewCard("CRD_House", 4f, -3f);
            Card l_creature = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Splashkin"), null, true, new Vector3(1f, -1f, 0f), 0f, 0f, 0, false);
            // One second lets the new card settle on the board before it is dragged onto the
            // house.
            EngineLoop.RunSeconds(1f);
            Drag(l_creature, l_house);
            EngineLoop.RunSeconds(1f);
            // The position is read after the move into the house, because the house decides where
            // the creature now sits, and the drag command has to start from that point.
            Vector3 l_at = l_creature.transform.position;
            // InvariantCulture keeps the coordinates written with a dot as the decimal separator,
            // whatever the machine's locale, so the command parser reads them as numbers.
            Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} 3 0", l_at.x, l_at.y), "wait 1");
            return l_creature;
        }

        /// <summary>
        /// The slot is read from the view's private field by name; "?." gives null when the slot
        /// holds no ability config, so an empty slot compares as null.
        /// </summary>
        private static string Skill(string p_slot) => SceneWiring.Get<AbilitySlotUI>(UIManager.Instance.InspectCardUI, p_slot).AbilityConfig?.name;

        /// <summary>
        /// ConvertAll keeps the list's order, so the assertions also check which skill sits in
        /// which slot.
        /// </summary>
        private static List<string> EquippedSkills(Card p_creature) => p_creature.AbilityBehaviour.EquippedActiveAbilities.ConvertAll(p_ability => p_ability.ability.name);

        [Fact]
        public void ACreatureThenABerryAreInspectedAndClosedAndThePauseMenuOpensAfter()
        {
            Card l_creature = StartGameWithSplashkin();
            NewCard("CRD_Berry", 0f, -3f);
            EngineLoop.RunSeconds(1f);

            // The pointer over (3, 0) is over the creature, so the right click inspects it; "show"
            // returns the visible texts that the Contains checks search.
            string l_first = Run("move 3 0", "key <Mouse>/rightButton", "wait 2", "show");
            Assert.Same(l_creature.CardBehavior, UIManager.Instance.InspectCardUI.CurrentCardBehaviour);
            Assert.Contains("InspectCardUI/StaticHint/SolbevioHint/CardTitleTMP: Splashkin\n", l_first);
            // A creature shows its skills and its empty equipment slots.
            Assert.Equal("ABL_Splash", Skill("m_skillSlot1"));
            // The no-equipment graphic is shown only while the wear slot is empty.
            Assert.True(SceneWiring.Get<GameObject>(SceneWiring.Get<EquipmentSlotUI>(UIManager.Instance.InspectCardUI, "m_equipmentWearSlot"), "m_noEquipmentGraphic").activeSelf);
            Run("key <Mouse>/rightButton", "wait 2");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);

            // Another card: the berry, with the recipes it is used in and the one that makes it (its lists' entries
            // start without a fault in the log).
            string l_second = null;
            // Logged captures the log written while the lambda runs, and the assignment inside the
            // lambda still keeps what "show" returned.
            Assert.DoesNotContain("[Exception]", Logged(() => l_second = Run("move 0 -3", "key <Mouse>/rightButton", "wait 2", "show")));
            Assert.True(UIManager.Instance.InspectCardUI.IsActive);
            Assert.Contains("InspectCardUI/StaticHint/SimpleHint/SimpleCardTitleTMP: Berry\n", l_second);
            // The berry is expected in three recipes and to be made by exactly one; entries left
            // inactive in these lists are not counted.
            Assert.Equal(3, ActiveEntries("RecipeEntries"));
            Assert.Equal(1, ActiveEntries("HowToGetEntries"));
            // Its close tells the manager once.
            int l_finished = 0;
            // The handler is added only after the view is open, so the count reflects the close
            // alone.
            UIManager.Instance.OnInspectCardStartFinished += () => l_finished++;
            Run("key <Mouse>/rightButton", "wait 2");
            Assert.Equal(1, l_finished);
            // With the inspect view shut, escape reaches the pause menu.
            Run("key <Keyboard>/escape", "wait 1");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);
            Assert.True(UIManager.Instance.PauseUI.IsActive);
        }

        // The inspect view's active entries in one of its lists ("RecipeEntries", "HowToGetEntries").
        private static int ActiveEntries(string p_list)
        {
            int l_count = 0;
            // Enumerating a Transform yields its direct children only, so nested objects inside an
            // entry are not counted.
            foreach (Transform l_entry in SceneWiring.Find("InspectCardUI/" + p_list).transform)
            {
                l_count += l_entry.gameObject.activeSelf ? 1 : 0;
            }
            return l_count;
        }

        [Fact]
        public void AScarfMadeAndUpgradedByTheTrainerIsWornByACreatureAndTakenOffFromTheInspectView()
        {
            Card l_creature = StartGameWithSplashkin();
            // This is the attack before any equipment, the baseline for the +2 check and for the
            // return after unequipping.
            float l_attack = l_creature.Fighter.GetFighterData().attributes.attack;
            Card l_trainer = OnBoard("CRD_Trainer_2")[0];
            Drag(NewCard("CRD_Wood", 0f, -3f), l_trainer);
            // Seven seconds cover the trainer's crafting task that turns the wood into the scarf.
            Run("wait 7");
            Card l_scarf = Assert.Single(OnBoard("CRD_Scarf"));
            Assert.Equal("Scarf", l_scarf.CardBehavior.Name);

            // A second drop on the trainer upgrades the scarf to level 1, and its name gains a
            // "+".
            Drag(l_scarf, l_trainer);
            Run("wait 7");
            Assert.Equal(1, l_scarf.Equipment.Level);
            Assert.Equal("Scarf+", l_scarf.CardBehavior.Name);
            // The stack's hint names the scarf by its equipment.
            Assert.Contains("StackCardListTMP: 1x Scarf\\n1x Trainer Bruno", Run("show"));

            // The trainer taken off the scarf, the scarf onto the creature: worn (+2 attack) and hidden.
            Vector3 l_at = l_trainer.transform.position;
            Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} -4 -2", l_at.x, l_at.y), "wait 1");
            Drag(l_scarf, l_creature);
            Run("wait 1");
            Assert.Same(l_creature, l_scarf.Equipment.EquipmentHolder);
            Assert.False(l_scarf.gameObject.activeSelf);
            Assert.Equal(l_attack + 2, l_creature.Fighter.GetFighterData().attributes.attack);

            string l_inspect = Run("move 3 0", "key <Mouse>/rightButton", "wait 2", "show");
            Assert.Contains("InspectCardUI/EquipmentWearSlot/EquipmentGraphic/CardNameTMP: Scarf+\n", l_inspect);
            // Clicking the filled wear slot unequips the scarf; the checks below see the holder
            // cleared, the card shown again and the attack restored.
            Run("click EquipmentWearSlot", "wait 2");
            Assert.Null(l_scarf.Equipment.EquipmentHolder);
            Assert.True(l_scarf.gameObject.activeSelf);
            Assert.Empty(l_creature.EquipmentBehavior.CurrentEquipments);
            Assert.Equal(l_attack, l_creature.Fighter.GetFighterData().attributes.attack);
            Run("key <Mouse>/rightButton", "wait 2");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);
        }

        [Fact]
        public void AnEquipmentsNearCardAbilityTriggersWhileTheCardIsNear()
        {
            Card l_creature = StartGameWithSplashkin();
            // The trigger and ability configs get their fields here, so the test depends on no
            // authored data for them: a near-card trigger on wood with a range of 3 and no
            // effects, leaving only the trigger state to check.
            TriggerConfig l_nearWood = Asset<TriggerConfig>("NearWood");
            l_nearWood.id = TriggerID.NEAR_CARD;
            l_nearWood.cards = new List<CardDataConfig> { Assets.Get<CardDataConfig>("CRD_Wood") };
            l_nearWood.range = 3f;
            PassiveAbilityConfig l_ability = Asset<PassiveAbilityConfig>("NearWoodAbility");
            l_ability.triggers = new List<TriggerConfig> { l_nearWood };
            l_ability.effects = new List<EffectConfig>();
            // The ability as a worn piece of equipment grants it.
            l_creature.AbilityBehaviour.AddEquipmentAbility(l_ability, NewCard("CRD_Scarf", 0f, -3f).Equipment);
            Ability l_granted = Assert.Single(l_creature.AbilityBehaviour.EquippedPassiveAbilitiesIncludeEquip);
            Run("wait 1");
            Assert.False(l_granted.IsCurrentlyTriggered);

            // Wood at (4, 0) is one unit from the creature at (3, 0), inside the range of 3, so
            // the trigger turns on.
            Card l_wood = NewCard("CRD_Wood", 4f, 0f);
            Run("wait 1");
            Assert.True(l_granted.IsCurrentlyTriggered);
            l_wood.Despawn();
            Run("wait 1");
            Assert.False(l_granted.IsCurrentlyTriggered);
        }

        [Fact]
        public void BooksTeachASecondSkillThenAThirdForOneForgottenWhoseKeywordShowsItsHint()
        {
            Card l_creature = StartGameWithSplashkin();
            // The berry given to the professor yields exactly one Bubble book, which Assert.Single
            // checks as it is taken.
            Drag(NewCard("CRD_Berry", 0f, -3f), OnBoard("CRD_Professor")[0]);
            Run("wait 5");

            Drag(Assert.Single(OnBoard("CRD_Book_Bubble")), l_creature);
            Run("wait 4");
            // The first book fills the empty second skill slot, so no forget prompt opens.
            Assert.Equal(new List<string> { "ABL_Splash", "ABL_Bubble" }, EquippedSkills(l_creature));
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);

            // Both skill slots taken: the inspect view asks which skill goes.
            Drag(Assert.Single(OnBoard("CRD_Book_Tackle")), l_creature);
            // With both slots taken, the third book opens the inspect view on its forget prompt.
            string l_prompt = Run("wait 4", "show");
            Assert.True(UIManager.Instance.InspectCardUI.IsActive);
            Assert.Contains("InspectCardUI/ForgetAbilityUI/NewAbilityText: New skill: Tackle\n", l_prompt);
            Assert.Equal("ABL_Splash", Skill("m_skillSlot1"));
            // Splash's effect parser is captured before Splash is forgotten, so the test can later
            // check that it left the day-night event.
            object l_splashParser = SceneWiring.Get<object>(l_creature.AbilityBehaviour.EquippedActiveAbilities.Find(p_ability => p_ability.ability.name == "ABL_Splash"), "m_effectParser");
            // Clicking the first slot picks Splash, the skill in it, to be forgotten.
            Run("click SkillSlot1", "wait 3");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);
            // Bubble moves up into the first slot and Tackle takes the second.
            Assert.Equal(new List<string> { "ABL_Bubble", "ABL_Tackle" }, EquippedSkills(l_creature));
            // The forgotten skill no longer follows day and night.
            System.Delegate l_dayNight = SceneWiring.Get<System.Delegate>(DayNightCycle.Instance, "OnDayNightCycleChanged");
            // Each delegate's Target is the object it was subscribed on, so the captured parser
            // must not be among them.
            Assert.DoesNotContain(l_splashParser, System.Array.ConvertAll(l_dayNight.GetInvocationList(), p_handler => p_handler.Target));
            // The Tackle book is used up by the learning.
            Assert.Empty(OnBoard("CRD_Book_Tackle"));

            // Bubble's text names a status effect: its keyword hint shows beside the skill's hint.
            Run("move 3 0", "key <Mouse>/rightButton", "wait 2");
            Assert.Equal("ABL_Bubble", Skill("m_skillSlot1"));
            string l_hint = Run("click SkillSlot1", "wait 1", "show");
            Assert.Contains("HoverHint/SimpleHint/SimpleCardTitleTMP: Bubble\n", l_hint);
            Assert.Contains("HoverHint/StatusEffectHint/DescriptionTMP: Weakened: deals less damage.\n", l_hint);
            // The skill's text shows the keyword's name for its tag.
            Assert.Contains("SimpleCardDescriptionTMP: A bubble attack that leaves the foe <color=#9966CCFF>Weakened <sprite", l_hint);
            Run("key <Mouse>/rightButton", "wait 2");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);
        }

        [Fact]
        public void AnAbilitySlotReleasedWhileSelectedNoLongerAnswersTheGamepadsSubmit()
        {
            StartGameWithSplashkin();
            Run("move 3 0", "key <Mouse>/rightButton", "wait 2");
            AbilitySlotUI l_slot = SceneWiring.Get<AbilitySlotUI>(UIManager.Instance.InspectCardUI, "m_skillSlot1");
            int l_clicks = 0;
            // The handler counts every click that the slot reports.
            l_slot.OnClicked += _ => l_clicks++;
            // The select, release and deselect calls are made directly with null event data, in
            // the order a gamepad would select the slot before it is released.
            l_slot.OnSelect(null);
            l_slot.ReleaseSlot();
            l_slot.OnDeselect(null);
            // The submit event is raised directly; a slot that still answered it would raise
            // OnClicked and make the count 1.
            InputSystem.InputManager.ON_UI_SUBIMIT.Invoke();
            Assert.Equal(0, l_clicks);
        }

        [Fact]
        public void TheRecipeBookHintOfALearnedRecipeListsItsCards()
        {
            StartGame(true);
            Drag(NewCard("CRD_Berry", 0f, -3f), OnBoard("CRD_Trainer_2")[0]);
            Run("wait 5");
            // GetComponentsInChildren with false searches only active entries; "?." skips entries
            // that have no recipe config.
            RecipeEntry l_entry = System.Array.Find(UIManager.Instance.RecipesUI.GetComponentsInChildren<RecipeEntry>(false), p_e => p_e.RecipeConfig?.name == "RCP_EatBerry");

            // The pointer off the board's cards, then over the entry.
            string l_hint = Run("move 0 4.5", "wait 1", "hover " + SceneWiring.PathOf(l_entry.transform), "wait 1", "show");
            Assert.Contains("HoverHint/RecipeHint/CardTitleTmp: Coin\n", l_hint);
            Assert.Contains("HoverHint/RecipeHint/CardEntriesParent/CardEntry/NameTMP: 1x Berry\n", l_hint);
        }

        [Fact]
        public void TheStackpediaTurnsToAnElementsTabAndLeavesTheBoardCameraAsItWas()
        {
            StartGameWithSplashkin();
            // The zoom is saved before the book opens, so the check after closing it can compare
            // against it.
            float l_size = Camera.main.orthographicSize;

            // Inspected and closed once first, the inspect view's Stackpedia button opens the book on the inspected
            // creature's page.
            Run("move 3 0", "key <Mouse>/rightButton", "wait 2", "key <Mouse>/rightButton", "wait 2");
            // The first inspect and close made earlier in this test open and shut the view once
            // before this second opening.
            string l_book = Run("move 3 0", "key <Mouse>/rightButton", "wait 2", "click OpenStackpediaButton", "wait 2", "show");
            Assert.Contains("Stackpedia/SolbevioNameTMP: Splashkin\n", l_book);
            Run("click StackpediaPage/CloseButton", "wait 1");

            // The book can also be opened from the pause menu, and the Water bookmark turns it to
            // that element's tab.
            string l_page = Run("key <Keyboard>/escape", "wait 1", "click PauseUI/StackpediaButton", "wait 2", "click StackpediaPage/BookmarkWater", "wait 1", "show");
            Assert.Contains("StackpediaPage/Entry0/SolbevioNameTMP: Splashkin\n", l_page);
            Run("click StackpediaPage/CloseButton", "wait 1", "key <Keyboard>/escape", "wait 1");
            Assert.False(Stackpedia.Open);
            // Closing the book and the pause menu must leave the camera's zoom as it was.
            Assert.Equal(l_size, Camera.main.orthographicSize);

            // A card dragged on the board lands under the pointer.
            Card l_stick = NewCard("CRD_Wood", -3f, -3f);
            // The stick is dragged from (-3, -3) to (-1, -3).
            Run("wait 1", "drag -3 -3 -1 -3", "wait 1");
            // Its x must end within half a unit of -1, the point under the pointer.
            Assert.InRange(l_stick.transform.position.x, -1.5f, -0.5f);
        }
    }
}
