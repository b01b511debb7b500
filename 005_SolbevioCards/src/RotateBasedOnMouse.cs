/*
 * Tilts a target transform toward the mouse each frame, and eases it back to its starting local
 * rotation when no tilt applies. Awake records that starting rotation. Update calls
 * RotateBasedOnMousePosition, which picks a goal rotation and speed, then slerps the target one
 * step toward it. Tilting needs the cursor inside the screen and, in hover-only mode, a Draggable
 * that reports being hovered. Disabling the component snaps the target back at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.Cards
{
    public class RotateBasedOnMouse : MonoBehaviour
    {
    
        /// <summary>
        /// Maximum tilt in degrees: the X angle comes from the vertical mouse position, the Y angle
        /// from the horizontal one.
        /// </summary>
        public float m_xAxisRotationLimit = 20f;
        public float m_yAxisRotationLimit = 20f;
        public float m_resetInterpolationSpeed = 5f;
        public float m_interactiveInterpolationSpeed = 5f;
        /// <summary>
        /// When set, tilting needs a hovered Draggable, so without a Draggable the target never
        /// tilts.
        /// </summary>
        [Header("Config")]
        public bool m_rotateJustOnHover = false;

        /// <summary>
        /// Captured once in Awake, from the target if assigned, otherwise from this object.
        /// </summary>
        private Quaternion m_originalRotation;

        [SerializeField] private Transform m_targetTransform;
        [SerializeField] private Draggable m_draggable;

        private bool l_performInteractiveRotation;
        private bool l_isMouseInsideWindow;
        private Quaternion l_targetInteractiveRotation;
        private Quaternion l_finalTargetSlerpRotation;
        private Quaternion l_baseRotationForInteractiveEffect;
        private float l_mappedMouseX;
        private float l_mappedMouseY;
        private float l_targetEulerX;
        private float l_targetEulerY;
        private float p_currentSlerpSpeed;

        private void Awake()
        {
            if (m_targetTransform != null)
            {
                m_originalRotation = m_targetTransform.localRotation;
            }
            else
            {
                m_originalRotation = transform.localRotation;
            }
        }

        private void Update()
        {
            RotateBasedOnMousePosition();
        }

        public void RotateBasedOnMousePosition()
        {
            if (m_targetTransform == null)
            {
                return;
            }

            l_performInteractiveRotation = false;

            l_isMouseInsideWindow = Input.mousePosition.x >= 0f &&
                                  Input.mousePosition.x <= Screen.width &&
                                  Input.mousePosition.y >= 0f &&
                                  Input.mousePosition.y <= Screen.height;

            // Default to easing back to the original rotation; the branches below replace this
            // only when tilting applies.
            l_finalTargetSlerpRotation = m_originalRotation;
            p_currentSlerpSpeed = m_resetInterpolationSpeed;

            if (l_isMouseInsideWindow && m_draggable != null)
            {
                if (!m_rotateJustOnHover || (m_rotateJustOnHover && m_draggable.IsHovered))
                {
                    l_performInteractiveRotation = true;
                }
            }
            else if (l_isMouseInsideWindow && m_draggable == null && !m_rotateJustOnHover)
            {
                l_performInteractiveRotation = true;
            }

            if (l_performInteractiveRotation)
            {
                // Maps the cursor to -1..1 from screen center, e.g. x at three quarters of the
                // width gives (0.75 - 0.5) * 2 = 0.5, so a 20 degree limit yields a Y angle of
                // -10.
                l_mappedMouseX = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f) * 2f, -1f, 1f);
                l_mappedMouseY = Mathf.Clamp((Input.mousePosition.y / Screen.height - 0.5f) * 2f, -1f, 1f);

                l_targetEulerX = l_mappedMouseY * m_xAxisRotationLimit;
                l_targetEulerY = -l_mappedMouseX * m_yAxisRotationLimit;

                if (m_targetTransform != null)
                {
                    l_baseRotationForInteractiveEffect = m_originalRotation;
                }
                else
                {
                    l_baseRotationForInteractiveEffect = transform.localRotation;
                }

                // The tilt is composed onto the original rotation, so it acts in the target's
                // starting local frame.
                l_targetInteractiveRotation = l_baseRotationForInteractiveEffect * Quaternion.Euler(l_targetEulerX, l_targetEulerY, 0f);
                l_finalTargetSlerpRotation = l_targetInteractiveRotation;
                p_currentSlerpSpeed = m_interactiveInterpolationSpeed;
            }

            // Each frame covers a fraction deltaTime times speed of the remaining way, e.g. 0.016
            // * 5 = 0.08, so motion slows near the goal.
            m_targetTransform.localRotation = Quaternion.Slerp(
                m_targetTransform.localRotation,
                l_finalTargetSlerpRotation,
                Time.deltaTime * p_currentSlerpSpeed
            );
        }

        public void ResetToOriginalRotation()
        {
            if (m_targetTransform != null)
            {
                m_targetTransform.localRotation = m_originalRotation;
            }
        }

        /// <summary>
        /// Leaves the target in its starting pose rather than mid-tilt.
        /// </summary>
        void OnDisable()
        {
            ResetToOriginalRotation();
        }
    }
}
