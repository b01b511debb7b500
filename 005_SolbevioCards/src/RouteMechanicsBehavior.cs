/*
 * Runs per-card route environment effects: desert heat that can apply a burn status, snow cold
 * that can freeze the card, and a thunder-attraction visual. On enable the thunder visual is set
 * once and two coroutines start, one for heat and one for cold. Each loop polls every frame and
 * ends after about a second if the card is not eligible. Otherwise it resets its meter when the
 * board's route changes, then raises or lowers the meter by game time. A burn status added to the
 * fighter resets cold, and a freeze is broken by a configured number of clicks. Save and Load
 * persist the meters under index-prefixed keys.
 */
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using static Solbevio.SO.StatusEffectConfig;

namespace Solbevio.Cards
{
    public class RouteMechanicsBehavior : MonoBehaviour
    {
        [SerializeField] Card m_card;
        [SerializeField] RouteMechanicsConfig m_routeMechanicsConfig;

        /// <summary>
        /// Set by Load so that each loop's first route-change detection after loading skips the
        /// reset and keeps the loaded meter. Each loop clears its own flag.
        /// </summary>
        bool m_load;
        bool m_loadCold;
        /// <summary>
        /// Shared by both loops: each waiting loop adds Time.deltaTime to it, and OnEnable,
        /// ResetHeat and ResetCold zero it.
        /// </summary>
        float m_timeToCheck;

        Coroutine m_heatCoroutine;
        Coroutine m_coldCoroutine;

        float m_currentHeat;
        bool m_isBurning;
        /// <summary>
        /// Starts null, so the first eligible pass always counts as a route change.
        /// </summary>
        RouteDataConfig m_previousRoute;
        RouteDataConfig m_previousColdRoute;

        float m_currentCold;
        bool m_isFrozen;
        int m_clicksRemainingToUnfreeze;

        public void OnEnable()
        {
            m_timeToCheck = 0;

            ActiveAttractingCard();

            // Stopping a stored loop first keeps two heat or cold loops from running at once after
            // re-enabling.
            if (m_heatCoroutine != null) StopCoroutine(m_heatCoroutine);
            m_heatCoroutine = StartCoroutine(ManageHeat());

            if(m_coldCoroutine != null) StopCoroutine(m_coldCoroutine);
            m_coldCoroutine = StartCoroutine(ManageCold());

            // The burn listener is attached only if the fighter exists at enable time, and
            // OnDisable detaches under the same check.
            if(m_card.Fighter != null)
            {
                m_card.Fighter.StatusEffectBehaviour.onAddStatusEffect += HandleStatusEffectAdded;
            }
        }

        public void OnDisable()
        {
            StopAllCoroutines();

            if(m_card.Fighter != null)
            {
                m_card.Fighter.StatusEffectBehaviour.onAddStatusEffect -= HandleStatusEffectAdded;
            }
        }

        void HandleStatusEffectAdded(List<StatusEffectBehavior.StatusEffect> p_effects)
        {
            for(int i = 0; i < p_effects.Count; i++)
            {
                // Any BURN in the added batch clears cold and any freeze, so burning thaws the
                // card.
                if(p_effects[i].Config.statusEffectType == StatusEffectType.BURN)
                {
                    ResetCold();
                }
            }
        }

        public bool HasHeat => m_currentHeat > 0;

        /// <summary>
        /// Clears the burn status and the meter, then restarts the heat loop. It is also called
        /// from inside the heat loop on a route change, where it replaces that loop with a fresh
        /// one. The restart is skipped on an inactive object because coroutines cannot run there.
        /// </summary>
        public void ResetHeat()
        {
            m_timeToCheck = 0;

            m_card.Fighter?.StatusEffectBehaviour.RemoveStatusEffect(StatusEffectType.BURN);

            m_isBurning = false;
            m_currentHeat = 0;
            if (m_heatCoroutine != null) StopCoroutine(m_heatCoroutine);

            if (gameObject.activeInHierarchy)
            {
                m_heatCoroutine = StartCoroutine(ManageHeat());
            }
        }

