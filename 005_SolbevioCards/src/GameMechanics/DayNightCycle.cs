using System;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.GameMechanics
{
    /// <summary>
    /// Splits each game day into a day part and a night part, by the time of day on
    /// <see cref="GameTime"/>, and announces each change.
    /// </summary>
    public class DayNightCycle : Singleton<DayNightCycle>
    {
        /// <summary>
        /// Fraction of the day, from 0 to 1, at which night begins; it lasts until the day ends.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float m_nightStart = 0.5f;

        /// <summary>
        /// Set while a save is being restored: the cycle waits for the loaded day to start and then
        /// takes its state from the restored time of day.
        /// </summary>
        public bool loaded;

        public event Action<DayNightCycleState> OnDayNightCycleChanged;

        public DayNightCycleState CurrentDayNightCycle { get; private set; } = DayNightCycleState.Day;

        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(GameTime))
            {
                ((GameTime)p_class).onStartDay += HandleStartDay;
            }
        }

        protected override void OnDestroy()
        {
            if (GameTime.Instance != null)
            {
                GameTime.Instance.onStartDay -= HandleStartDay;
            }

            base.OnDestroy();
        }

        private void Update()
        {
            if (!GameTime.Initialized || loaded || GameTime.Instance == null)
            {
                return;
            }

            SetState(GetStateAtCurrentTime());
        }

        private void HandleStartDay(bool p_loaded)
        {
            loaded = false;
            SetState(GetStateAtCurrentTime());
        }

        private DayNightCycleState GetStateAtCurrentTime()
        {
            GameTime l_gameTime = GameTime.Instance;

            return l_gameTime.ElapsedSecondsInDay >= l_gameTime.SecondsInDay * m_nightStart ? DayNightCycleState.Night : DayNightCycleState.Day;
        }

        private void SetState(DayNightCycleState p_state)
        {
            if (p_state == CurrentDayNightCycle)
            {
                return;
            }

            CurrentDayNightCycle = p_state;
            OnDayNightCycleChanged?.Invoke(p_state);
        }
    }
}
