/*
 * Runs one cooldown per status effect and ends it when its accumulated time reaches the effect's
 * configured duration. AddStatusEffectCooldown drops null and already-tracked effects, then starts
 * a coroutine that adds a list entry and advances its progress once per frame. Callers read that
 * progress with GetCooldownProgress or zero it with ResetCooldown. When progress reaches the
 * duration, the entry is removed and the effect's EndCooldown is called.
 */
using static Solbevio.Cards.StatusEffectBehavior;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;

namespace Solbevio.Combat
{
    public class StatusEffectCooldownManager : Singleton<StatusEffectCooldownManager>
    {
        #region Variables  Private
        /// <summary>
        /// Holds one entry per running cooldown, matched to its effect with ==; the entry's
        /// presence is what keeps its coroutine looping.
        /// </summary>
        List<CooldownByStatusEffect> m_cooldownsByStatusEffect = new List<CooldownByStatusEffect>();

        // Tool variable, we want to avoid instantiate in update
        private CooldownByStatusEffect l_cooldown = null;
        #endregion



        #region Functions Public
        public void AddStatusEffectCooldown(StatusEffect p_effect, float p_progress = 0.0f)
        {
            // Ignore null arguments
            if (p_effect == null)
            {
                return;
            }

            // Avoid duplicated
            if (GetCooldownByStatusEffect(p_effect) != null) { return; }

            // Unity runs the coroutine up to its first yield inside this call, so the entry exists
            // before this returns and an immediate second call counts as a duplicate.
            StartCoroutine(ManageCooldownEffect(p_effect, p_progress));
        }

        private IEnumerator ManageCooldownEffect(StatusEffect p_effect, float p_progress = 0.0f)
        {
            // Create an instance to account with the states
            m_cooldownsByStatusEffect.Add(new CooldownByStatusEffect(p_effect, p_progress));
            // The duration is read once, so a later change to effectDuration does not affect a
            // cooldown already running.
            float l_time = p_effect.Config.effectDuration;

            // If the cooldown instance does not be present stops the execution
            while (GetCooldownByStatusEffect(p_effect) != null)
            {
                l_cooldown = GetCooldownByStatusEffect(p_effect);
                // Progress can start above zero to continue a cooldown partway; a ResetCooldown in
                // between sets it back to 0 and the count starts over.
                l_cooldown.progress += GetTimeToAdd(p_effect);

                // Fix for when the progress it's stored but the time it's increased
                if (l_cooldown.progress >= l_time)
                    break;

                yield return null;
            }

            RemoveCooldownByStatusEffect(p_effect);
            p_effect.EndCooldown();

            yield return null;
        }

        private float GetTimeToAdd(StatusEffect p_effect)
        {
            // SOOT effects stop counting while IsExploring.SOOT_RIFT is set and resume once it
            // clears.
            if (p_effect.Config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT && IsExploring.SOOT_RIFT)
                return 0.0f;
            else
                return GameTime.DeltaTime;
        }

        public float GetCooldownProgress(StatusEffect p_effect)
        {
            for (int i = 0; i < m_cooldownsByStatusEffect.Count; i++)
            {
                if (m_cooldownsByStatusEffect[i].effect == p_effect)
                {
                    return m_cooldownsByStatusEffect[i].progress;
                }
            }

            // Untracked effects, including finished ones, report 0, the same as a cooldown that
            // has just started.
            return 0.0f;
        }

        private CooldownByStatusEffect GetCooldownByStatusEffect(StatusEffect p_effect)
        {
            for (int i = 0; i < m_cooldownsByStatusEffect.Count; i++)
            {
                if (m_cooldownsByStatusEffect[i].effect == p_effect)
                {
                    return m_cooldownsByStatusEffect[i];
                }
            }

            return null;
        }

        public void ResetCooldown(StatusEffect p_effect)
        {
            l_cooldown = GetCooldownByStatusEffect(p_effect);

            if (l_cooldown != null)
            {
                l_cooldown.progress = 0.0f;
            }
            else
            {
                // An effect with no running cooldown gets a new one from zero, which still passes
                // through the null and duplicate checks.
                AddStatusEffectCooldown(p_effect, 0.0f);
            }
        }

        private void RemoveCooldownByStatusEffect(StatusEffect p_effect)
        {
            for (int i = m_cooldownsByStatusEffect.Count - 1; i >= 0; i--)
            {
                if (m_cooldownsByStatusEffect[i].effect == p_effect)
                {
                    m_cooldownsByStatusEffect.RemoveAt(i);
                    return;
                }
            }
        }
        #endregion



        #region Structs Private
        [System.Serializable]
        private class CooldownByStatusEffect
        {
            public StatusEffect effect;
            public float progress;

            public CooldownByStatusEffect(StatusEffect p_effect, float p_progress)
            {
                effect = p_effect;
                progress = p_progress;
            }
        }
        #endregion
    }
}
