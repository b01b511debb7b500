/*
 * Keeps one list entry per soot destruction timer and runs a coroutine for each entry. Every frame
 * the coroutine adds game time to the entry's progress, pausing while the card sits in a backpack,
 * and reports the total to the card through UpdateProgress. When progress reaches the total time,
 * the card's EndCooldown runs and the entry is removed. RemoveCooldownByBehavior stops and drops
 * entries early, as when a card is cleaned or reset.
 */
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Cards
{
    public class SootDestructionCooldownManager : Singleton<SootDestructionCooldownManager>
    {
        [System.Serializable]
        private class SootDestructionCooldown
        {
            public CardSootBehavior behavior;
            public float progress;
            public Coroutine coroutine;
            public SootDestructionCooldown(CardSootBehavior p_behavior, float p_progress)
            {
                behavior = p_behavior;
                progress = p_progress;
            }
        }

        List<SootDestructionCooldown> m_destructionCooldowns = new List<SootDestructionCooldown>();

        private Coroutine l_coroutine;

        /// <summary>
        /// The coroutine is stored on the entry so that removal can stop it.
        /// </summary>
        public void AddDestructionCooldown(CardSootBehavior p_behavior, float p_totalTime, float p_progress = 0)
        {
            m_destructionCooldowns.Add(new SootDestructionCooldown(p_behavior, p_progress));
            m_destructionCooldowns[m_destructionCooldowns.Count - 1].coroutine = StartCoroutine(ManageDestructionCooldown(p_behavior, p_totalTime, p_progress));
        }

        /// <summary>
        /// E.g. a total of 30 with a start progress of 12 ends after 18 seconds of game time spent
        /// outside a backpack.
        /// </summary>
        private IEnumerator ManageDestructionCooldown(CardSootBehavior p_behavior, float p_totalTime, float p_progress = 0)
        {
            float l_time = p_totalTime;
            var l_current = GetCooldownByBehavior(p_behavior);
            while (l_current != null)
            {
                while (p_behavior.IsInBackpack())
                {
                    yield return null;
                }

                if (l_current == null)
                {
                    break;
                }

                l_current.progress += GameTime.DeltaTime;
                l_current.behavior.UpdateProgress(l_current.progress);
                if (l_current.progress >= l_time)
                {
                    break;
                }

                yield return null;
            }
            // EndCooldown despawns the card, and the entry is dropped after it.
            p_behavior.EndCooldown();
            RemoveCooldownByBehavior(p_behavior);
            yield return null;
        }

        private SootDestructionCooldown GetCooldownByBehavior(CardSootBehavior p_behavior)
        {
            for (int i = 0; i < m_destructionCooldowns.Count; i++)
            {
                if (m_destructionCooldowns[i].behavior == p_behavior)
                {
                    return m_destructionCooldowns[i];
                }
            }
            return null;
        }

        public void RemoveCooldownByBehavior(CardSootBehavior p_behavior)
        {
            // Removes every entry for the behaviour, stepping the index back after RemoveAt so the
            // next entry is not skipped.
            for (int i=0; i < m_destructionCooldowns.Count; i++)
            {
                if (m_destructionCooldowns[i].behavior == p_behavior)
                {
                    if (m_destructionCooldowns[i].coroutine != null)
                    {
                        StopCoroutine(m_destructionCooldowns[i].coroutine);
                    }
                    m_destructionCooldowns.RemoveAt(i);
                    i--;
                }
            }
        }

        public bool IsRunningCooldownForBehavior(CardSootBehavior p_behavior)
        {
            return GetCooldownByBehavior(p_behavior) != null;
        }
    }
}
