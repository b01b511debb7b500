/*
 * Declares a global ShaderAnimationType enum and an abstract base window. ToggleWindow, Show and
 * Hide each set m_isActive, raise OnUIWindowStateChanged and change visibility, either by writing
 * the canvas group directly when there is no animation behaviour or by playing an entry or leave
 * animation. Each then plays an appear or disappear sound, in 3D at SoundPos when configured,
 * updates interactivity and the gamepad focus panel, and notifies UIManager. The focus panel
 * listens for control-scheme changes from ShowFocusPanel until HideFocusPanel.
 */
using System;
using FMODUnity;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Solbevio.InputSystem;

public enum ShaderAnimationType
{
    ENTRY,
    LEAVE
}

namespace Solbevio.UI
{
    public abstract class UIWindow : NavigableWindow
    {
        [Header("Audio")]
        [SerializeField] protected EventReference m_appearSound;
        [SerializeField] protected EventReference m_disappearSound;
        [SerializeField] protected bool           m_isMenu;
        [SerializeField] private bool             m_is3DAudio;
        [SerializeField] private bool             m_isCanvasOverlay;
        [SerializeField] private bool             m_useLocalPos;
        [SerializeField] private RectTransform    m_3dSoundOrigin;
        /// <summary>
        /// Scratch field reused by each SoundPos read.
        /// </summary>
        Vector3                l_soundPos;
        /// <summary>
        /// Uses m_3dSoundOrigin when set, otherwise this transform, in local or world space. On an
        /// overlay canvas the position is in screen space, so it is converted through the main
        /// camera; otherwise z is flattened, so (3, 2, 5) becomes (3, 2, 0).
        /// </summary>
        protected Vector3         SoundPos 
        {
            get
            {
                if (m_useLocalPos)
                {
                    l_soundPos = m_3dSoundOrigin == null ? transform.localPosition : m_3dSoundOrigin.localPosition;
                }
                else
                {
                    l_soundPos = m_3dSoundOrigin == null ? transform.position : m_3dSoundOrigin.position;
                }

                if (m_isCanvasOverlay)
                {
                    l_soundPos = Camera.main.ScreenToWorldPoint(l_soundPos);
                }
                else
                {
                    l_soundPos.z = 0;
                }

                return l_soundPos;

            }
        }
        
                
        [Header("References")]
        [SerializeField] protected CanvasGroup m_canvasGroup;
        
        [SerializeField] protected UIAnimationBehaviour m_enableDisableAnimations;
        
        [SerializeField] private UIAnimationBehaviour   m_gamepadFocusPanel;
        
        public System.Action<bool> OnUIWindowStateChanged;
        public System.Action OnUIWindowEnabled;
        
        /// <summary>
        /// Shown read-only in the inspector; it flips as soon as a show or hide starts, before any
        /// animation ends.
        /// </summary>
        [SerializeField, ReadOnly] protected bool  m_isActive = false;

        public bool IsActive => m_isActive;

        public UIAnimationBehaviour EnableDisableAnimations => m_enableDisableAnimations;
        /// <summary>
        /// Always false without an animation behaviour, so such windows are never treated as busy.
        /// </summary>
        public bool Animating => EnableDisableAnimations != null && EnableDisableAnimations.Animating;

        protected virtual void Awake()
        {
        }

        [Button]
        public virtual void ToggleWindow()
        {
            // The toggle is ignored while the animation is still running, so the flag and the
            // visible state stay in step.
            if (Animating)
            {
                return;
            }
            // The flag flips before the visuals change, so listeners see the new state
            // immediately.
            m_isActive = !m_isActive;
            OnUIWindowStateChanged?.Invoke(m_isActive);
            
            if (m_enableDisableAnimations == null)
            {
                m_canvasGroup.alpha = m_isActive ? 1 : 0;
                m_canvasGroup.interactable = m_isActive;
                m_canvasGroup.blocksRaycasts = m_isActive;
            }
            else if (!m_enableDisableAnimations.Animating)
            {
                // The direction follows the last animation the behaviour played: after entry it
                // plays leave, otherwise entry, and OnUIWindowEnabled fires only once entry
                // completes.
                if (m_enableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
                {
                    m_enableDisableAnimations.PlayLeaveAnimations();
                }
                else
                {
                    m_enableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                    {
                        OnUIWindowEnabled?.Invoke();
                    });
                }   
            }
            
            // Reproducimos sonido
            if (m_isActive && !m_appearSound.IsNull)
            {
                if (m_is3DAudio)
                {
                    AudioManager.Instance.Play(m_appearSound, SoundPos, false);
                }
                else
                {
                    AudioManager.Instance.Play(m_appearSound, false);
                }
            }
            else if(!m_isActive && !m_disappearSound.IsNull)
            {
                if (m_is3DAudio)
                {
                    AudioManager.Instance.Play(m_disappearSound, SoundPos, false);
                }
                else
                {
                    AudioManager.Instance.Play(m_disappearSound, false);
                }
            }

            // Toggle changes interactivity only in gamepad mode, whereas Show and Hide always
            // change it.
            if (InputManager.InGamepadMode)
            {
                SetInteractable(m_isActive);
            }
            
            if (m_isActive)
            {
                ShowFocusPanel();
                
                // Desactivamos el canvas de selección del siguiente mapa
                Singleton<UIManager>.Instance?.OnOpenAnyUI?.Invoke();
                HoverPopupTarget.ForceHide();
            }
            else
            {
                HideFocusPanel();
                
                // Miramos si volver a activar el canvas de selección del siguiente mapa
                Singleton<UIManager>.Instance?.CheckIfEveryUIClosed();
            }
        }
        
