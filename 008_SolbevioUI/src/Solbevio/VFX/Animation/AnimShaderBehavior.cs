/*
 * Plays groups of shader-property animations on a GameObject and reports when a group has
 * finished. Each ShaderElement in the entry or leave list runs as its own coroutine. A separate
 * waiter coroutine polls those elements every frame and fires the matching started and finished
 * UnityEvents, plus an optional callback. Starting a group stops the previous waiter and restarts
 * that group's element coroutines. The waiter handle, l_allAnimCoroutine, is the only state shared
 * between the play calls and the waiter.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

namespace Solbevio.VFX.Animation
{
    public class AnimShaderBehavior : MonoBehaviour
    {
        public bool playEntryAnimationsOnStart = false;
        public bool playLeaveAnimationsOnEnable = false;
        public List<ShaderElement> entryShaderAnimationsList;
        public List<ShaderElement> leaveShaderAnimationsList;
        [Header("Actions")]
        public UnityEvent<bool> OnEntryAnimationsStarted;
        public UnityEvent<bool> OnEntryAnimationsFinished;
        public UnityEvent<bool> OnLeaveAnimationsStarted;
        public UnityEvent<bool> OnLeaveAnimationsFinished;

        /// <summary>
        /// Handle of the waiter started by PlayAnimations. It is null when no group is being waited
        /// on.
        /// </summary>
        private Coroutine l_allAnimCoroutine = null;

        /// <summary>
        /// True from a play call until the waiter has run its finished events and callback, even if
        /// the element coroutines ended earlier.
        /// </summary>
        public bool GetIsPlaying => l_allAnimCoroutine != null;

        void Start()
        {
            if (playEntryAnimationsOnStart)
            {
                PlayAnimations(ShaderAnimationType.ENTRY);
            }
        }

        /// <summary>
        /// Unity calls OnEnable before Start on the first activation. If both flags are set, the
        /// entry run from Start stops this leave waiter: the leave started event has fired, but its
        /// finished event never will.
        /// </summary>
        private void OnEnable()
        {
            if (playLeaveAnimationsOnEnable)
            {
                PlayAnimations(ShaderAnimationType.LEAVE);
            }
        }
        /// <summary>
        /// Play the specified list of animation
        /// </summary>
        public void PlayLeaveAnimations(Action p_action = null)
        {
            PlayAnimations(ShaderAnimationType.LEAVE, p_action);
        }

        /// <summary>
        /// Play the specified list of animation
        /// </summary>
        public void PlayLeaveAnimations()
        {
            PlayAnimations(ShaderAnimationType.LEAVE);
        }

        /// <summary>
        /// Play the specified list of animation
        /// </summary>
        public void PlayEnteryAnimations(Action p_action = null)
        {
            PlayAnimations(ShaderAnimationType.ENTRY, p_action);
        }

        /// <summary>
        /// Play the specified list of animation
        /// </summary>
        public void PlayEnteryAnimations()
        {
            PlayAnimations(ShaderAnimationType.ENTRY);
        }
        /// <summary>
        /// Play the specified list of animation
        /// </summary>
        /// <param name="p_uiAnimationType">type of animations you want to play</param>
        public void PlayAnimations(ShaderAnimationType p_uiAnimationType, Action p_action = null)
        {
            // When the object is inactive in the hierarchy, nothing starts: no events fire and
            // p_action is never called.
            if (!gameObject.activeInHierarchy) return;
            // Stopping the old waiter drops its pending finished events and callback. Only the
            // elements of the requested list are restarted; coroutines of the other list keep
            // running.
            if (l_allAnimCoroutine != null)
                StopCoroutine(l_allAnimCoroutine);

            if (p_uiAnimationType.Equals(ShaderAnimationType.ENTRY))
            {
                for (int _tempIndex = 0; _tempIndex < entryShaderAnimationsList.Count; _tempIndex++)
                {
                    if (entryShaderAnimationsList[_tempIndex].animCoroutine != null)
                        StopCoroutine(entryShaderAnimationsList[_tempIndex].animCoroutine);
                    // Each element is passed as its own argument. Its running coroutine is stopped
                    // first because the timing state lives in fields of the element, which a
                    // second concurrent run would share.
                    entryShaderAnimationsList[_tempIndex].animCoroutine = StartCoroutine(entryShaderAnimationsList[_tempIndex].AnimateUIElement(entryShaderAnimationsList[_tempIndex]));
                }
            }
            else
            {
                for (int _tempIndex = 0; _tempIndex < leaveShaderAnimationsList.Count; _tempIndex++)
                {
                    if (leaveShaderAnimationsList[_tempIndex].animCoroutine != null)
                        StopCoroutine(leaveShaderAnimationsList[_tempIndex].animCoroutine);
                    leaveShaderAnimationsList[_tempIndex].animCoroutine = StartCoroutine(leaveShaderAnimationsList[_tempIndex].AnimateUIElement(leaveShaderAnimationsList[_tempIndex]));
                }
            }

            // StartCoroutine runs WaitAnims at once up to its first yield, so the started event
            // fires inside this call, after every element coroutine has begun.
            l_allAnimCoroutine = StartCoroutine(WaitAnims(p_uiAnimationType, p_action));
        }


        IEnumerator WaitAnims(ShaderAnimationType p_uiAnimationType, Action p_action)
        {
            if (p_uiAnimationType == ShaderAnimationType.ENTRY)
            {
                OnEntryAnimationsStarted?.Invoke(true);
            }
            else if (p_uiAnimationType == ShaderAnimationType.LEAVE)
            {
                OnLeaveAnimationsStarted?.Invoke(true);
            }
            // Delays the first completion check by one frame.
            yield return null;
            bool l_allFinished = true;
            // Loops until every element of the list has cleared its animCoroutine. An empty list
            // passes on the first pass; any value other than ENTRY polls the leave list.
            do
            {
                l_allFinished = true;
                if (p_uiAnimationType.Equals(ShaderAnimationType.ENTRY))
                {
                    for (int _tempIndex = 0; _tempIndex < entryShaderAnimationsList.Count; _tempIndex++)
                    {
                        if (entryShaderAnimationsList[_tempIndex].animCoroutine != null)
                        {
                            l_allFinished = false;
                            break;
                        }
                    }
                }
                else
                {
                    for (int _tempIndex = 0; _tempIndex < leaveShaderAnimationsList.Count; _tempIndex++)
                    {
                        if (leaveShaderAnimationsList[_tempIndex].animCoroutine != null)
                        {
                            l_allFinished = false;
                            break;
                        }
                    }
                }

                yield return null;
            } while (!l_allFinished);

            // The handle is captured before the events and callback run. If one of them starts a
            // new run, the new handle differs and is not cleared at the end.
            Coroutine l_thisCoroutine = l_allAnimCoroutine;
            if (p_uiAnimationType == ShaderAnimationType.ENTRY)
            {
                OnEntryAnimationsFinished?.Invoke(true);
            }
            else if (p_uiAnimationType == ShaderAnimationType.LEAVE)
            {
                OnLeaveAnimationsFinished?.Invoke(true);
            }

            if (p_action != null) p_action?.Invoke();
            if (l_allAnimCoroutine == l_thisCoroutine) l_allAnimCoroutine = null;
        }

    }
}
