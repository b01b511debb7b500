/*
 * Plays FMOD click, hover and unhover events for a UI element in response to Unity EventSystem
 * callbacks. Pointer enter and select both go to Hover(true), pointer exit and deselect both go to
 * Hover(false), and click calls the AudioManager singleton directly. Each path does nothing when
 * its event is unassigned or CanPlaySound is false. For 3D audio the event plays at SoundPos,
 * which is taken from this element or from an optional origin transform.
 */
using FMODUnity;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.Audio
{
    public class UIAudioPlayer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// This runtime gate is checked by the click path and by both hover directions. Setting it
        /// false silences the element without clearing its events.
        /// </summary>
        public bool CanPlaySound { get; set; } = true;

        [SerializeField] EventReference m_clickSound;
        [SerializeField] EventReference m_hoverSound;
        [SerializeField] EventReference m_unhoverSound;

        [SerializeField] protected bool m_isMenu;
        [SerializeField] bool m_is3DAudio;
        [SerializeField] bool m_isCanvasOverlay;

        [Header("Optional")]
        [SerializeField] RectTransform m_3dSoundOrigin;
        readonly Vector3[] l_corners = new Vector3[4];

        /// <summary>
        /// This scratch field is overwritten on every SoundPos read, and the getter returns a copy
        /// because Vector3 is a struct.
        /// </summary>
        Vector3 l_soundPos;
        /// <summary>
        /// Non-3D uses localPosition and 3D uses the world position, with the optional origin
        /// taking precedence over this transform. Within this class the getter is only read on the
        /// 3D branches.
        /// </summary>
        public Vector3 SoundPos {
            get {
                if (!m_is3DAudio) {
                    l_soundPos = m_3dSoundOrigin == null ? transform.localPosition : m_3dSoundOrigin.localPosition;
                } else  {
                    l_soundPos = m_3dSoundOrigin == null ? transform.position : m_3dSoundOrigin.position;
                }

                if (m_isCanvasOverlay) {
                    // ScreenToWorldPoint reads the input z as the distance from the main camera.
                    // The other branch instead flattens z to 0, so a position of (3, 2, -10)
                    // becomes (3, 2, 0).
                    l_soundPos = Camera.main.ScreenToWorldPoint(l_soundPos);
                } else {
                    l_soundPos.z = 0;
                }

                return l_soundPos;
            }
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            Hover(true);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            Hover(false);
        }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            if (m_clickSound.IsNull || !CanPlaySound) {
                return;
            }

            if (m_is3DAudio) {
                Singleton<AudioManager>.Instance.Play(m_clickSound, SoundPos, m_isMenu);
            } else {
                Singleton<AudioManager>.Instance.Play(m_clickSound, m_isMenu);
            }
        }

        /// <summary>
        /// The new event takes effect on the next click. Passing a reference with IsNull true turns
        /// the click sound off.
        /// </summary>
        public void SetClickSound(EventReference p_eventReference)
        {
            m_clickSound = p_eventReference;
        }

        public void OnSelect(BaseEventData eventData)
        {
            Hover(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Hover(false);
        }

        void Hover(bool p_state)
        {
            // When no AudioManager instance exists, hovering or selecting returns quietly instead
            // of calling Play.
            if (Singleton<AudioManager>.Instance == null || !CanPlaySound) {
                return;
            }

            if (p_state) {
                if (m_hoverSound.IsNull) {
                    return;
                }

                if (m_is3DAudio) {
                    Singleton<AudioManager>.Instance.Play(m_hoverSound, SoundPos, m_isMenu);
                } else {
                    Singleton<AudioManager>.Instance.Play(m_hoverSound, m_isMenu);
                }
            } else {
                if (m_unhoverSound.IsNull) {
                    return;
                }

                if (m_is3DAudio) {
                    Singleton<AudioManager>.Instance.Play(m_unhoverSound, SoundPos, m_isMenu);
                } else {
                    Singleton<AudioManager>.Instance.Play(m_unhoverSound, m_isMenu);
                }
            }
        }
    }
}
