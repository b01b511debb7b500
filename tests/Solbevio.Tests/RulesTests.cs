/*
 * Tests the rule code without a game scene: attribute stacking in AttributesModifier, weighted
 * random picks and rarity rolls, drop groups by level, the badge level cap, equal recipes and
 * school completion. Each test gets its configs through the Asset helper and fills the fields it
 * needs with plain assignment, SetField or reflection, so every rule runs on data set up inside
 * the test. The weighted-pick test seeds UnityEngine.Random, so its counts come out the same on
 * every run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.SO;
using Solbevio.Utilities;
using Xunit;
using Attribute = Solbevio.SO.Attribute;
using Random = UnityEngine.Random;
using Range = Solbevio.Utilities.Range;

namespace Solbevio.Tests
{
    /// <summary>
    /// The rules that the combat, drops, packs, levels and recipes rest on.
    /// </summary>
    public class RulesTests : EngineTest
    {
        /// <summary>
        /// Builds one weighted card entry; the chance defaults to 1, so entries built without a
        /// chance weigh the same.
        /// </summary>
        private static RandomCard Entry(CardDataConfig p_card, float p_chance = 1f)
        {
            return new RandomCard { m_cardDataConfig = p_card, chance = p_chance };
        }

        [Fact]
        public void ModifiersAddThenMultipliersScaleAndWholeStatsAreFloored()
        {
            AttributesModifier l_modifier = new AttributesModifier();
            // Two modifiers under the same key "buff" add up rather than replace each other,
            // giving +5 attack in total.
            l_modifier.AddAttributesModifier("buff", new Attributes { attack = 3 });
            l_modifier.AddAttributesModifier("buff", new Attributes { attack = 2 });
            // The 1f passed to the constructor is the value of the stats not set here, a neutral
            // factor for a multiplier; only attack and defense are scaled by 1.5.
            l_modifier.AddAttributesMultiplier("rage", new Attributes(1f) { attack = 1.5f, defense = 1.5f });

            // Worked: (10 + 3 + 2) * 1.5 = 22.5, floored to 22 because attack is a whole stat.
            Assert.Equal(22f, l_modifier.AppliedToBase(10, Attribute.Attack));
            // Defense is not floored: 0.1 * 1.5 = 0.15, compared to 5 decimal places.
            Assert.Equal(0.15f, l_modifier.AppliedToBase(0.1f, Attribute.Defense), 5);

            l_modifier.RemoveAttributesModifier("buff");
            // With the buff removed only the multiplier is left: 10 * 1.5 = 15.
            Assert.Equal(15f, l_modifier.AppliedToBase(10, Attribute.Attack));
        }

        [Fact]
        public void SetterOverridesTheStatUntilItIsRemoved()
        {
            AttributesModifier l_modifier = new AttributesModifier();
            l_modifier.AddAttributesModifier("buff", new Attributes { attack = 3 });
            l_modifier.AddAttributesSetter("stone", new Attributes(int.MinValue) { attack = 50 });
            // A setter wins over the additive buff, so attack reads 50 rather than 10 + 3.
            Assert.Equal(50f, l_modifier.AppliedToBase(10, Attribute.Attack));

            // Another setter coming and going leaves the first one in force.
            l_modifier.AddAttributesSetter("freeze", new Attributes(int.MinValue) { combatSpeed = 0 });
            l_modifier.RemoveAttributesSetter("freeze");
            Assert.Equal(50f, l_modifier.AppliedToBase(10, Attribute.Attack));

            l_modifier.RemoveAttributesSetter("stone");
            // With no setter left, the buff applies again: 10 + 3 = 13.
            Assert.Equal(13f, l_modifier.AppliedToBase(10, Attribute.Attack));
        }

        [Fact]
        public void WeightedPickFollowsTheChancesAndLevelRangeIncludesItsMax()
        {
            CardDataConfig l_rare = Asset<CardDataConfig>("Card_Rare");
            CardDataConfig l_common = Asset<CardDataConfig>("Card_Common");
            RandomCard l_commonEntry = Entry(l_common, 3f);
            l_commonEntry.levelRange = new Range(1, 3);
            // The middle entry is a RandomReward with a weight of 100 but no card; the common
            // entry weighs 3 and the rare entry 1.
            RandomRewardBase[] l_entries = { Entry(l_rare), new RandomReward { chance = 100f }, l_commonEntry };
            // A fixed seed makes the 2000 draws repeat exactly, so the count bounds below cannot
            // fail by chance.
            Random.InitState(7);
            int l_commons = 0;
            HashSet<int> l_levels = new HashSet<int>();

            for (int i = 0; i < 2000; i++)
            {
                (CardDataConfig l_card, bool _, int l_level) = RandomCard.RandomizeAmong(l_entries);
                if (l_card == l_common)
                {
                    l_commons++;
                    l_levels.Add(l_level);
                }
            }

            // The pack reward in between is skipped: 3 in 4 picks give the common card.
            Assert.InRange(l_commons, 1400, 1600);
            // All three levels of Range(1, 3) turn up, which shows that the maximum 3 can be
            // drawn.
            Assert.Equal(new HashSet<int> { 1, 2, 3 }, l_levels);
        }

        [Fact]
        public void RarityGoesFromBestToWorstAndShinyBonusIsForSolbevios()
        {
            RandomCard l_entry = Entry(Asset<CardDataConfig>("Card_Wood"));
            l_entry.foilChance = 1f;
            // The second argument is the shiny bonus. Here it is 1, yet this non-Solbevio card
            // still rolls FOIL, so the bonus has no effect on it.
            Assert.Equal(CardRarity.FOIL, RandomRewardBase.GetRarity(l_entry, 1f));

            // Each better rarity set to 1 wins over the worse ones that are already at 1: shiny
            // over foil, then golden over both.
            l_entry.shinyChance = 1f;
            Assert.Equal(CardRarity.SHINY, RandomRewardBase.GetRarity(l_entry));
            l_entry.goldenChance = 1f;
            Assert.Equal(CardRarity.GOLDEN, RandomRewardBase.GetRarity(l_entry));

            RandomCard l_solbevio = Entry(Asset<BattleCardDataConfig>("Solbevio_Odem"));
            // A Solbevio entry with no chances set stays NORMAL; the shiny bonus of 1 alone makes
            // it SHINY.
            Assert.Equal(CardRarity.NORMAL, RandomRewardBase.GetRarity(l_solbevio));
            Assert.Equal(CardRarity.SHINY, RandomRewardBase.GetRarity(l_solbevio, 1f));
        }

        [Fact]
        public void DropsComeFromTheGroupOfTheLevelReached()
        {
            DropsByLevelPatternConfig l_pattern = Asset<DropsByLevelPatternConfig>("Drops");
            RandomCard[][] l_drops = { new RandomCard[1], new RandomCard[1], new RandomCard[1] };
            l_pattern.groups = new[]
            {
                new CardDataGroup { level = 1, randomCardsData = l_drops[0] },
                new CardDataGroup { level = 5, randomCardsData = l_drops[1] },
                new CardDataGroup { level = 10, randomCardsData = l_drops[2] },
            };

            // Level 7 lies between the groups for levels 5 and 10 and gets the group for 5, the
            // highest group level reached.
            Assert.Same(l_drops[1], l_pattern.GetDropsForLevel(7));
            // Level 0 is below the first group and still gets that first group.
            Assert.Same(l_drops[0], l_pattern.GetDropsForLevel(0));
            // Level 12 is past the last group and stays in the group for 10.
            Assert.Same(l_drops[2], l_pattern.GetDropsForLevel(12));
            // From level 7 the next group is the one for 10. At 12 there is no further group, so
            // the last group is returned.
            Assert.Same(l_drops[2], l_pattern.GetDropsForNextLevel(7));
            Assert.Same(l_drops[2], l_pattern.GetDropsForNextLevel(12));
        }

        [Fact]
        public void BadgesRaiseTheLevelCap()
        {
            LevelCapConfig l_caps = Asset<LevelCapConfig>("LevelCap");
            // LevelCap is a private nested type, so the list and its entries are built by
            // reflection before they go into m_levelCap.
            Type l_capType = typeof(LevelCapConfig).GetNestedType("LevelCap", BindingFlags.NonPublic);
            IList l_list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(l_capType));
            // Caps: 0 badges allow levels up to 10, and 2 badges allow levels up to 20.
            foreach ((int l_badges, int l_maxLevel) in new[] { (0, 10), (2, 20) })
            {
                object l_cap = Activator.CreateInstance(l_capType);
                SetField(l_cap, "Badges", l_badges);
                SetField(l_cap, "MaxLevel", l_maxLevel);
                l_list.Add(l_cap);
            }
            SetField(l_caps, "m_levelCap", l_list);

            // One badge falls under the 0-badge entry: a card at level 9 may level up, and a card
            // at level 10 may not.
            l_caps.BadgesCount = 1;
            Assert.True(l_caps.CanLevelUp(9));
            Assert.False(l_caps.CanLevelUp(10));
            // Two badges reach the second entry and raise the cap to 20.
            l_caps.BadgesCount = 2;
            Assert.True(l_caps.CanLevelUp(19));
            Assert.False(l_caps.CanLevelUp(20));
        }

        [Fact]
        public void NewRecipeBringsItsEqualRecipesOnce()
        {
            RecipeConfig l_recipe = Asset<RecipeConfig>("Recipe_Plank");
            RecipeConfig l_equal = Asset<RecipeConfig>("Recipe_Plank_Alt");
            EqualRecipesConfig l_groups = Asset<EqualRecipesConfig>("EqualRecipes");
            // Both recipes go into one equal group, so adding either recipe brings in the other.
            l_groups.m_equalRecipes.Add(new EqualRecipesConfig.RecipeList { recipes = new List<RecipeConfig> { l_recipe, l_equal } });
            GameDataManager l_data = Spawn<GameDataManager>(l_d => SetField(l_d, "m_equalRecipes", l_groups));
            List<RecipeConfig> l_added = new List<RecipeConfig>();
            l_data.OnAddRecipe += l_added.Add;
            l_data.OnAddEqualRecipe += l_added.Add;

            // Traced: the first add raises OnAddRecipe for the plank and OnAddEqualRecipe for the
            // alternative. The alternative is then already known, and the plank added again raises
            // nothing, so the log holds exactly two entries.
            l_data.AddNewRecipe(l_recipe);
            l_data.AddNewRecipe(l_equal);
            l_data.AddNewRecipe(l_recipe);

            Assert.Equal(new[] { l_recipe, l_equal }, l_added);
            // The equal recipe is marked as new, although it came in through its group.
            Assert.True(l_data.IsNewRecipe(l_equal));
            // Neither repeated add created a duplicate in the known recipes.
            Assert.Equal(2, l_data.KnownRecipes.Count);
        }

        [Fact]
        public void SchoolIsFinishedOnceEveryCardItGivesIsKnown()
        {
            CardDataConfig l_fire = Asset<CardDataConfig>("Card_Fire");
            CardDataConfig l_water = Asset<CardDataConfig>("Card_Water");
            RecipeConfig l_school = Asset<RecipeConfig>("Recipe_School");
            // SetField is used for results; packResults gets a plain RandomReward next to the two
            // card results.
            SetField(l_school, "results", new[] { Entry(l_fire), Entry(l_water) });
            l_school.packResults = new[] { new RandomReward() };
            GameDataManager l_data = Spawn<GameDataManager>();

            // Water is one of the school's card results, so it counts as school-related.
            Assert.True(l_data.IsSchoolRelatedResult(l_school, l_water));
            l_data.RegisterKnownSchoolResult(l_school, l_fire);
            // With one of the two results known, the school is not finished yet.
            Assert.False(l_data.IsFinishedSchool(l_school));
            l_data.RegisterKnownSchoolResult(l_school, l_water);
            Assert.True(l_data.IsFinishedSchool(l_school));
        }
    }
}