        public void DecreaseHeat(float p_amount)
        {
            // Any decrease, however small, ends the burn and removes the status, even though the
            // meter may still be near max.
            if (m_isBurning)
            {
                m_isBurning = false;
                m_card.Fighter?.StatusEffectBehaviour.RemoveStatusEffect(StatusEffectType.BURN);
            }

            m_currentHeat -= p_amount;
            if (m_currentHeat < 0) m_currentHeat = 0;
        }

        public void IncreaseHeat(float p_amount)
        {
            m_currentHeat += p_amount;
            // Heat is clamped at max, and burn is applied only on the transition into burning.
            // With max 100 and heat 98, adding 5 gives 100 and adds the status once, and later
            // increases hold 100 without adding it again.
            if (m_currentHeat >= m_routeMechanicsConfig.HeatMaxValue)
            {
                m_currentHeat = m_routeMechanicsConfig.HeatMaxValue;

                if (!m_isBurning)
                {
                    m_card.Fighter?.StatusEffectBehaviour.AddStatusEffect(m_routeMechanicsConfig.BurnStatusEffect,
                        m_routeMechanicsConfig.BurnStatusEffect.value, m_routeMechanicsConfig.BurnStatusEffect.effectDuration);
                }

                m_isBurning = true;
            }
        }

        IEnumerator ManageHeat()
        {
            while (true)
            {
                // Without a fighter, or with one owned by a trainer or wild, the loop waits until
                // the shared timer passes 1. It then hides the heat visual and ends. A new loop is
                // started by OnEnable or ResetHeat.
                if (m_card.Fighter == null || m_card.Fighter.OwnedByTrainer || m_card.Fighter.IsWild)
                {
                    if (m_timeToCheck <= 1)
                    {
                        yield return null;
                        m_timeToCheck += Time.deltaTime;
                    }
                    else
                    {
                        if (m_card.Fighter != null && m_card.Fighter.CombatGraphics.HeatActive)
                        {
                            m_card.Fighter.CombatGraphics.SetHeat(false);
                        }
                        yield break;
                    }

                }
                else
                {
                    // Eligible fighters get a shorter 0.2 warm-up before heat is applied each
                    // frame.
                    if (m_timeToCheck <= 0.2f)
                    {
                        yield return null;
                        m_timeToCheck += Time.deltaTime;
                    }
                    else
                    {
                        //Reset if change route
                        if (m_previousRoute != Board.Current.routeDataConfig)
                        {
                            // The stored route is updated before ResetHeat runs, so the fresh loop
                            // started by that reset does not treat the same route as a change
                            // again.
                            m_previousRoute = Board.Current.routeDataConfig;

                            if (!m_load)
                            {
                                ResetHeat();
                            }

                            m_load = false;
                        }

                        // Heat only accumulates while the route is in the desert list and the card
                        // is on the current board. Otherwise the visual is hidden and the loop
                        // ends.
                        if (m_routeMechanicsConfig.RoutesWithDesertHeat.Contains(Board.Current.routeDataConfig)
                            && CardsInBoardManager.Instance.IsCardInCurrentBoard(m_card))
                        {
                            if (!m_card.Fighter.CombatGraphics.HeatActive)
                            {
                                m_card.Fighter.CombatGraphics.SetHeat(true);
                            }

                            // Picks the per-second rate by element, with Fire and Water having
                            // their own rates and every other element using the default.
                            float _increaseAmount = 0;
                            switch (((CardBehavior)m_card.Fighter.Behavior).Config.Element)
                            {
                                case Element.Fire:
                                    _increaseAmount = m_routeMechanicsConfig.FireSolbevioDesertHeatIncrementBySecond;
                                    break;
                                case Element.Water:
                                    _increaseAmount = m_routeMechanicsConfig.WaterSolbevioDesertHeatIncrementBySecond;
                                    break;
                                default:
                                    _increaseAmount = m_routeMechanicsConfig.DefaultDesertHeatIncrementBySecond;
                                    break;
                            }

                            // At night heat only falls, and by day it only rises. Scaling by
                            // GameTime.DeltaTime means a rate of 2 with a 0.016 step adds 0.032 in
                            // that frame.
                            if (DayNightCycle.Instance.CurrentDayNightCycle == GameMechanics.DayNightCycleState.Night)
                            {
                                DecreaseHeat(m_routeMechanicsConfig.HeatDecreaseBySecondAtNight * GameTime.DeltaTime);
                            }
                            else
                            {
                                IncreaseHeat(_increaseAmount * GameTime.DeltaTime);
                            }

                            // Heat is clamped to 0..max, so this progress stays within 0..1.
                            m_card.Fighter.CombatGraphics.SetHeatProgress(m_currentHeat / m_routeMechanicsConfig.HeatMaxValue);
                        }
                        else
                        {
                            if (m_card.Fighter.CombatGraphics.HeatActive)
                            {
                                m_card.Fighter.CombatGraphics.SetHeat(false);
                            }
                            yield break;
                        }
                        yield return null;
                    }
                }
            }
        }

