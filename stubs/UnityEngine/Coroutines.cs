// Stand-in for the Unity engine (coroutines and yield instructions): not Unity's code; run by EngineLoop over the simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Yield instructions here only carry data, and EngineLoop decides the waits; each
    /// CustomYieldInstruction is pushed as a nested enumerator, and its keepWaiting is polled once
    /// per frame, as Unity polls it.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_resumeAt;
        internal int m_lastStepFrame = -1;
        internal bool m_done;

        internal Coroutine(MonoBehaviour p_owner, IEnumerator p_routine)
        {
            m_owner = p_owner;
            m_routine = p_routine;
            m_stack.Push(p_routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float p_seconds) { m_seconds = p_seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_seconds;
        private float m_until = -1f;
        public WaitForSecondsRealtime(float p_time) { m_seconds = p_time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + m_seconds;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> p_predicate) { m_predicate = p_predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> p_predicate) { m_predicate = p_predicate; }
        public override bool keepWaiting => m_predicate();
    }
}
