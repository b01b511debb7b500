/*
 * Turns game events into named Action hooks that other code subscribes to. While the component is
 * enabled, it listens to the day/night cycle and to the fighter's combat start and end events, and
 * forwards each to the matching Start or End action. Other events come in through Trigger, which
 * maps a TriggerID onto one of the action fields. Any action with no subscribers is skipped by the
 * null-conditional invoke.
 */
using System;
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.SO;
using Solbevio.GameMechanics;

namespace Solbevio.Combat
{
    public class TriggerBehaviour : MonoBehaviour
    {
        #region Variables -> Private
        [SerializeField]
        private Fighter m_fighter;

        // For trigger request
        public Action StartDayTrigger;
        public Action EndDayTrigger;

        public Action StartNightTrigger;
        public Action EndNightTrigger;

        public Action StartBattleTrigger;
        public Action EndBattleTrigger;

        public Action OnHitOpponentTrigger;
        public Action OnGetHitTrigger;

        public Action OnGetHitBySolbevioTrigger;

        public Action OnConsumeItemTrigger;

        public Action OnStackWithRecipeTrigger;

        public Action OnHealTrigger;

        public Action OnDefeatEnemyTrigger;

        public Action OnApplyStatusEffectTrigger;

        public Action OnLevelUpTrigger;

        public Action OnCritTrigger;

        public Action OnDefeatedTrigger;
        #endregion


        #region Unity Functions
        private void OnEnable()
        {
            // DayNightCycle.Instance must exist when this component is enabled; OnDisable checks
            // for null because the singleton may already be gone during teardown.
            DayNightCycle.Instance.OnDayNightCycleChanged += OnDayNightCycleChanged;

            m_fighter.onStartCombat.AddListener(OnStartCombat);
            m_fighter.onEndCombat.AddListener(OnEndCombat);
        }

        private void OnDisable()
        {
            if (DayNightCycle.Instance != null)
            {
                DayNightCycle.Instance.OnDayNightCycleChanged -= OnDayNightCycleChanged;
            }

            if (m_fighter != null)
            {
                m_fighter.onStartCombat.RemoveListener(OnStartCombat);
                m_fighter.onEndCombat.RemoveListener(OnEndCombat);
            }
        }
        #endregion


        #region Triggers Functions
        private void OnStartCombat(Fighter p_fighter)
        {
            // The fighter passed in by onStartCombat is not forwarded; subscribers get no
            // arguments.
            StartBattleTrigger?.Invoke();
        }

        private void OnEndCombat()
        {
            EndBattleTrigger?.Invoke();
        }
        #endregion

        #region Functions -> Public
        public void Trigger(TriggerID p_triggerID)
        {
            // The field is read at call time, so subscribers added after enabling still receive
            // the call.
            GetActionByTriggerID(p_triggerID)?.Invoke();
        }
        #endregion


        #region Functions -> Private
        private Action GetActionByTriggerID(TriggerID p_triggerID)
        {
            switch (p_triggerID)
            {
                case TriggerID.HIT:
                    return OnHitOpponentTrigger;

                case TriggerID.GET_HIT:
                    return OnGetHitTrigger;

                case TriggerID.GET_HIT_BY_SOLBEVIO:
                    return OnGetHitBySolbevioTrigger;

                case TriggerID.CONSUME_ITEM:
                    return OnConsumeItemTrigger;

                case TriggerID.STACK_WITH_RECIPE:
                    return OnStackWithRecipeTrigger;

                case TriggerID.HEAL:
                    return OnHealTrigger;

                case TriggerID.DEFEAT_ENEMY:
                    return OnDefeatEnemyTrigger;

                case TriggerID.APPLY_STATUS_EFFECT:
                    return OnApplyStatusEffectTrigger;

                case TriggerID.LEVEL_UP:
                    return OnLevelUpTrigger;

                case TriggerID.CRITICAL_HIT:
                    return OnCritTrigger;

                case TriggerID.WHEN_DEFEATED:
                    return OnDefeatedTrigger;
            }

            // Any TriggerID without a case lands here, and Trigger then invokes nothing.
            return null;
        }
        #endregion



        #region OnTrigger Functions

        private void OnDayNightCycleChanged(DayNightCycleState p_state)
        {
            // The ending phase fires before the new one starts, so end handlers always run before
            // start handlers; any state other than Day or Night fires nothing.
            if (p_state == DayNightCycleState.Day)
            {
                EndNightTrigger?.Invoke();
                StartDayTrigger?.Invoke();
            }
            else if (p_state == DayNightCycleState.Night)
            {
                EndDayTrigger?.Invoke();
                StartNightTrigger?.Invoke();
            }
        }
        #endregion
    }
}
