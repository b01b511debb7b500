// Stand-in for LZTween (TweenManager): not LZTween's code; a component on a GameObject it creates on first use (kept across scenes) that advances every tween and timer each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LZTween
{
    public class TweenManager : MonoBehaviour
    {
        private static readonly List<TweenBase> s_tweens = new List<TweenBase>();
        private static TweenManager s_instance;

        public static Tween<Vector3> TweenPosition(GameObject target, Vector3 from, Vector3 to, float duration)
        {
            Transform l_transform = target.transform;
            return new Tween<Vector3>(target, "Position" + target.GetInstanceID(), from, to, duration, p => l_transform.position = p);
        }

        public static Tween<float> TweenPercentage0to1(GameObject target, float duration, Action<float> onStep)
        {
            return new Tween<float>(target, "Percentage" + target.GetInstanceID(), 0f, 1f, duration, onStep);
        }

        // A new tween or timer replaces the running one with the same id.
        internal static void Add(TweenBase tween)
        {
            if (s_instance == null)
            {
                GameObject l_object = new GameObject("TweenManager");
                DontDestroyOnLoad(l_object);
                s_instance = l_object.AddComponent<TweenManager>();
            }
            if (!string.IsNullOrEmpty(tween.Id))
            {
                TweenBase l_running = s_tweens.Find(t => t.Id == tween.Id);
                if (l_running != null)
                {
                    l_running.Stop();
                    s_tweens.Remove(l_running);
                }
            }
            s_tweens.Add(tween);
        }

        private void Update()
        {
            foreach (TweenBase l_tween in s_tweens.ToArray())
            {
                if (!s_tweens.Contains(l_tween))
                    continue;
                bool l_running = false;
                try
                {
                    l_running = l_tween.Advance();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
                if (!l_running)
                    s_tweens.Remove(l_tween);
            }
        }
    }
}
