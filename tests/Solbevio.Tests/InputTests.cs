/*
 * Drives the InputManager with simulated key taps and checks which of its static UnityEvents fire.
 * Each test spawns an EventSystem and an InputManager and runs one frame before it adds listeners.
 * xUnit builds a new instance for each test, so the constructor clears the static DISABLE_KEY
 * field every time. Each test removes its listeners in a finally block, because the events are
 * static and later tests would still see them; the lock test also lifts its keyed lock there.
 */
using System.Collections.Generic;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The InputManager over the generated GameplayInputs: keys become the events the game listens to, behind its gates.
    /// </summary>
    public class InputTests : EngineTest
    {
        /// <summary>
        /// The lock key is static and outlives the scenes: a game scene built by an earlier test can leave one.
        /// </summary>
        public InputTests()
        {
            // Reflection is needed because DISABLE_KEY is private and static; setting it to null
            // starts each test without a keyed lock.
            typeof(InputManager).GetField("DISABLE_KEY", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>
        /// Press and release each get their own frame, so the manager handles the press in one
        /// update and the release in the next.
        /// </summary>
        private static void Tap(string p_key)
        {
            InputHost.Press(p_key);
            EngineLoop.Frame();
            InputHost.Release(p_key);
            EngineLoop.Frame();
        }

        [Fact]
        public void KeysRaiseTheirCommandsUntilTheCommandIsDisabled()
        {
            Spawn<EventSystem>();
            Spawn<InputManager>();
            // One frame lets the spawned components run their start-up before listeners are added
            // and keys are tapped.
            EngineLoop.Frame();
            List<string> l_log = new List<string>();
            UnityAction l_menu = () => l_log.Add("menu");
            UnityAction l_pause = () => l_log.Add("pause");
            InputManager.ON_SYSTEM_MENU_TOGGLED.AddListener(l_menu);
            InputManager.ON_TIME_PAUSED.AddListener(l_pause);

            try
            {
                Tap("escape");
                Tap("space");
                // Escape raises the system-menu event and space raises the pause event, in the
                // order they were tapped.
                Assert.Equal(new[] { "menu", "pause" }, l_log);
                // Keyboard taps also switch the current input mode to keyboard and mouse.
                Assert.Equal(InputModeGlobal.InputMode.KEYBOARD_MOUSE, InputManager.CurrentInputMode);

                // A disabled command drops its key, the others still go through; enabling it again reopens it.
                InputManager.DisableCommand(InputManager.Command.SystemMenu);
                Tap("escape");
                Tap("space");
                InputManager.EnableCommand(InputManager.Command.SystemMenu);
                Tap("escape");
                // Traced: the first two entries come from the first taps. While SystemMenu is
                // disabled, only the space tap adds "pause". After SystemMenu is enabled again,
                // escape adds "menu".
                Assert.Equal(new[] { "menu", "pause", "pause", "menu" }, l_log);
            }
            finally
            {
                // The events are static, so listeners left attached would add entries during other
                // tests.
                InputManager.ON_SYSTEM_MENU_TOGGLED.RemoveListener(l_menu);
                InputManager.ON_TIME_PAUSED.RemoveListener(l_pause);
            }
        }

        [Fact]
        public void KeyedLockIsOnlyLiftedWithItsKey()
        {
            Spawn<EventSystem>();
            Spawn<InputManager>();
            EngineLoop.Frame();
            int l_recipes = 0;
            UnityAction l_count = () => l_recipes++;
            InputManager.ON_RECIPES_WINDOW_TOGGLED.AddListener(l_count);

            try
            {
                // Locking in-game inputs under the key "map" also turns pause off, as the
                // PAUSE_ENABLED flag shows.
                InputManager.DisableInGameInputs("map");
                Assert.False(IsPauseEnabled.PAUSE_ENABLED);
                // Enabling without the key leaves the keyed lock in place, so the r tap that
                // follows raises no recipes-window event.
                InputManager.EnableInGameInputs();
                Tap("r");
                Assert.Equal(0, l_recipes);

                // Only the matching key lifts the lock; it reopens both the recipes key and pause.
                InputManager.EnableInGameInputs("map");
                Tap("r");
                Assert.Equal(1, l_recipes);
                Assert.True(IsPauseEnabled.PAUSE_ENABLED);
            }
            finally
            {
                InputManager.ON_RECIPES_WINDOW_TOGGLED.RemoveListener(l_count);
                // Lifting the lock again here keeps it from staying in force if an assertion
                // failed before the lock was lifted.
                InputManager.EnableInGameInputs("map");
            }
        }
    }
}