        /// <summary>
        /// Marks the window active and plays entry only when the animation is idle and last played
        /// leave, so a second Show does not replay it. The after-action runs after entry finishes,
        /// or at once when no entry is played.
        /// </summary>
        [Button]
        public virtual void Show(bool p_playSound = true, Action p_afterAction = null)
        {
            // Unlike ToggleWindow, Show is not blocked while animating, and it sets the flag even
            // if no entry plays.
            m_isActive = true;
            OnUIWindowStateChanged?.Invoke(m_isActive);
            
            if (m_enableDisableAnimations == null)
            {
                m_canvasGroup.alpha = 1;
                m_canvasGroup.interactable = true;
                m_canvasGroup.blocksRaycasts = true;
                p_afterAction?.Invoke();
            }
            else if(!m_enableDisableAnimations.Animating && m_enableDisableAnimations.m_currentState == UIAnimationType.LEAVE)
            {
                m_enableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    p_afterAction?.Invoke();
                    OnUIWindowEnabled?.Invoke();
                });
            }
            else
            {
                p_afterAction?.Invoke();
            }
            
            // Reproducimos sonido
            if (p_playSound && !m_appearSound.IsNull)
            {
                if(m_is3DAudio)
                {
                    AudioManager.Instance.Play(m_appearSound, SoundPos, m_isMenu);
                }
                else
                {
                    AudioManager.Instance.Play(m_appearSound, false);
                }
            }

            // Interactivity and the focus panel are updated every call, even when no entry
            // animation plays.
            SetInteractable(true);
            
            ShowFocusPanel();
            
            // Desactivamos el canvas de selección del siguiente mapa
            Singleton<UIManager>.Instance?.OnOpenAnyUI?.Invoke();
            HoverPopupTarget.ForceHide();
        }
        
        [Button]
        void Hide()
        {
            Hide(true, null);
        }

        /// <summary>
        /// Leave plays only from the entry state; without animations the callback runs at once.
        /// </summary>
        public virtual void Hide(bool p_playSound = true, Action p_action = null)
        {
            m_isActive = false;
            OnUIWindowStateChanged?.Invoke(m_isActive);
            
            
            if (m_enableDisableAnimations == null)
            {
                m_canvasGroup.alpha = 0;
                m_canvasGroup.interactable = false;
                m_canvasGroup.blocksRaycasts = false;
                p_action?.Invoke();
            }
            else if(!m_enableDisableAnimations.Animating && m_enableDisableAnimations.m_currentState == UIAnimationType.ENTRY)
            {
                // When the behaviour is busy or already in leave, nothing plays and p_action is
                // never called.
                m_enableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, p_action);
            }
            
            // Reproducimos sonido
            if (p_playSound && !m_disappearSound.IsNull)
            {
                if(m_is3DAudio)
                {
                    AudioManager.Instance.Play(m_disappearSound, SoundPos, m_isMenu);
                }
                else
                {
                    AudioManager.Instance.Play(m_disappearSound, false);
                }
            }
            
            SetInteractable(false);
            
            HideFocusPanel();
        
            // Miramos si volver a activar el canvas de selección del siguiente mapa
            Singleton<UIManager>.Instance?.CheckIfEveryUIClosed();
        }

        /// <summary>
        /// Subscribes to scheme changes for as long as the window is shown, but plays the panel's
        /// entry only in gamepad mode.
        /// </summary>
        private void ShowFocusPanel()
        {
            if (m_gamepadFocusPanel == null)
            {
                return;
            }
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleOnFocusPanelControlScheme);
            if (InputManager.InGamepadMode)
            {
                m_gamepadFocusPanel.PlayAnimations(UIAnimationType.ENTRY, null);
            }
        }
        /// <summary>
        /// Unsubscribes and always plays leave, whatever the input mode.
        /// </summary>
        private void HideFocusPanel()
        {
            if (m_gamepadFocusPanel == null)
            {
                return;
            }
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleOnFocusPanelControlScheme);
            m_gamepadFocusPanel.PlayAnimations(UIAnimationType.LEAVE, null);
        }
        
        /// <summary>
        /// Keyboard-mouse hides the panel; any other mode shows it.
        /// </summary>
        protected virtual void HandleOnFocusPanelControlScheme(InputModeGlobal.InputMode p_mode)
        {
            if (m_gamepadFocusPanel == null)
            {
                return;
            }
            m_gamepadFocusPanel.PlayAnimations(p_mode == InputModeGlobal.InputMode.KEYBOARD_MOUSE ? UIAnimationType.LEAVE : UIAnimationType.ENTRY, null);
        }
    }
}
