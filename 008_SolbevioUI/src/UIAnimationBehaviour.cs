using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.UI
{
    /// <summary>
    /// Plays lists of ObjectAnimation steps on UI elements as an entry or a leave sequence over
    /// time, then raises its finished event and runs the optional callback.
    /// </summary>
    public class UIAnimationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The sequence played last; the scene sets where each element starts.
        /// </summary>
        public UIAnimationType m_currentState = UIAnimationType.LEAVE;
        public List<ObjectAnimation> entryUiAnimationsList = new List<ObjectAnimation>();
        public List<ObjectAnimation> leaveUiAnimationsList = new List<ObjectAnimation>();
        [Header("Actions")]
        public UnityEvent<bool> OnEntryAnimationsFinished;
        public UnityEvent<bool> OnLeaveAnimationsFinished;

        private Coroutine m_animCoroutine = null;

        /// <summary>
        /// True from PlayAnimations until the sequence and its callback have run.
        /// </summary>
        public bool Animating { get; private set; }

        private void OnDisable()
        {
            // The engine stops the coroutines of a disabled object, so the sequence is over.
            m_animCoroutine = null;
            Animating = false;
        }

        public void PlayEnteryAnimations()
        {
            PlayAnimations(UIAnimationType.ENTRY);
        }

        public void PlayLeaveAnimations()
        {
            PlayAnimations(UIAnimationType.LEAVE);
        }

        /// <summary>
        /// Plays the list of the given type; the returned coroutine can be yielded to wait for it.
        /// </summary>
        public Coroutine PlayAnimations(UIAnimationType p_type, Action p_action = null)
        {
            // Coroutines cannot start on an inactive object, so the call is ignored there.
            if (!gameObject.activeInHierarchy) return null;

            // Restarting cancels the previous sequence, so its callback never runs.
            if (m_animCoroutine != null)
            {
                StopCoroutine(m_animCoroutine);
            }

            m_currentState = p_type;
            m_animCoroutine = StartCoroutine(PlayAnimationsCoroutine(p_type, p_action));
            return m_animCoroutine;
        }

        /// <summary>
        /// Stops the running sequence where it is; its callback never runs.
        /// </summary>
        public void StopAllAnimations()
        {
            if (m_animCoroutine != null)
            {
                StopCoroutine(m_animCoroutine);
                m_animCoroutine = null;
            }
            Animating = false;
        }

        /// <summary>
        /// Puts every step of the given list at its start values, ready to play that list.
        /// </summary>
        public void SetAnimationsToInitial(UIAnimationType p_type)
        {
            List<ObjectAnimation> l_animations = p_type == UIAnimationType.ENTRY ? entryUiAnimationsList : leaveUiAnimationsList;
            for (int i = 0; i < l_animations.Count; i++)
            {
                l_animations[i].SetStart(transform);
            }
            m_currentState = p_type == UIAnimationType.ENTRY ? UIAnimationType.LEAVE : UIAnimationType.ENTRY;
        }

        public void SetInitialEntry()
        {
            SetAnimationsToInitial(UIAnimationType.ENTRY);
        }

        /// <summary>
        /// Puts every entry step at its end values.
        /// </summary>
        public void SetFinalEntry()
        {
            for (int i = 0; i < entryUiAnimationsList.Count; i++)
            {
                entryUiAnimationsList[i].SetFinal(transform);
            }
            m_currentState = UIAnimationType.ENTRY;
        }

        public void SetInitialTransforms()
        {
            SetInitialEntry();
        }

        public void SetFinalTransforms()
        {
            SetFinalEntry();
        }

        private IEnumerator PlayAnimationsCoroutine(UIAnimationType p_type, Action p_action)
        {
            Animating = true;

            yield return ObjectAnimation.Animate(p_type == UIAnimationType.ENTRY ? entryUiAnimationsList : leaveUiAnimationsList, transform, null);

            if (p_type == UIAnimationType.ENTRY)
            {
                OnEntryAnimationsFinished?.Invoke(true);
            }
            else
            {
                OnLeaveAnimationsFinished?.Invoke(true);
            }

            m_animCoroutine = null;
            Animating = false;
            p_action?.Invoke();
        }
    }
}
