using System;
using System.Collections;
using LZTween;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.GameMechanics
{
    /// <summary>
    /// The game's clock: its own time scale over the engine's (0 paused, 1 normal, more is fast
    /// forward), and the days, which run on the scaled delta once the game is initialized. The
    /// engine's Time.timeScale is the "general" scale, left at 1 except for short slow-downs.
    /// </summary>
    public class GameTime : Singleton<GameTime>, ICustomTime
    {
        [SerializeField] private float m_secondsInDay = 120f;
        [SerializeField] private float m_fastForwardSpeed = 2f;

        /// <summary>
        /// Set by Initialize, once the day clock runs; cleared by whoever leaves the game scene.
        /// </summary>
        public static bool Initialized { get; set; }

        private static float s_timeScale = 1f;
        private static float s_speedBeforePause = 1f;
        private static bool s_forcePaused;

        /// <summary>
        /// Raised when a day starts; true when the day comes from a loaded save.
        /// </summary>
        public event Action<bool> onStartDay;
        public event Action onPreEndDay;
        public event Action onEndDay;
        /// <summary>
        /// Raised with the new scale and whether the preparation (pause) panel should follow it.
        /// </summary>
        public event Action<float, bool> onTimeScaleChange;

        private Coroutine m_generalTimeScaleRoutine;

        public static float TimeScale => s_timeScale;
        public static float DeltaTime => Time.deltaTime * s_timeScale;
        /// <summary>
        /// The frame's delta without the game's own scale.
        /// </summary>
        public static float UnscaledDeltaTime => Time.deltaTime;

        float ICustomTime.DeltaTime => DeltaTime;

        public int CurrentDay { get; private set; }
        public float ElapsedSecondsInDay { get; private set; }
        public float SecondsInDay => m_secondsInDay;

        protected override void OnAwake()
        {
            base.OnAwake();
            s_timeScale = 1f;
            s_speedBeforePause = 1f;
            s_forcePaused = false;
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }

            ElapsedSecondsInDay += DeltaTime;

            if (ElapsedSecondsInDay >= m_secondsInDay)
            {
                EndDay();
            }
        }

        /// <summary>
        /// Starts the day clock: a new game starts on day 1, a loaded one on its saved day and time.
        /// </summary>
        public void Initialize(bool p_loaded = false, int p_currentDay = 1, float p_elapsedSecondsInDay = 0f)
        {
            CurrentDay = p_currentDay;
            ElapsedSecondsInDay = p_elapsedSecondsInDay;
            Initialized = true;

            onStartDay?.Invoke(p_loaded);
        }

        public float GetDeltaTime()
        {
            return DeltaTime;
        }

        /// <summary>
        /// Stops game time, remembering the speed it ran at for Resume.
        /// </summary>
        public static void Pause(bool p_showPreparationUI = false)
        {
            if (s_timeScale > 0f)
            {
                s_speedBeforePause = s_timeScale;
            }

            SetTimeScale(0f, p_showPreparationUI);
        }

        /// <summary>
        /// Pauses so that the player's pause and speed toggles are refused until Resume.
        /// </summary>
        public static void ForcePause(bool p_showPreparationUI = false)
        {
            Pause(p_showPreparationUI);
            s_forcePaused = true;
        }

        /// <summary>
        /// Runs game time again at the speed it had before the pause.
        /// </summary>
        public static void Resume()
        {
            s_forcePaused = false;
            SetTimeScale(s_speedBeforePause > 0f ? s_speedBeforePause : 1f, true);
        }

        public static void SetTimeSpeed(float p_speed = 1f)
        {
            if (p_speed > 0f)
            {
                s_forcePaused = false;
                s_speedBeforePause = p_speed;
            }

            SetTimeScale(p_speed, true);
        }

        /// <summary>
        /// Switches between normal speed and fast forward; a paused game goes to fast forward.
        /// False when time is force-paused.
        /// </summary>
        public bool ToggleTimeAccelerateSpeed()
        {
            if (s_forcePaused)
            {
                return false;
            }

            SetTimeSpeed(Mathf.Approximately(s_timeScale, m_fastForwardSpeed) ? 1f : m_fastForwardSpeed);
            return true;
        }

        /// <summary>
        /// Pauses, or resumes at the speed from before the pause. False when time is force-paused.
        /// </summary>
        public bool ToggleTimePauseSpeed()
        {
            if (s_forcePaused)
            {
                return false;
            }

            if (s_timeScale == 0f)
            {
                Resume();
            }
            else
            {
                Pause(true);
            }

            return true;
        }

        public void MultiplyCurrentFastForwardSpeed(float p_multiplier)
        {
            bool l_fastForwarding = Mathf.Approximately(s_timeScale, m_fastForwardSpeed);

            m_fastForwardSpeed *= p_multiplier;

            if (l_fastForwarding)
            {
                SetTimeSpeed(m_fastForwardSpeed);
            }
        }

        /// <summary>
        /// Drives the engine's time scale with the curve over the duration, in real seconds, then
        /// puts it back to 1.
        /// </summary>
        public void AnimateGeneralTimeScale(AnimationCurve p_curve, float p_duration)
        {
            if (m_generalTimeScaleRoutine != null)
            {
                StopCoroutine(m_generalTimeScaleRoutine);
            }

            m_generalTimeScaleRoutine = StartCoroutine(AnimateGeneralTimeScaleRoutine(p_curve, p_duration));
        }

        /// <summary>
        /// Back to normal speed, for the engine and for the game.
        /// </summary>
        public void ResetTimeScale()
        {
            if (m_generalTimeScaleRoutine != null)
            {
                StopCoroutine(m_generalTimeScaleRoutine);
                m_generalTimeScaleRoutine = null;
            }

            Time.timeScale = 1f;
            s_timeScale = 1f;
            s_speedBeforePause = 1f;
            s_forcePaused = false;
        }

        private IEnumerator AnimateGeneralTimeScaleRoutine(AnimationCurve p_curve, float p_duration)
        {
            float l_elapsed = 0f;

            while (l_elapsed < p_duration)
            {
                Time.timeScale = Mathf.Max(0f, p_curve.Evaluate(l_elapsed / p_duration));
                yield return null;
                l_elapsed += Time.unscaledDeltaTime;
            }

            Time.timeScale = 1f;
            m_generalTimeScaleRoutine = null;
        }

        private static void SetTimeScale(float p_timeScale, bool p_showPreparationUI)
        {
            s_timeScale = p_timeScale;

            if (Instance != null)
            {
                Instance.onTimeScaleChange?.Invoke(p_timeScale, p_showPreparationUI);
            }
        }

        private void EndDay()
        {
            ElapsedSecondsInDay = 0f;

            onPreEndDay?.Invoke();
            // The day turns before onEndDay's autosave, so its save loads into the day that follows.
            CurrentDay++;
            onEndDay?.Invoke();
            onStartDay?.Invoke(false);
        }
    }
}
