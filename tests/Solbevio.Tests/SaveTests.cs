/*
 * Tests the SaveHandlerManager's save and load coroutines. OrderedSave components each write one
 * int under a key built from their load order, log when their load starts and ends, and can throw
 * while saving. Run starts a coroutine on the manager and advances the engine a fixed number of
 * frames, so a routine that needs more frames is still running when Run returns. The tests cover a
 * round trip into fresh managers after EngineLoop.Reset, loads by order with actions queued
 * between orders, defaults for a missing save or key, and a failing saver that leaves the last
 * good slot data in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Solbevio.Data;
using Solbevio.Save;
using Solbevio.SO;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// A saved object that writes one value under its order, logs its load and can fail its save.
    /// </summary>
    public class OrderedSave : MonoBehaviour, ISaveAndLoad
    {
        public int order;
        public int value;
        public int loadFrames;
        public bool failSave;
        public List<string> log;
        public Action onLoad;

        /// <summary>
        /// The manager groups loads by this value, and lower orders load first, as the order test
        /// shows.
        /// </summary>
        public int LoadOrder => order;

        public void Save()
        {
            if (failSave)
            {
                // Throwing here makes the whole save fail, which the failed-save test checks
                // through the error count and the slot contents.
                throw new IOException("disk full");
            }

            // The key contains the order, so savers with different orders write separate values.
            SaveHandlerManager.Instance.Save("VALUE_" + order, value);
        }

        public IEnumerator Load()
        {
            // Logging before the wait lets the test see separately when a load starts and when it
            // ends.
            log?.Add("load" + order);
            onLoad?.Invoke();

            // Yielding loadFrames times spreads the load over several frames, so the manager has
            // to wait for it before the next order starts.
            for (int i = 0; i < loadFrames; i++)
            {
                yield return null;
            }

            // Through ref, a key that is missing leaves value as it was, as the missing-key test
            // shows for Load.
            SaveHandlerManager.Instance.Load("VALUE_" + order, ref value);
            log?.Add("loaded" + order);
        }
    }

    public class SaveTests : EngineTest
    {
        private static void Run(SaveHandlerManager p_save, IEnumerator p_routine, int p_frames = 10)
        {
            // p_frames defaults to 10, enough frames for the saves and loads here to finish; a
            // smaller count can stop partway through a load.
            p_save.StartCoroutine(p_routine);
            EngineLoop.Frames(p_frames);
        }

        [Fact]
        public void SavedGameLoadsBackIntoNewManagers()
        {
            RecipeConfig l_recipe = Asset<RecipeConfig>("Recipe_Campfire");
            CardDataConfig l_card = Asset<CardDataConfig>("Card_Wood");
            PackDataConfig l_pack = Asset<PackDataConfig>("Pack_Forest");
            SaveHandlerManager l_save = Spawn<SaveHandlerManager>();
            GameDataManager l_data = Spawn<GameDataManager>();
            l_data.AddNewRecipe(l_recipe);
            l_data.RegisterSeenCard(l_card);
            l_data.AddKnownCard(l_pack, l_card);
            l_data.AddAdventurePoints(7);
            l_data.SetDefeatedFinalBoss(true);
            Run(l_save, l_save.SaveGame());

            // Reset removes the spawned objects, so the load below goes into new managers that
            // start empty.
            EngineLoop.Reset();
            l_save = Spawn<SaveHandlerManager>();
            l_data = Spawn<GameDataManager>();
            // The new manager starts without the recipe, which shows that what comes back later
            // comes from the save.
            Assert.False(l_data.ContainsRecipe(l_recipe));
            Run(l_save, l_save.LoadGame());

            Assert.False(l_save.IsLoading);
            Assert.True(l_data.ContainsRecipe(l_recipe));
            // The recipe's new mark is saved and restored along with the recipe.
            Assert.True(l_data.IsNewRecipe(l_recipe));
            Assert.True(l_data.HasSeenCard(l_card));
            Assert.True(l_data.PackKnowsCard(l_pack, l_card));
            Assert.Equal(7, l_data.AdventurePoints);
            // HasGameEnded reads back the defeated-final-boss flag.
            Assert.True(l_data.HasGameEnded);
        }

        [Fact]
        public void LoadsRunByOrderWithTheActionsBetweenOrders()
        {
            List<string> l_log = new List<string>();
            SaveHandlerManager l_save = Spawn<SaveHandlerManager>();
            // Not loading: the action runs at once.
            l_save.AddActionBetweenLoadOrders(0, () => l_log.Add("now"));
            Spawn<OrderedSave>(l_s => { l_s.order = 2; l_s.log = l_log; });
            Spawn<OrderedSave>(l_s =>
            {
                l_s.order = 0;
                l_s.loadFrames = 3;
                l_s.log = l_log;
                l_s.onLoad = () =>
                {
                    // Actions queued during loading run after their given order ends, whichever
                    // order they were queued in.
                    l_save.AddActionBetweenLoadOrders(1, () => l_log.Add("after1"));
                    l_save.AddActionBetweenLoadOrders(0, () => l_log.Add("after0"));
                };
            });
            Spawn<OrderedSave>(l_s => { l_s.order = 1; l_s.loadFrames = 2; l_s.log = l_log; });
            Run(l_save, l_save.SaveGame());

            // Two frames are fewer than order 0's three-frame load, so loading is still going on
            // at this point.
            Run(l_save, l_save.LoadGame(), 2);
            Assert.True(l_save.IsLoading);
            EngineLoop.Frames(10);

            Assert.False(l_save.IsLoading);
            // Traced: the action queued while idle ran at once. Order 0 loads, then its queued
            // action runs. Order 1 loads over two frames, then after1 runs. Order 2 loads last,
            // although it was spawned first.
            Assert.Equal(new[] { "now", "load0", "loaded0", "after0", "load1", "loaded1", "after1", "load2", "loaded2" }, l_log);
        }

        [Fact]
        public void MissingSaveOrKeyLeavesTheDefaults()
        {
            List<string> l_log = new List<string>();
            SaveHandlerManager l_save = Spawn<SaveHandlerManager>();
            OrderedSave l_saved = Spawn<OrderedSave>(l_s => { l_s.value = 5; l_s.log = l_log; });

            // No save yet: a new game, nothing loads.
            Run(l_save, l_save.LoadGame());
            Assert.False(l_save.IsLoading);
            // With no save present, no saver's Load ran, so the log stays empty.
            Assert.Empty(l_log);

            Run(l_save, l_save.SaveGame());
            int l_value = 42;
            // A missing key leaves the ref value at 42.
            l_save.Load("NOT_SAVED", ref l_value);
            Assert.Equal(42, l_value);
            // Slot 3 has no save, so the default 9 comes back; slot 0 holds the 5 just saved under
            // order 0's key.
            Assert.Equal(9, l_save.LoadFromSlot(3, "VALUE_0", 9));
            Assert.Equal(5, l_save.LoadFromSlot(0, "VALUE_0", 9));
        }

        [Fact]
        public void FailedSaveRaisesTheErrorAndKeepsTheLastSave()
        {
            int l_errors = 0;
            // OnSaveError is a static hook; the counter records how many saves failed.
            SaveErrorLogger.OnSaveError = () => l_errors++;
            SaveHandlerManager l_save = Spawn<SaveHandlerManager>();
            OrderedSave l_saved = Spawn<OrderedSave>(l_s => l_s.value = 1);
            OrderedSave l_failing = Spawn<OrderedSave>(l_s => l_s.order = 1);
            Run(l_save, l_save.SaveGame());
            Assert.Equal(0, l_errors);

            l_saved.value = 2;
            l_failing.failSave = true;
            // This save throws in the failing saver.
            Run(l_save, l_save.SaveGame());

            Assert.Equal(1, l_errors);
            // Slot 0 still holds 1 rather than 2, so the failed save did not replace the last good
            // one.
            Assert.Equal(1, l_save.LoadFromSlot(0, "VALUE_0", 0));
            // The error is also written to SaveErrors.log in the logger's folder.
            Assert.True(File.Exists(SaveErrorLogger.FOLDER + "/SaveErrors.log"));
        }
    }
}
