using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio
{
    /// <summary>
    /// Plays lists of ObjectAnimation steps as an entry or an exit sequence over time, then raises
    /// its finished event, runs its delayed actions and the optional callback.
    /// </summary>
    public class ObjectAnimationBehaviour : MonoBehaviour
    {
        public enum AnimationType
        {
            ENTRY,
            EXIT
        }

        public List<ObjectAnimation> entryUiAnimationsList = new List<ObjectAnimation>();
        public List<ObjectAnimation> leaveUiAnimationsList = new List<ObjectAnimation>();
        [Header("Actions")]
        public UnityEvent<bool> OnEntryAnimationsFinished;
        public UnityEvent<bool> OnLeaveAnimationsFinished;

        private Coroutine m_animCoroutine = null;

        /// <summary>
        /// True from PlayAnimations until the sequence and its callbacks have run.
        /// </summary>
        public bool Animating { get; private set; }

        /// <summary>
        /// The sequence played last. Nothing has entered before the first play.
        /// </summary>
        public AnimationType CurrentState { get; private set; } = AnimationType.EXIT;

        private void OnDisable()
        {
            // The engine stops the coroutines of a disabled object, so the sequence is over.
            m_animCoroutine = null;
            Animating = false;
        }

        public void PlayEnteryAnimations()
        {
            PlayAnimations(AnimationType.ENTRY);
        }

        public void PlayLeaveAnimations()
        {
            PlayAnimations(AnimationType.EXIT);
        }

        /// <summary>
        /// Plays the list of the given type; the returned coroutine can be yielded to wait for it.
        /// </summary>
        public Coroutine PlayAnimations(AnimationType p_type, Action p_action = null)
        {
            return PlayAnimations(p_type, null, p_action);
        }

        /// <summary>
        /// Plays the list of the given type, running each delayed action at its trigger point
        /// after its delay. The returned coroutine ends when the steps and the actions are done.
        /// </summary>
        public Coroutine PlayAnimations(AnimationType p_type, List<DelayedAction> p_delayedActions, Action p_action = null)
        {
            // Coroutines cannot start on an inactive object, so the call is ignored there.
            if (!gameObject.activeInHierarchy) return null;

            // Restarting cancels the previous sequence, so its callbacks never run.
            if (m_animCoroutine != null)
            {
                StopCoroutine(m_animCoroutine);
            }

            CurrentState = p_type;
            m_animCoroutine = StartCoroutine(PlayAnimationsCoroutine(p_type, p_delayedActions, p_action));
            return m_animCoroutine;
        }

        /// <summary>
        /// Puts every entry step at its start values.
        /// </summary>
        public void SetInitialTransforms()
        {
            for (int i = 0; i < entryUiAnimationsList.Count; i++)
            {
                entryUiAnimationsList[i].SetStart(transform);
            }
            CurrentState = AnimationType.EXIT;
        }

        /// <summary>
        /// Puts every entry step at its end values.
        /// </summary>
        public void SetFinalTransforms()
        {
            for (int i = 0; i < entryUiAnimationsList.Count; i++)
            {
                entryUiAnimationsList[i].SetFinal(transform);
            }
            CurrentState = AnimationType.ENTRY;
        }

        private IEnumerator PlayAnimationsCoroutine(AnimationType p_type, List<DelayedAction> p_delayedActions, Action p_action)
        {
            Animating = true;

            yield return ObjectAnimation.Animate(p_type == AnimationType.ENTRY ? entryUiAnimationsList : leaveUiAnimationsList, transform, p_delayedActions);

            if (p_type == AnimationType.ENTRY)
            {
                OnEntryAnimationsFinished?.Invoke(true);
            }
            else
            {
                OnLeaveAnimationsFinished?.Invoke(true);
            }

            yield return ObjectAnimation.RunFinishActions(p_delayedActions);

            m_animCoroutine = null;
            Animating = false;
            p_action?.Invoke();
        }
    }
}
