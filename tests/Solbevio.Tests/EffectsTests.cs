/*
 * Tests two VFX pieces. WindController turns GameTime's speed into particle simulation speeds and
 * wind material values, and it updates them as soon as the speed changes. ExecuteInOrderAnim plays
 * a list of steps, each firing its events after a delay, then calls a completion callback. Its
 * step type is private, so the test builds the steps by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Solbevio.GameMechanics;
using Solbevio.VFX;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The wind that follows game speed and the step-by-step animation list.
    /// </summary>
    public class EffectsTests : EngineTest
    {
        [Fact]
        public void WindFollowsTheGameSpeed()
        {
            GameTime l_time = Spawn<GameTime>();
            Material l_wind = new Material((Shader)null);
            ParticleSystem l_lines = new GameObject("Lines").AddComponent<ParticleSystem>();
            ParticleSystem l_curves = new GameObject("Curves").AddComponent<ParticleSystem>();
            Spawn<WindController>(l_w =>
            {
                SetField(l_w, "m_windMaterial", l_wind);
                SetField(l_w, "m_windLines", l_lines);
                SetField(l_w, "m_windCurveLines", l_curves);
            });
            // One frame runs so the controller applies its starting values at normal speed.
            EngineLoop.Frame();
            Assert.Equal(0.4f, l_lines.main.simulationSpeed, 4);
            Assert.Equal(0.9f, l_wind.GetFloat("_Wind_Strength"), 4);

            // No frame runs between the toggle and the asserts, so the new speed reaches the
            // particles and the material during the call itself; the same holds for the pause.
            l_time.ToggleTimeAccelerateSpeed();
            Assert.Equal(0.8f, l_curves.main.simulationSpeed, 4);
            Assert.Equal(2f, l_wind.GetFloat("_TimeScale"));

            GameTime.Pause();
            Assert.Equal(0f, l_lines.main.simulationSpeed);
        }

        [Fact]
        public void AnimationListRunsItsStepsInOrderAfterTheirDelays()
        {
            // WaitAndExecute is a non-public nested type, so the array is made of that type and
            // each step's delay and event list are set by reflection.
            Type l_stepType = typeof(ExecuteInOrderAnim).GetNestedType("WaitAndExecute", BindingFlags.NonPublic);
            List<string> l_log = new List<string>();
            List<float> l_times = new List<float>();
            Array l_steps = Array.CreateInstance(l_stepType, 2);
            string[] l_names = { "first", "second" };
            float[] l_delays = { 0.2f, 0.3f };
            for (int i = 0; i < 2; i++)
            {
                string l_name = l_names[i];
                UnityEvent<bool> l_event = new UnityEvent<bool>();
                // Each listener records its step's name and the time it fired, so the test checks
                // both order and spacing.
                l_event.AddListener(_ =>
                {
                    l_log.Add(l_name);
                    l_times.Add(Time.time);
                });
                object l_step = Activator.CreateInstance(l_stepType);
                SetField(l_step, "delayToplay", l_delays[i]);
                SetField(l_step, "doActionList", new List<UnityEvent<bool>> { l_event });
                l_steps.SetValue(l_step, i);
            }
            ExecuteInOrderAnim l_list = Spawn<ExecuteInOrderAnim>(l_e => SetField(l_e, "m_executeArray", l_steps));

            // Playing again restarts the list: the first run's steps do not fire.
            l_list.PlayList(() => l_log.Add("ignored"));
            EngineLoop.RunSeconds(0.1f);
            float l_start = Time.time;
            // Playing again 0.1 seconds after the first call restarts the list: neither the first
            // call's steps nor its callback fire.
            l_list.PlayList(() => l_log.Add("done"));
            Assert.True(l_list.Animating);
            EngineLoop.RunSeconds(1f);

            Assert.Equal(new[] { "first", "second", "done" }, l_log);
            // Delays run one after another: the first step fires 0.2 seconds after the restart,
            // the second 0.3 seconds after the first. The upper bounds allow for frame steps.
            Assert.InRange(l_times[0] - l_start, 0.2f, 0.27f);
            Assert.InRange(l_times[1] - l_times[0], 0.3f, 0.37f);
            Assert.False(l_list.Animating);
        }
    }
}
