using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.GameMechanics;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio
{
    /// <summary>
    /// One serializable animation step: moves, scales, rotates and fades one element from its
    /// start values to its final values, each track over its own time, after its own delay and
    /// along its own curve. Played by ObjectAnimationBehaviour and UIAnimationBehaviour.
    /// </summary>
    [Serializable]
    public class ObjectAnimation
    {
        /// <summary>
        /// The animated object; when empty, the object of the behaviour that plays the step.
        /// </summary>
        [Header("General")]
        public GameObject element;
        public bool useUnscaledTime = false;
        public bool useGameTime = false;
        /// <summary>
        /// A looping step starts over when it ends and never finishes.
        /// </summary>
        public bool loop = false;

        [Header("Move")]
        public bool shouldMove = false;
        /// <summary>
        /// Moves the local position when set, the world position otherwise.
        /// </summary>
        [ShowIf("shouldMove")][AllowNesting] public bool useLocalPosition = true;
        [ShowIf("shouldMove")][AllowNesting] public Vector3 startLocalPosition;
        [ShowIf("shouldMove")][AllowNesting] public Vector3 finalLocalPosition;
        [ShowIf("shouldMove")][AllowNesting] public float moveAnimationTime;
        [ShowIf("shouldMove")][AllowNesting] public AnimationCurve moveAnimationCurve;
        [ShowIf("shouldMove")][AllowNesting] public float moveDelayTime = 0;

        [Header("Scale")]
        public bool shouldScale = false;
        [ShowIf("shouldScale")][AllowNesting] public Vector3 startScale = Vector3.one;
        [ShowIf("shouldScale")][AllowNesting] public Vector3 finalScale = Vector3.one;
        [ShowIf("shouldScale")][AllowNesting] public float scaleAnimationTime;
        [ShowIf("shouldScale")][AllowNesting] public AnimationCurve scaleAnimationCurve;
        [ShowIf("shouldScale")][AllowNesting] public float scaleDelayTime = 0;

        [Header("Rotate")]
        public bool shouldRotate = false;
        /// <summary>
        /// Local euler angles; values beyond 360 make full turns.
        /// </summary>
        [ShowIf("shouldRotate")][AllowNesting] public Vector3 startRotation;
        [ShowIf("shouldRotate")][AllowNesting] public Vector3 finalRotation;
        [ShowIf("shouldRotate")][AllowNesting] public float rotateAnimationTime;
        [ShowIf("shouldRotate")][AllowNesting] public AnimationCurve rotateAnimationCurve;
        [ShowIf("shouldRotate")][AllowNesting] public float rotateDelayTime = 0;

        /// <summary>
        /// Fades the element's CanvasGroup, or else its UI Graphic, or else its SpriteRenderer.
        /// </summary>
        [Header("Fade")]
        public bool shouldFade = false;
        [ShowIf("shouldFade")][AllowNesting] public float startAlpha = 0;
        [ShowIf("shouldFade")][AllowNesting] public float finalAlpha = 1;
        [ShowIf("shouldFade")][AllowNesting] public float fadeAnimationTime;
        [ShowIf("shouldFade")][AllowNesting] public AnimationCurve fadeAnimationCurve;
        [ShowIf("shouldFade")][AllowNesting] public float fadeDelayTime = 0;

        /// <summary>
        /// Plays the steps together from their start values, and the AtStart delayed actions
        /// beside them. It ends when every step has finished and every AtStart action has run.
        /// </summary>
        public static IEnumerator Animate(List<ObjectAnimation> p_animations, Transform p_owner, List<DelayedAction> p_delayedActions)
        {
            // A copy, so that a caller changing the list during the run does not disturb it.
            List<ObjectAnimation> l_animations = new List<ObjectAnimation>(p_animations);
            float[] l_times = new float[l_animations.Count];
            bool[] l_finished = new bool[l_animations.Count];

            List<DelayedAction> l_startActions = new List<DelayedAction>();
            if (p_delayedActions != null)
            {
                for (int i = 0; i < p_delayedActions.Count; i++)
                {
                    if (p_delayedActions[i].triggerPoint == DelayedAction.TriggerPoint.AtStart)
                    {
                        l_startActions.Add(p_delayedActions[i]);
                    }
                }
            }
            float[] l_actionTimes = new float[l_startActions.Count];
            bool[] l_actionDone = new bool[l_startActions.Count];

            bool l_allDone = false;
            while (!l_allDone)
            {
                l_allDone = true;

                // Each pass is one frame: values for the elapsed time are applied first, so the
                // first frame shows the start values.
                for (int i = 0; i < l_animations.Count; i++)
                {
                    if (l_finished[i]) continue;

                    if (l_animations[i].Apply(l_times[i], p_owner))
                    {
                        if (l_animations[i].loop)
                        {
                            l_times[i] = 0;
                            l_allDone = false;
                            continue;
                        }
                        l_finished[i] = true;
                        continue;
                    }

                    l_allDone = false;
                    l_times[i] += GetDeltaTime(l_animations[i].useUnscaledTime, l_animations[i].useGameTime);
                }

                for (int i = 0; i < l_startActions.Count; i++)
                {
                    if (l_actionDone[i]) continue;

                    if (l_actionTimes[i] >= l_startActions[i].delay)
                    {
                        l_actionDone[i] = true;
                        l_startActions[i].action?.Invoke();
                        continue;
                    }

                    l_allDone = false;
                    l_actionTimes[i] += GetDeltaTime(l_startActions[i].useUnscaledTime, l_startActions[i].useGameTime);
                }

                if (!l_allDone) yield return null;
            }
        }

        /// <summary>
        /// Runs the AfterFinishing delayed actions, each after its delay.
        /// </summary>
        public static IEnumerator RunFinishActions(List<DelayedAction> p_delayedActions)
        {
            if (p_delayedActions == null) yield break;

            List<DelayedAction> l_actions = new List<DelayedAction>();
            for (int i = 0; i < p_delayedActions.Count; i++)
            {
                if (p_delayedActions[i].triggerPoint == DelayedAction.TriggerPoint.AfterFinishing)
                {
                    l_actions.Add(p_delayedActions[i]);
                }
            }
            float[] l_times = new float[l_actions.Count];
            bool[] l_done = new bool[l_actions.Count];

            bool l_allDone = false;
            while (!l_allDone)
            {
                l_allDone = true;
                for (int i = 0; i < l_actions.Count; i++)
                {
                    if (l_done[i]) continue;

                    if (l_times[i] >= l_actions[i].delay)
                    {
                        l_done[i] = true;
                        l_actions[i].action?.Invoke();
                        continue;
                    }

                    l_allDone = false;
                    l_times[i] += GetDeltaTime(l_actions[i].useUnscaledTime, l_actions[i].useGameTime);
                }

                if (!l_allDone) yield return null;
            }
        }

        /// <summary>
        /// GameTime is used when useGameTime is set; useUnscaledTime then picks its unscaled or
        /// scaled delta, as it does for Unity's Time.
        /// </summary>
        public static float GetDeltaTime(bool p_useUnscaledTime, bool p_useGameTime)
        {
            if (!p_useGameTime)
            {
                return p_useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            return p_useUnscaledTime ? GameTime.UnscaledDeltaTime : GameTime.DeltaTime;
        }

        /// <summary>
        /// Applies every enabled track at its start value.
        /// </summary>
        public void SetStart(Transform p_owner)
        {
            Transform l_target = GetTarget(p_owner);
            if (shouldMove) SetPosition(l_target, startLocalPosition);
            if (shouldScale) l_target.localScale = startScale;
            if (shouldRotate) l_target.localRotation = Quaternion.Euler(startRotation);
            if (shouldFade) SetAlpha(l_target, startAlpha);
        }

        /// <summary>
        /// Applies every enabled track at its end: the final value, or where its curve ends.
        /// </summary>
        public void SetFinal(Transform p_owner)
        {
            Transform l_target = GetTarget(p_owner);
            if (shouldMove) SetPosition(l_target, Vector3.LerpUnclamped(startLocalPosition, finalLocalPosition, Evaluate(moveAnimationCurve, 1f)));
            if (shouldScale) l_target.localScale = Vector3.LerpUnclamped(startScale, finalScale, Evaluate(scaleAnimationCurve, 1f));
            if (shouldRotate) l_target.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(startRotation, finalRotation, Evaluate(rotateAnimationCurve, 1f)));
            if (shouldFade) SetAlpha(l_target, Mathf.LerpUnclamped(startAlpha, finalAlpha, Evaluate(fadeAnimationCurve, 1f)));
        }

        /// <summary>
        /// Applies every enabled track at p_time seconds after the step started. Returns true once
        /// every track has reached its end.
        /// </summary>
        private bool Apply(float p_time, Transform p_owner)
        {
            Transform l_target = GetTarget(p_owner);
            bool l_complete = true;
            float l_value;

            if (shouldMove)
            {
                l_complete &= GetProgress(p_time, moveDelayTime, moveAnimationTime, moveAnimationCurve, out l_value);
                SetPosition(l_target, Vector3.LerpUnclamped(startLocalPosition, finalLocalPosition, l_value));
            }

            if (shouldScale)
            {
                l_complete &= GetProgress(p_time, scaleDelayTime, scaleAnimationTime, scaleAnimationCurve, out l_value);
                l_target.localScale = Vector3.LerpUnclamped(startScale, finalScale, l_value);
            }

            if (shouldRotate)
            {
                l_complete &= GetProgress(p_time, rotateDelayTime, rotateAnimationTime, rotateAnimationCurve, out l_value);
                l_target.localRotation = Quaternion.Euler(Vector3.LerpUnclamped(startRotation, finalRotation, l_value));
            }

            if (shouldFade)
            {
                l_complete &= GetProgress(p_time, fadeDelayTime, fadeAnimationTime, fadeAnimationCurve, out l_value);
                SetAlpha(l_target, Mathf.LerpUnclamped(startAlpha, finalAlpha, l_value));
            }

            return l_complete;
        }

        /// <summary>
        /// Gives the curve value for the elapsed time of one track, 0 before its delay, and true
        /// once its time has run out.
        /// </summary>
        private static bool GetProgress(float p_time, float p_delay, float p_duration, AnimationCurve p_curve, out float p_value)
        {
            float l_elapsed = Mathf.Max(0f, p_time - p_delay);
            float l_normalized = p_duration > 0f ? Mathf.Min(l_elapsed / p_duration, 1f) : 1f;
            if (p_time < p_delay) l_normalized = 0f;
            p_value = Evaluate(p_curve, l_normalized);
            return l_normalized >= 1f;
        }

        /// <summary>
        /// An empty curve means linear progress.
        /// </summary>
        private static float Evaluate(AnimationCurve p_curve, float p_normalizedTime)
        {
            if (p_curve == null || p_curve.length == 0) return p_normalizedTime;
            return p_curve.Evaluate(p_normalizedTime);
        }

        private Transform GetTarget(Transform p_owner)
        {
            return element != null ? element.transform : p_owner;
        }

        private void SetPosition(Transform p_target, Vector3 p_position)
        {
            if (useLocalPosition)
            {
                p_target.localPosition = p_position;
            }
            else
            {
                p_target.position = p_position;
            }
        }

        private static void SetAlpha(Transform p_target, float p_alpha)
        {
            CanvasGroup l_canvasGroup = p_target.GetComponent<CanvasGroup>();
            if (l_canvasGroup != null)
            {
                l_canvasGroup.alpha = p_alpha;
                return;
            }

            Graphic l_graphic = p_target.GetComponent<Graphic>();
            if (l_graphic != null)
            {
                Color l_color = l_graphic.color;
                l_color.a = p_alpha;
                l_graphic.color = l_color;
                return;
            }

            SpriteRenderer l_spriteRenderer = p_target.GetComponent<SpriteRenderer>();
            if (l_spriteRenderer != null)
            {
                Color l_color = l_spriteRenderer.color;
                l_color.a = p_alpha;
                l_spriteRenderer.color = l_color;
            }
        }
    }
}
