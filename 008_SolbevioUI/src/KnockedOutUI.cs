/*
 * Runs the knockout screen as a timed sequence. ShowKnockedOutUI hides both texts, plays the lost
 * sound, hides hover popups, starts the entry animation and launches the coroutine. The coroutine
 * disables in-game input and holds the target at the camera's x and y for 1.5 s. It then shows the
 * defeat text and fires OnKnockoutUIStarted, waits 4 s, shows the click prompt and waits for a
 * special left click. Finally it plays the leave animation and fires OnKnockoutUIFinished. The
 * coroutine and ClickedToContinue share the l_waitInput flag.
 */
using System.Collections;
using Solbevio.Audio;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.UI
{
    /// <summary>
    /// A class responsible for handling all <see cref="KnockedOutUI"/> behaviours.
    /// </summary>
    public class KnockedOutUI : UIWindow
    {
        [Header("Texts")]
        [SerializeField] private TextMeshProUGUI m_allSolbeviosWereDefeatedText;
        [SerializeField] private TextMeshProUGUI m_clickToContinueText;

        /// <summary>
        /// Camera position with the target's own z, rebuilt at the start of every run.
        /// </summary>
        private Vector3 l_finalPosition;
        private bool l_waitInput = true;

        /// <summary>
        /// Makes the <see cref="KnockedOutUI"/> show up and handle its sequence.
        /// </summary>
        public void ShowKnockedOutUI(Transform p_target)
        {
            // The texts start hidden because the coroutine reveals them one at a time later in the
            // sequence.
            DisableTexts();

            Singleton<AudioManager>.Instance.Play(SFX.BattleLostNotif, false);

            HoverPopupTarget.ForceHide();

            // Handle the animations.
            EnableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY);

            StartCoroutine(KnockedOutSequence(p_target));
        }

        private void DisableTexts()
        {
            m_allSolbeviosWereDefeatedText.gameObject.SetActive(false);
            m_clickToContinueText.gameObject.SetActive(false);
        }

        /// <summary>
        /// A coroutine that handles the knocked out interaction sequence.
        /// </summary>
        private IEnumerator KnockedOutSequence(Transform p_target)
        {
            // Reset on every run: a previous click left it false, and without this reset the wait
            // loop below would end at once.
            l_waitInput = true;

            InputManager.DisableInGameInputs();

            l_finalPosition = Camera.main.transform.position;
            // Only x and y follow the camera, so the target keeps its depth.
            l_finalPosition.z = p_target.position.z;

            float l_time = 0f;
            float l_finalTime = 1.5f;

            while (l_time < l_finalTime)
            {
                // Written on every frame for 1.5 s, so other movement of the target during that
                // window is overwritten. The time advances by scaled deltaTime after each yield,
                // which is roughly 90 frames at 60 fps.
                p_target.position = l_finalPosition;

                yield return null;
                l_time += Time.deltaTime;
            }

            m_allSolbeviosWereDefeatedText.gameObject.SetActive(true);
            Singleton<UIManager>.Instance.OnKnockoutUIStarted?.Invoke();

            l_time = 0;
            l_finalTime = 4f;

            while (l_time < l_finalTime)
            {
                yield return null;
                l_time += Time.deltaTime;
            }

            m_clickToContinueText.gameObject.SetActive(true);

            InputManager.EnableSpecialInputs();

            // The listener is added only after the prompt appears, so clicks before this point do
            // not end the wait.
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(ClickedToContinue);

            while (l_waitInput)
            {
                yield return null;
            }

            // Removed before special inputs are disabled, so later clicks no longer reach this
            // window.
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(ClickedToContinue);

            InputManager.DisableSpecialInputs();

            // Animations.
            EnableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
            {
                // The finished event fires only once the leave animation has completed, not when
                // it starts.
                Singleton<UIManager>.Instance.OnKnockoutUIFinished?.Invoke();
            });

            yield break;
        }

        /// <summary>
        /// A listener for a UnityEvent that finished this ienum.
        /// </summary>
        private void ClickedToContinue()
        {
            // The wait loop sees this on its next frame and the sequence continues.
            l_waitInput = false;
        }
    }
}
