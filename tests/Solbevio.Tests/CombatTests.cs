/*
 * Checks the knock-out countdown of UnconsciousController against the shared GameTime clock. The
 * test builds the controller's visual parts by hand, listens to its end event, and steps the
 * engine through three phases: game not loaded, game loaded but paused, then running. The static
 * IsSaveLoading.IS_GAME_LOADED flag gates the countdown, so the test sets it itself and puts it
 * back to false when it finishes.
 */
using System.Collections.Generic;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The knock-out countdown that wakes a wild creature again.
    /// </summary>
    public class CombatTests : EngineTest
    {
        [Fact]
        public void KnockOutCountdownRunsOnGameTimeOnceTheGameIsLoaded()
        {
            Spawn<GameTime>();
            Transform l_pivot = new GameObject("Stars").transform;
            Transform l_star = new GameObject("Star").transform;
            l_star.SetParent(l_pivot, false);
            SpriteRenderer l_clock = new GameObject("Clock").AddComponent<SpriteRenderer>();
            l_clock.sharedMaterial = new Material((Shader)null);
            ObjectAnimationBehaviour l_anim = new GameObject("Anim").AddComponent<ObjectAnimationBehaviour>();
            // The references the controller reads (the star pivot, one star, the clock's renderer,
            // the animation and two curves) are set by reflection before it is used.
            UnconsciousController l_ko = Spawn<UnconsciousController>(l_c =>
            {
                SetField(l_c, "m_pivotStarts", l_pivot);
                SetField(l_c, "m_stars", new List<Transform> { l_star });
                SetField(l_c, "m_clockFill", l_clock);
                SetField(l_c, "m_unconsciousAnim", l_anim);
                SetField(l_c, "m_pivotCurveAnim", new AnimationCurve(new Keyframe(0f, 1f)));
                SetField(l_c, "m_moveStarCurveAnim", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            });
            List<bool> l_ends = new List<bool>();
            // Only the first argument, whether the timer was skipped, is recorded, so the list
            // shows the order and kind of each end.
            l_ko.onEndUnconsciousness.AddListener((l_skipped, _) => l_ends.Add(l_skipped));

            try
            {
                IsSaveLoading.IS_GAME_LOADED = false;
                // While the game is not loaded the countdown does not move: two seconds pass and
                // the elapsed time stays 0.
                l_ko.StartTimer(1f);
                EngineLoop.RunSeconds(2f);
                Assert.Equal(0f, l_ko.EllapsedTime);

                IsSaveLoading.IS_GAME_LOADED = true;
                EngineLoop.RunSeconds(0.5f);
                GameTime.Pause();
                EngineLoop.RunSeconds(2f);
                Assert.Empty(l_ends);
                // Only the 0.5 seconds between the flag being set and the pause count; the range
                // allows for frame-sized steps.
                Assert.InRange(l_ko.EllapsedTime, 0.3f, 0.5f);

                GameTime.Resume();
                EngineLoop.RunSeconds(0.7f);
                // Resuming adds 0.7 seconds, so about 0.5 + 0.7 = 1.2 seconds passes the 1-second
                // timer. It ends once, not skipped, the elapsed time goes back to 0, and the
                // clock's fill reads full.
                Assert.Equal(new[] { false }, l_ends);
                Assert.Equal(0f, l_ko.EllapsedTime);
                Assert.InRange(l_clock.material.GetFloat("_Fill"), 1f, 1.05f);

                // Skipping the timer (a trainer's creature) ends it at once.
                l_ko.SkipUnconsciousTimer();
                Assert.Equal(new[] { false, true }, l_ends);
            }
            finally
            {
                // The flag is static, so it is reset even when an assert fails, and later tests do
                // not start with a loaded game.
                IsSaveLoading.IS_GAME_LOADED = false;
            }
        }
    }
}
