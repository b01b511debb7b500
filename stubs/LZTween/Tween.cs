// Stand-in for LZTween (Tween<T>, Timer, ICustomTime): not LZTween's code; tweens and timers that advance over the engine's simulated time, run by TweenManager.
using System;
using UnityEngine;

namespace LZTween
{
    // A time source other than the engine's (the game's own scaled time).
    public interface ICustomTime
    {
        float DeltaTime { get; }
    }

    public abstract class TweenBase
    {
        public string Id { get; }
        public float Duration { get; }
        public float Elapsed { get; private set; }
        public bool IsRunning { get; private set; } = true;
        public bool UseUnscaledTime { get; set; }
        public ICustomTime CustomTime { get; set; }

        // The target the tween belongs to: once it is destroyed the tween stops, without completing.
        protected readonly UnityEngine.Object m_owner;
        private readonly bool m_hasOwner;

        protected TweenBase(UnityEngine.Object owner, string id, float duration)
        {
            m_owner = owner;
            m_hasOwner = !ReferenceEquals(owner, null);
            Id = id;
            Duration = duration;
            TweenManager.Add(this);
        }

        public void Stop()
        {
            IsRunning = false;
        }

        // Advances by one frame; returns false once the tween has ended.
        internal bool Advance()
        {
            if (!IsRunning || (m_hasOwner && m_owner == null))
                return false;
            Elapsed += CustomTime != null ? CustomTime.DeltaTime : UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float l_t = Duration > 0f ? Math.Clamp(Elapsed / Duration, 0f, 1f) : 1f;
            OnStep(l_t);
            if (l_t < 1f || !IsRunning)
                return IsRunning;
            IsRunning = false;
            OnCompleted();
            return false;
        }

        protected abstract void OnStep(float t);
        protected abstract void OnCompleted();
    }

    public class Tween<T> : TweenBase
    {
        private static readonly Func<T, T, float, T> s_lerp = MakeLerp();

        private readonly T m_from;
        private readonly T m_to;
        private Action<T> m_onStep;
        private EaseType m_ease = EaseType.Linear;

        public event Action onComplete;

        public Tween(Transform target, string id, T from, T to, float duration, Action<T> onStep)
            : this((UnityEngine.Object)target, id, from, to, duration, onStep) { }

        internal Tween(UnityEngine.Object owner, string id, T from, T to, float duration, Action<T> onStep)
            : base(owner, id, duration)
        {
            m_from = from;
            m_to = to;
            m_onStep = onStep;
        }

        public Tween<T> SetEase(EaseType ease)
        {
            m_ease = ease;
            return this;
        }

        public Tween<T> SetOnCompleted(Action action)
        {
            onComplete += action;
            return this;
        }

        public void FullKill()
        {
            Stop();
            m_onStep = null;
            onComplete = null;
        }

        protected override void OnStep(float t) => m_onStep?.Invoke(s_lerp(m_from, m_to, LZ.Tween.Ease.Evaluate(m_ease, t)));

        protected override void OnCompleted() => onComplete?.Invoke();

        private static Func<T, T, float, T> MakeLerp()
        {
            if (typeof(T) == typeof(float))
                return (Func<T, T, float, T>)(object)new Func<float, float, float, float>((a, b, t) => a + (b - a) * t);
            if (typeof(T) == typeof(Vector3))
                return (Func<T, T, float, T>)(object)new Func<Vector3, Vector3, float, Vector3>((a, b, t) => a + (b - a) * t);
            throw new NotSupportedException("Tween<" + typeof(T).Name + "> is not supported.");
        }
    }

    public class Timer : TweenBase
    {
        private Action m_onComplete;

        public Timer(float duration, string id, bool useUnscaledTime, Action onComplete)
            : base(null, id, duration)
        {
            UseUnscaledTime = useUnscaledTime;
            m_onComplete = onComplete;
        }

        protected override void OnStep(float t) { }

        protected override void OnCompleted() => m_onComplete?.Invoke();
    }
}
