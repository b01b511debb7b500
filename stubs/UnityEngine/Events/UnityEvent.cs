// Stand-in for UnityEngine.Events (Unity's UnityEvent and UnityAction): not Unity's code; an event calls its persistent (inspector-set) listeners, then its runtime ones, in the order they were added.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public MethodInfo method;
        }

        // Persistent calls are copied with their object, pointing at the copy's targets; runtime listeners are not.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<TAction> m_listeners = new List<TAction>();

        public void AddListener(TAction call) { if (call != null) m_listeners.Add(call); }
        public void RemoveListener(TAction call) { m_listeners.RemoveAll(l => l.Equals(call)); }
        public void RemoveAllListeners() { m_listeners.Clear(); }

        /// <summary>Host: a listener set in the inspector, a method of a UnityEngine.Object.</summary>
        public void AddPersistentListener(TAction call)
        {
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method });
        }

        /// <summary>Host: an inspector-set listener that takes none of the event's arguments (Unity's void call).</summary>
        public void AddVoidPersistentListener(UnityAction call)
        {
            m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method });
        }

        /// <summary>The listeners to call now; those whose target object is destroyed are skipped.</summary>
        protected List<TAction> Calls()
        {
            var calls = new List<TAction>();
            foreach (PersistentCall call in m_PersistentCalls)
            {
                if (call.target != null)
                    calls.Add(call.method.GetParameters().Length == 0 && typeof(TAction) != typeof(UnityAction) ? VoidCall(call)
                        : (TAction)Delegate.CreateDelegate(typeof(TAction), call.target, call.method));
            }
            foreach (TAction listener in m_listeners)
            {
                if (!(listener.Target is Object target) || target != null)
                    calls.Add(listener);
            }
            return calls;
        }

        // A call of the event's type that drops the event's arguments.
        private static TAction VoidCall(PersistentCall call)
        {
            var args = Array.ConvertAll(typeof(TAction).GetMethod("Invoke").GetParameters(), p => System.Linq.Expressions.Expression.Parameter(p.ParameterType));
            var body = System.Linq.Expressions.Expression.Call(System.Linq.Expressions.Expression.Constant(call.target, call.method.DeclaringType), call.method);
            return System.Linq.Expressions.Expression.Lambda<TAction>(body, args).Compile();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var l in Calls()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var l in Calls()) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in Calls()) l(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var l in Calls()) l(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (var l in Calls()) l(arg0, arg1, arg2, arg3); }
    }
}
