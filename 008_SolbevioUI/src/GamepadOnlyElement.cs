/*
 * Shows or hides UI parts depending on whether the active control scheme is gamepad, or the
 * reverse when m_showWhenNotGamepad is set. OnEnable subscribes to control scheme changes and
 * applies the current mode. OnDisable unsubscribes and applies keyboard and mouse. Start waits
 * until the game is loaded and then applies the state immediately. Apply fills input sprites and
 * the localized text before it toggles either the animation or the plain element list.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using TMPro;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class GamepadOnlyElement : MonoBehaviour
    {
        [SerializeField, HideIf("m_useAnimation"), AllowNesting]
        private List<GameObject> m_elements = new List<GameObject>();
        [SerializeField]
        private bool m_showWhenNotGamepad;
        [SerializeField]
        private bool m_useAnimation;
        [SerializeField, ShowIf("m_useAnimation"), AllowNesting]
        private UIAnimationBehaviour m_animation;

        [SerializeField]
        private bool m_useTwoSpritesInput;
        [SerializeField]
        private Image m_skipInputIMG;
        [SerializeField]
        private Image m_nextInputIMG;
        [SerializeField]
        private InputActionReference m_skipInput;
        [SerializeField]
        private InputActionReference m_nextInput;
        
        [SerializeField]
        private TextMeshProUGUI m_textToLoc;
        [SerializeField]
        private LocalizedString m_loc;
        
        public UnityEvent OnGamepadEnter, OnGamepadExit;
        
        /// <summary>
        /// Waits two frames and then until IS_GAME_LOADED turns true. It then applies with
        /// p_immediately set, so an animated element jumps to its end state instead of playing.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            yield return null;
            
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }
            
            if(InputManager.InGamepadMode)
                OnGamepadEnter?.Invoke();

            Apply(InputManager.InGamepadMode, true);
        }

        private void OnEnable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleOnChangeControlScheme);
            HandleOnChangeControlScheme(InputModeGlobal.CURRENT_INPUT_MODE);
        }

        private void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleOnChangeControlScheme);
            // Applying keyboard and mouse on disable raises OnGamepadExit and leaves the elements
            // in their non-gamepad state. For example, with m_showWhenNotGamepad false they end up
            // hidden.
            HandleOnChangeControlScheme(InputModeGlobal.InputMode.KEYBOARD_MOUSE);
        }

        private void HandleOnChangeControlScheme(InputModeGlobal.InputMode p_mode)
        {
            if (p_mode == InputModeGlobal.InputMode.GAMEPAD)
            {
                OnGamepadEnter?.Invoke();
            }
            else
            {
                OnGamepadExit?.Invoke();
            }
            
            Apply(p_mode == InputModeGlobal.InputMode.GAMEPAD);
        }

        /// <summary>
        /// Reused buffer. It receives m_loc and is then rewritten by reference, so input markers
        /// can be replaced before it reaches the text component.
        /// </summary>
        private string l_tempDescription;
        public void Apply(bool p_isGamepad, bool p_immediately = false)
        {
            // Truth table: a false flag with gamepad true shows, a true flag with gamepad true
            // hides, and a true flag with gamepad false shows.
            bool l_showElement = m_showWhenNotGamepad ? !p_isGamepad : p_isGamepad;

            // Sprites and text are refreshed only when the element will be shown and the matcher
            // exists. Visibility is still applied below either way.
            if (l_showElement && Singleton<InputSpriteMatcher>.Instance != null)
            {
                if(m_textToLoc != null)
                {
                    l_tempDescription = m_loc;
                    // Only the skip action's bindings are used to fill the text.
                    Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(new[] { m_skipInput }, ref l_tempDescription);
                    m_textToLoc.text = l_tempDescription;
                }

                // Each image gets its own action's sprite, or both images are filled from the skip
                // action's pair of sprites.
                if (!m_useTwoSpritesInput)
                {
                    if(m_skipInputIMG != null)
                    {
                        m_skipInputIMG.sprite = Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.GetSpriteInput(m_skipInput);
                    }

                    if(m_nextInputIMG != null)
                    {
                        m_nextInputIMG.sprite = Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.GetSpriteInput(m_nextInput);
                    }
                }
                else
                {
                    if(m_skipInputIMG != null)
                    {
                        (m_skipInputIMG.sprite ,m_nextInputIMG.sprite) = Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.GetTwoSpriteInput(m_skipInput);
                    }
                }
            }

            // In animation mode m_elements is ignored. A missing animation means nothing changes.
            if (m_useAnimation)
            {
                if (m_animation == null)
                {
                    return;
                }

                if (!p_immediately)
                {
                    m_animation.PlayAnimations(l_showElement ? UIAnimationType.ENTRY : UIAnimationType.LEAVE);
                }
                else
                {
                    // Immediate mode snaps without playing: hidden uses the initial entry pose and
                    // shown uses the final entry pose.
                    if (!l_showElement)
                    {
                        m_animation.SetInitialEntry();
                    }
                    else
                    {
                        m_animation.SetFinalEntry();
                    }
                }
                return;
            }

            // Null entries in the list are skipped.
            for (int i = 0; i < m_elements.Count; i++)
            {
                if (m_elements[i] != null)
                {
                    m_elements[i].SetActive(l_showElement);
                }
            }
        }
    }
}
