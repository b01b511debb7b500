/*
 * Covers the core services: GameTime's day cycle, pause and speed toggles, a Board clamping
 * positions to its route's limits, and InstantiatorManager's pool. A helper builds a GameTime with
 * one-second days and logs each day event with the day number at that moment. PooledThing counts
 * its resets, so a test can tell when an object handed back to the pool was reset rather than
 * destroyed.
 */
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.Boards;
using Solbevio.GameMechanics;
using Solbevio.SO;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// A pooled object that counts its resets.
    /// </summary>
    public class PooledThing : MonoBehaviour, IInstance
    {
        /// <summary>
        /// Each call to ResetInstance adds one, so the pool test can count resets.
        /// </summary>
        public int resets;

        public void ResetInstance()
        {
            resets++;
        }

        public GameObject GetPrefab()
        {
            return null;
        }
    }

    public class CoreTests : EngineTest
    {
        /// <summary>
        /// The day is shortened to one second, so a test crosses a day boundary in about a second
        /// of engine time.
        /// </summary>
        private static GameTime NewGameTime(List<string> p_log)
        {
            GameTime l_time = Spawn<GameTime>(l_t => SetField(l_t, "m_secondsInDay", 1f));
            l_time.onPreEndDay += () => p_log.Add("preEnd" + l_time.CurrentDay);
            l_time.onEndDay += () => p_log.Add("end" + l_time.CurrentDay);
            l_time.onStartDay += l_loaded => p_log.Add("start" + l_time.CurrentDay + (l_loaded ? " loaded" : ""));
            return l_time;
        }

        [Fact]
        public void DaysEndAndStartInOrderOnceInitialized()
        {
            List<string> l_log = new List<string>();
            GameTime l_time = NewGameTime(l_log);
            EngineLoop.RunSeconds(1.5f);
            // Before Initialize the clock is idle: 1.5 seconds, more than a whole day, passes with
            // no event.
            Assert.Empty(l_log);

            l_time.Initialize(true, 3, 0.5f);
            EngineLoop.RunSeconds(0.6f);

            // The log shows the order: start, then preEnd while the day is still 3, then end after
            // the counter has become 4, then start of day 4. The remaining time fits a start 0.5
            // seconds into day 3: 0.5 + 0.6 = 1.1, so about 0.1 seconds into day 4.
            Assert.Equal(new[] { "start3 loaded", "preEnd3", "end4", "start4" }, l_log);
            Assert.Equal(4, l_time.CurrentDay);
            Assert.InRange(l_time.ElapsedSecondsInDay, 0f, 0.2f);
        }

        [Fact]
        public void PauseStopsTheClockAndFastForwardDoublesIt()
        {
            GameTime l_time = NewGameTime(new List<string>());
            l_time.Initialize();
            EngineLoop.RunSeconds(0.2f);

            // Paused at about 0.2 seconds; two paused seconds leave both the day and the elapsed
            // time unchanged.
            GameTime.Pause();
            EngineLoop.RunSeconds(2f);
            Assert.Equal(1, l_time.CurrentDay);
            Assert.InRange(l_time.ElapsedSecondsInDay, 0.19f, 0.21f);

            // Resume goes back to the speed before the pause; a forced pause refuses the toggles.
            Assert.True(l_time.ToggleTimeAccelerateSpeed());
            GameTime.Pause();
            GameTime.Resume();
            EngineLoop.RunSeconds(0.2f);
            Assert.InRange(l_time.ElapsedSecondsInDay, 0.59f, 0.61f);

            // After a forced pause both toggles return false and the time scale stays 0.
            GameTime.ForcePause();
            Assert.False(l_time.ToggleTimePauseSpeed());
            Assert.False(l_time.ToggleTimeAccelerateSpeed());
            Assert.Equal(0f, GameTime.TimeScale);
        }

        [Fact]
        public void BoardKeepsPositionsAndWallsOnItsRouteLimits()
        {
            RouteDataConfig l_route = Asset<RouteDataConfig>("Route_1");
            l_route.boardLimits = new Vector2(4, 2);
            BoxCollider2D l_rightWall = new GameObject("RightWall").AddComponent<BoxCollider2D>();
            Board l_board = Spawn<Board>(l_b => SetField(l_b, "m_rightWall", l_rightWall));
            l_rightWall.transform.SetParent(l_board.transform, false);
            l_board.transform.position = new Vector3(10, 0, 0);

            l_board.Setup(l_route, default, false);

            // With the board at x 10 and limits (4, 2), points are clamped to x 6..14 and y -2..2.
            // (30, -10, 5) becomes (14, -2, 5), z kept. A point already inside comes back
            // unchanged.
            Assert.Equal(new Vector3(14, -2, 5), l_board.IsInsideBoard(new Vector3(30, -10, 5)));
            Assert.Equal(new Vector3(11, 1, 0), l_board.IsInsideBoard(new Vector3(11, 1, 0)));
            // The right wall, 1 unit wide, sits half its width past the x limit: 4 + 0.5.
            Assert.Equal(new Vector3(4.5f, 0, 0), l_rightWall.transform.localPosition);
            Assert.Equal(new Vector2(1, 6), l_rightWall.size);
        }

        [Fact]
        public void ReturnedInstanceIsResetAndReusedForItsPrefab()
        {
            InstantiatorManager l_manager = Spawn<InstantiatorManager>();
            PooledThing l_prefab = Spawn<PooledThing>();
            PooledThing l_otherPrefab = Spawn<PooledThing>();
            Transform l_parent = new GameObject("Parent").transform;

            PooledThing l_first = l_manager.Instantiate(l_prefab, l_parent);
            l_manager.Destroy(l_first, l_first.gameObject);
            // Handing an object back to the manager resets it once and deactivates it instead of
            // destroying it.
            Assert.Equal(1, l_first.resets);
            Assert.False(l_first.gameObject.activeSelf);

            // The pool is keyed by prefab: another prefab gets a new object, while the first
            // prefab gets the returned one back, active again and under the new parent.
            Assert.NotSame(l_first, l_manager.Instantiate(l_otherPrefab, l_parent));
            PooledThing l_again = l_manager.Instantiate(l_prefab, l_parent);
            Assert.Same(l_first, l_again);
            Assert.True(l_again.gameObject.activeSelf);
            Assert.Same(l_parent, l_again.transform.parent);

            // After a delay it goes back to the pool; an object not made here is destroyed.
            l_manager.Destroy(l_again, l_again.gameObject, 0.5f);
            // With a 0.5-second delay the object is still active after 0.3 seconds and pooled
            // after 0.6.
            EngineLoop.RunSeconds(0.3f);
            Assert.True(l_again.gameObject.activeSelf);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(l_again.gameObject.activeSelf);

            PooledThing l_foreign = Spawn<PooledThing>();
            l_manager.Destroy(l_foreign, l_foreign.gameObject);
            // Unity destroys objects at the end of a frame, so one frame runs first; the == null
            // check uses Unity's overloaded equality for destroyed objects.
            EngineLoop.Frame();
            Assert.True(l_foreign == null);
        }
    }
}