        public bool IsFrozen => m_isFrozen;

        /// <summary>
        /// Unfreezes the card, hides the cold visual, zeroes the meter, refreshes the InCold flags
        /// and restarts the cold loop if the object is active. It is called by the burn handler, by
        /// a route change inside the cold loop, and by a click thaw.
        /// </summary>
        public void ResetCold()
        {
            m_timeToCheck = 0;

            SetCardFrozen(false);

            m_card.Graphics.SetColdProgress(m_currentCold / m_routeMechanicsConfig.ColdMaxValue);
            m_card.Graphics.SetCold(false);

            m_currentCold = 0;
            CheckAnyColdValue();
            if (m_coldCoroutine != null) StopCoroutine(m_coldCoroutine);
            if (gameObject.activeInHierarchy)
            {
                m_coldCoroutine = StartCoroutine(ManageCold());
            }
        }

        void DecreaseCold(float p_amount)
        {
            if(m_isFrozen)
            {
                SetCardFrozen(false);
            }

            // The InCold flags are refreshed from the value before this subtraction and catch up
            // on the next update.
            CheckAnyColdValue();

            m_currentCold -= p_amount;
            if (m_currentCold < 0) m_currentCold = 0;
        }

        void IncreaseCold(float p_amount)
        {
            m_currentCold += p_amount;

            // Here the flags are refreshed after adding, so the first increase from 0 marks the
            // card as in cold.
            CheckAnyColdValue();

            if (m_currentCold >= m_routeMechanicsConfig.ColdMaxValue)
            {
                m_currentCold = m_routeMechanicsConfig.ColdMaxValue;

                // Freezing happens only on the transition to max, so the freeze sound and effects
                // do not repeat every frame at the cap.
                if (!m_isFrozen)
                {
                    SetCardFrozen(true);
                }
            }
        }

        void CheckAnyColdValue()
        {
            //Trainer
            if (m_currentCold != 0 && m_card.TrainerComponent != null)
            {
                m_card.TrainerComponent.InCold = true;
            }
            else if (m_card.TrainerComponent != null)
            {
                m_card.TrainerComponent.InCold = false;
            }

            //Solbevio
            if (m_currentCold != 0 && m_card.Fighter != null)
            {
                m_card.Fighter.InCold = true;
            }
            else if (m_card.Fighter != null)
            {
                m_card.Fighter.InCold = false;
            }
        }

        void SetCardFrozen(bool p_state, int p_clicksRemainingToUnfreeze = 0)
        {
            m_isFrozen = p_state;

            if (p_state)
            {
                // A positive count, as passed from Load, wins. Otherwise the config amount is
                // used.
                m_clicksRemainingToUnfreeze =
                    p_clicksRemainingToUnfreeze > 0 ? p_clicksRemainingToUnfreeze : 
                        m_routeMechanicsConfig.AmountOfClicksToUnfreeze;

                m_card.AddFreezeEffects();
                AudioManager.Instance.Play(SFX.FreezeCard, m_card.transform.position, false);
            }
            else
            {
                m_card.RemoveFreezeEffects();
            }
        }

        public void UnfreezeFromClick()
        {
            //Deactive cold
            ResetCold();

            // After the reset the card is left with a fraction of max cold rather than zero. With
            // max 100 and a fraction of 0.3, cold restarts at 30, below the freeze threshold.
            IncreaseCold(m_routeMechanicsConfig.PercentageOfColdAfterClickUnfreeze * m_routeMechanicsConfig.ColdMaxValue);
        }

        public void ClickToUnfreeze()
        {
            // Clicks on a card that is not frozen are ignored.
            if (!m_isFrozen) return;

            m_clicksRemainingToUnfreeze--;

            // Progress is the share of clicks done. With 5 required, the first click leaves 4 and
            // shows 0.2, and the fifth shows 1 and thaws.
            m_card.Graphics.UnfreezeClick(1 - (float)m_clicksRemainingToUnfreeze / m_routeMechanicsConfig.AmountOfClicksToUnfreeze);

            if (m_clicksRemainingToUnfreeze <= 0)
            {
                UnfreezeFromClick();

                AudioManager.Instance.Play(SFX.BreakFreeze, m_card.transform.position, false);
            }
            else
            {
                AudioManager.Instance.Play(SFX.CrackFreeze, m_card.transform.position, false);
            }
        }

        IEnumerator ManageCold()
        {
            // The visual is cleared and one frame is skipped before the first check.
            m_card.Graphics.SetCold(false);

            yield return null;

            while (true)
            {
                // The freeze-heat visual is refreshed every iteration, including while waiting.
                // Its range depends on whether this card is a fire Solbevio.
                m_card.Graphics.ActiveFreezeHeat(ShouldActiveFreezeHeat(),
                    IsFireSolbevio() ? m_routeMechanicsConfig.RangeToConsiderNearFireSolbevio : 
                        m_routeMechanicsConfig.RangeToConsiderNearCardFire);

                //Wait to start checking
                if (WaitToCheckCold())
                {
                    // Ineligible cards wait on the shared timer, then the loop ends without
                    // touching the cold meter.
                    if (m_timeToCheck <= 1)
                    {
                        yield return null;
                        m_timeToCheck += Time.deltaTime;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    //Reset if change route
                    if (m_previousColdRoute != Board.Current.routeDataConfig)
                    {
                        // The route is stored before ResetCold starts a fresh loop, which then
                        // sees no change. Loading skips this one reset.
                        m_previousColdRoute = Board.Current.routeDataConfig;

                        if (!m_loadCold)
                        {
                            ResetCold();
                        }
                        m_loadCold = false;
                    }

                    // Accumulation follows the manager's snow flag. The snow route list is used
                    // only for the freeze-heat visual.
                    if (RouteMechanicsManager.Instance.IsSnowRouteActive
                        && CardsInBoardManager.Instance.IsCardInCurrentBoard(m_card))
                    {
                        if (!m_card.Graphics.ColdActive)
                        {
                            m_card.Graphics.SetCold(true);
                        }

                        if (IsNearFire())
                        {
                            DecreaseCold(m_routeMechanicsConfig.ColdDecreaseBySecondWhenNearFire * GameTime.DeltaTime);
                        }
                        else
                        {
                            IncreaseCold(m_routeMechanicsConfig.ColdIncreaseBySecond * GameTime.DeltaTime);
                        }

                        m_card.Graphics.SetColdProgress(m_currentCold / m_routeMechanicsConfig.ColdMaxValue);
                    }
                    else
                    {
                        // Unlike heat, this ends the loop only if the cold visual was on.
                        // Otherwise it keeps polling every frame.
                        if (m_card.Graphics.ColdActive)
                        {
                            m_card.Graphics.SetCold(false);

                            break;
                        }
                    }

                    yield return null;
                }
            }
        }

        //Utils

        bool IsFireSource()
        {
            return m_card.CardBehavior != null
                && m_card.CardBehavior.Config != null
                && m_card.CardBehavior.Config.IsFireSource;
        }

        bool IsFireSolbevio()
        {
            return m_card.Fighter != null
                && m_card.Fighter.Element == Element.Fire;
        }

        bool IsSnowColdRoute()
        {
            return m_routeMechanicsConfig.RoutesWithSnowCold.Contains(Board.Current.routeDataConfig)
                && CardsInBoardManager.Instance.IsCardInCurrentBoard(m_card);
        }

        bool ShouldActiveFreezeHeat()
        {
            return (IsFireSource() || IsFireSolbevio()) && IsSnowColdRoute();
        }

        bool WaitToCheckCold()
        {
            // True for no card, and for cards that are neither an ally trainer nor an eligible
            // fighter. A fighter is not eligible when it is fire, trainer-owned or wild, or when
            // there is none.
            return m_card == null ||
                ((m_card.TrainerComponent == null || !m_card.TrainerComponent.IsAlly) &&
                (m_card.Fighter == null || IsFireSolbevio() || m_card.Fighter.OwnedByTrainer || m_card.Fighter.IsWild));
        }

        bool IsNearFire()
        {
            // Both ranges are passed so the manager can measure distance differently to fire cards
            // and to fire Solbevios.
            return CardsInBoardManager.Instance.IsCardNearFire(m_card.transform.position,
                m_routeMechanicsConfig.RangeToConsiderNearCardFire,
                m_routeMechanicsConfig.RangeToConsiderNearFireSolbevio);
        }

        void ActiveAttractingCard()
        {
            // Checked only on enable. The visual is on only when the config attracts thunder and
            // the card is on the current board in a thunder route, and off in every other case,
            // including a missing config.
            if (m_card?.CardBehavior != null && m_card.CardBehavior.Config != null)
            {
                if (CardsInBoardManager.Instance.IsCardInCurrentBoard(m_card) && m_routeMechanicsConfig.RoutesWithThunder.Contains(Board.Current.routeDataConfig))
                {
                    if (m_card.CardBehavior.Config.AttractsThunder)
                    {
                        m_card.Graphics.SetAttractsThunder(true);
                    }
                    else
                    {
                        m_card.Graphics.SetAttractsThunder(false);
                    }
                    return;
                }
            }
            m_card.Graphics.SetAttractsThunder(false);
        }

        //Save

        public void Save(string p_index)
        {
            //Heat
            SaveHandlerManager.Instance.Save(p_index + "_ROUTE_HEAT", m_currentHeat);

            //Cold
            SaveHandlerManager.Instance.Save(p_index + "_ROUTE_COLD", m_currentCold);
            // Freeze state and remaining clicks are saved with the meters under the same index
            // prefix, so a loaded frozen card keeps its click progress.
            SaveHandlerManager.Instance.Save(p_index + "_IS_FREEZING", m_isFrozen);
            SaveHandlerManager.Instance.Save(p_index + "_CLICKS_TO_UNFREEZE", m_clicksRemainingToUnfreeze);
        }

        public void Load(string p_index)
        {
            // The heat key gates all four loads. Without it nothing changes and neither load flag
            // is set.
            if (SaveHandlerManager.Instance.HasKey(p_index + "_ROUTE_HEAT"))
            {
                SaveHandlerManager.Instance.Load(p_index + "_ROUTE_HEAT", ref m_currentHeat);

                SaveHandlerManager.Instance.Load(p_index + "_ROUTE_COLD", ref m_currentCold);
                SaveHandlerManager.Instance.Load(p_index + "_IS_FREEZING", ref m_isFrozen);
                SaveHandlerManager.Instance.Load(p_index + "_CLICKS_TO_UNFREEZE", ref m_clicksRemainingToUnfreeze);

                if(m_isFrozen)
                {
                    // Re-applies freeze effects and the freeze sound using the saved click count,
                    // falling back to the config amount if that count is not positive.
                    SetCardFrozen(true, m_clicksRemainingToUnfreeze);
                }

                // Both flags make the next detected route change keep the loaded values instead of
                // resetting them.
                m_load = true;
                m_loadCold = true;
            }
        }
    }
}
