/*
 * Tilts a card while it is dragged, using a damped spring toward a tilt proportional to its
 * smoothed velocity. Optionally it feeds that velocity and a time-since-stop value to the card
 * shader for a wobble, and plays bounce animations on release. OnStartGrab starts AnimDragging,
 * which samples the transform each frame while m_dragging is true. OnReleaseGrab clears that flag,
 * so the coroutine leaves its loop, eases the tilt back with the drop stiffness and damping, then
 * snaps rotation flat. The l_ fields are per-frame physics state shared by AnimDragging and
 * CalcRotation. The mouse callbacks drive the same path only when the debug flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.VFX.Animation;

namespace Solbevio.Cards
{
    public class CardWobbleEffectBehaviour : MonoBehaviour
    {
        [Header("Configuration")]
        [Tooltip("If true, applies shader wobble effects and bounce animations. If false, only applies physics-based rotation.")]
        [SerializeField]
        private bool m_applyWobbleAndBounce = true;
        /// <summary>
        /// Speed above which the shader's wobble velocity is refreshed and the stop timer reset.
        /// </summary>
        [SerializeField] private float m_wobbleThreshold = 0.5f;
        /// <summary>
        /// Per-axis limit on the velocity sent to the shader.
        /// </summary>
        [SerializeField] private float m_maxWobbleVelocity = 1.0f;

        /// <summary>
        /// Limit in degrees on both the tilt target and the applied tilt.
        /// </summary>
        [SerializeField] private float m_rotationMaxAngle = 45f;
        [SerializeField] private float m_stiffness = 20f;
        [SerializeField] private float m_damping = 5f;
        /// <summary>
        /// The drop values replace m_stiffness and m_damping only while the tilt eases back after
        /// release.
        /// </summary>
        [SerializeField] private float m_stiffnessDrop = 20f;
        [SerializeField] private float m_dampingDrop = 5f;

        [SerializeField] private Card m_card;
        [SerializeField] private Renderer m_renderer;
        /// <summary>
        /// Smooth time for Vector2.SmoothDamp on the velocity; smaller values follow the raw
        /// per-frame velocity more closely.
        /// </summary>
        [SerializeField] private float m_smoothVelocity = 0f;

        [Header("Rotation")]
        [SerializeField] private Vector2 m_rotationStrength;

        [Header("Drop")]
        [SerializeField] private float m_dropAnimDuration;

        [Header("Bounce")]
        [SerializeField] private AnimShaderBehavior m_fullBounceAnim;
        [SerializeField] private AnimShaderBehavior m_bounceAfterMoveAnim;

        private Vector3 m_mousePosition = Vector3.zero;
        private Vector3 m_mousePositionOffset = Vector3.zero;
        /// <summary>
        /// Decides whether AnimDragging plays the drop easing; the coroutine sets it back to true
        /// when it finishes.
        /// </summary>
        private bool m_wasGrabbing = false;
        private bool m_dragging = false;
        private Coroutine m_dragginCoroutine;

        [Header("DEBUG")]
        [SerializeField] private bool DEBUGMoveWithMouse;

        #region Internal Variables
        /// <summary>
        /// Kept between frames. l_angularVelocity is never reset by AnimDragging, so it carries
        /// over into the next drag.
        /// </summary>
        Vector3 l_currentPosition, l_lastPosition;
        Vector3 l_tempRotation, l_tempRotationTarget;
        Vector3 l_refRotationVelocity;
        Vector2 l_refVelocity;
        float l_speed;
        float l_timeSinceStop;
        Vector2 l_tempVelocity, l_lastVelocity, l_clampedVelocity;
        Vector2 l_diff, l_currentAngle;
        Vector2 l_angularAcc;
        Vector2 l_angularVelocity;
        #endregion

        private void OnEnable()
        {
            // Every enable starts flat, with the shader wobble cleared.
            ResetRotation();
        }

        private void OnMouseDown()
        {
            if (DEBUGMoveWithMouse)
            {
                OnStartGrab();
            }
        }

        private void OnMouseDrag()
        {
            if (DEBUGMoveWithMouse)
            {
                OnGrabbing();
            }
        }

        private void OnMouseUp()
        {
            if (DEBUGMoveWithMouse)
            {
                OnReleaseGrab();
            }
        }

        public void OnStartGrab(bool p_isCardLocked = false)
        {
            if (DEBUGMoveWithMouse)
            {
                m_mousePosition = Input.mousePosition;
                // Sets the screen point's depth to the negated camera z before converting it to
                // world space.
                m_mousePosition.z = -MainCamera.CAMERA.transform.position.z;
                m_mousePosition = MainCamera.CAMERA.ScreenToWorldPoint(m_mousePosition);
                // Keeps the offset between the card and the pointer, so the card does not jump to
                // the cursor.
                m_mousePositionOffset = transform.position - m_mousePosition;
            }

            m_dragging = true;

            if (m_applyWobbleAndBounce)
            {
                // Bounce animations are stopped so they do not play on top of the drag wobble.
                if (m_fullBounceAnim.GetIsPlaying) m_fullBounceAnim.StopAllCoroutines();
                if (m_bounceAfterMoveAnim.GetIsPlaying) m_bounceAfterMoveAnim.StopAllCoroutines();
            }

            // This should not be called if the object is idle (Should not drag stack if the head is not dragging)
            if (m_dragginCoroutine != null)
            {
                // Restarts the drag coroutine instead of running a second copy.
                StopCoroutine(m_dragginCoroutine);
            }

            // StartCoroutine fails on an inactive object, so an inactive card only gets m_dragging
            // set.
            if (gameObject.activeInHierarchy)
            {
                // Only play the shake if the card is not in stack
                if (m_card == null || (m_card != null && !m_card.Stackable.GetHeadOfStack().Card.PhysicalCollision.MovementLocked))
                {
                    // Runs when there is no Card or when the stack head's PhysicalCollision is not
                    // movement-locked.
                    m_dragginCoroutine = StartCoroutine(AnimDragging());
                }
            }
        }

        public void OnGrabbing()
        {
            if (m_dragging && DEBUGMoveWithMouse)
            {
                m_mousePosition = Input.mousePosition;
                m_mousePosition.z = -MainCamera.CAMERA.transform.position.z;
                m_mousePosition = MainCamera.CAMERA.ScreenToWorldPoint(m_mousePosition);
                // Outside debug mode OnGrabbing does nothing, and position changes come from
                // elsewhere.
                transform.position = m_mousePosition + m_mousePositionOffset;
            }
        }

        /// <summary>
        /// Passing false skips both the bounce and the drop easing in AnimDragging.
        /// </summary>
        public void OnReleaseGrab(bool p_wasGrabbing = true)
        {
            m_wasGrabbing = p_wasGrabbing;
            m_dragging = false;

            if (m_wasGrabbing && m_applyWobbleAndBounce)
            {
                // l_speed is the last smoothed speed from the drag loop. Above 1 unit per second
                // it plays the after-move bounce; otherwise it plays the full bounce.
                if (l_speed > 1)
                {
                    PlayBounceAfterMoveAnim();
                }
                else
                {
                    PlayFullBounceAnim();
                }
            }
        }

        private IEnumerator AnimDragging()
        {
            // Initialize variable
            l_lastPosition = transform.position;
            l_tempVelocity = l_lastVelocity = Vector2.zero;
            // Starts the timer at a very large value, the same one ResetRotation sends to the
            // shader.
            l_timeSinceStop = int.MaxValue;
            l_tempRotation = l_tempRotationTarget = Vector3.zero;

            if (m_applyWobbleAndBounce)
            {
                m_renderer.material.SetFloat("_BounceTimeSinceStop", l_timeSinceStop);
                m_renderer.material.SetFloat("_WobbleThreshold", m_wobbleThreshold);
                m_renderer.material.SetVector("_WobbleVelocity", l_lastVelocity);
            }

            // Waits one frame so the first velocity sample covers real movement since
            // l_lastPosition.
            yield return null;
            while (m_dragging)
            {
                l_currentPosition = transform.position;
                // Raw velocity is the position change per frame: moving 0.1 units in 0.02 s gives
                // 5 units/s on that axis before smoothing. The z part is dropped by the Vector2
                // conversion.
                l_tempVelocity = Vector2.SmoothDamp(l_tempVelocity, (l_currentPosition - l_lastPosition) / Time.deltaTime, ref l_refVelocity, m_smoothVelocity);
                l_speed = l_tempVelocity.magnitude;

                if (m_applyWobbleAndBounce)
                {
                    if (l_speed > m_wobbleThreshold)
                    {
                        // Fast movement resets the stop timer and records the velocity; slower
                        // frames keep the last fast velocity and let the timer grow.
                        l_timeSinceStop = 0;
                        l_lastVelocity = l_tempVelocity;
                    } else
                    {
                        l_timeSinceStop += Time.deltaTime;
                    }
                }

                // Calc rotation
                l_tempRotationTarget.x = Mathf.Clamp(l_tempVelocity.y * m_rotationStrength.x, -m_rotationMaxAngle, m_rotationMaxAngle);
                // Vertical motion tilts around x, and horizontal motion tilts around y in the
                // opposite direction. For example, velocity (2, 0) with strength (5, 5) gives a y
                // target of -10°.
                l_tempRotationTarget.y = Mathf.Clamp(-l_tempVelocity.x * m_rotationStrength.y, -m_rotationMaxAngle, m_rotationMaxAngle);
                
                CalcRotation();

                if (m_applyWobbleAndBounce)
                {
                    // Send velocity to shader
                    l_clampedVelocity.x = Mathf.Clamp(l_lastVelocity.x, -m_maxWobbleVelocity, m_maxWobbleVelocity);
                    // The clamped velocity comes from the last fast velocity, not the current one,
                    // so the wobble direction holds while the card slows.
                    l_clampedVelocity.y = Mathf.Clamp(l_lastVelocity.y, -m_maxWobbleVelocity, m_maxWobbleVelocity);

                    m_renderer.material.SetFloat("_BounceTimeSinceStop", l_timeSinceStop);
                    m_renderer.material.SetVector("_WobbleVelocity", l_clampedVelocity);
                }

                l_lastPosition = l_currentPosition;
                
                yield return null;
            }

            // Runs after m_dragging turns false. If the release passed false, rotation snaps flat
            // without easing.
            if (m_wasGrabbing)
            {
                // End dragging, need to reset rotation
                l_tempRotationTarget = Vector2.zero;
                // The easing lasts m_dropAnimDuration seconds, whether or not the spring has
                // settled.
                float l_duration = m_dropAnimDuration, l_time = 0;
                while (l_time < l_duration)
                {
                    CalcRotation(true);
                    yield return null;
                    l_time += Time.deltaTime;
                }
            }

            l_tempRotation = Vector3.zero;

            // Forces an exactly flat rotation after the spring, so no small leftover angle
            // remains.
            transform.rotation = Quaternion.Euler(l_tempRotation);
            m_wasGrabbing = true;
        }

        public void SetRenderer(Renderer p_newRenderer)
        {
            m_renderer = p_newRenderer;
        }

        /// <summary>
        /// Physics calc of rotation
        /// </summary>
        private void CalcRotation(bool p_drop = false)
        {
            // Calc rotation in the -180 to 180 range
            l_currentAngle.x = transform.eulerAngles.x > 180 ? transform.eulerAngles.x - 360 : transform.eulerAngles.x;
            // Euler angles come back as 0 to 360, so values above 180 are shifted down. For
            // example, 350° becomes -10°.
            l_currentAngle.y = transform.eulerAngles.y > 180 ? transform.eulerAngles.y - 360 : transform.eulerAngles.y;

            // Calc diff of current rotation and target (The target is the speed target)
            l_diff.x = Mathf.DeltaAngle(l_tempRotationTarget.x, l_currentAngle.x);
            // Mathf.DeltaAngle gives current minus target, wrapped to ±180. It is positive when
            // the card has tilted past its target.
            l_diff.y = Mathf.DeltaAngle(l_tempRotationTarget.y, l_currentAngle.y);

            // Calc acceleration using the stiffness and the damping
            l_angularAcc = - (p_drop ? m_stiffnessDrop : m_stiffness) * l_diff + -(p_drop ? m_dampingDrop : m_damping) * l_angularVelocity;

            // Update rotation velocity
            l_angularVelocity += l_angularAcc * Time.deltaTime;

            // Calc the angles
            l_currentAngle += l_angularVelocity * Time.deltaTime;

            // Spring step: acc = -k·diff - c·velocity. With k 20, c 5, diff 10° and velocity 0,
            // acc is -200°/s². Over 0.02 s that gives velocity -4°/s and moves the angle -0.08°. z
            // is always written as 0.
            transform.rotation = Quaternion.Euler(
                Mathf.Clamp(l_currentAngle.x, -m_rotationMaxAngle, m_rotationMaxAngle),
                Mathf.Clamp(l_currentAngle.y, -m_rotationMaxAngle, m_rotationMaxAngle),
                0.0f);
        }

        public void PlayFullBounceAnim()
        {
            m_fullBounceAnim.PlayEnteryAnimations();
        }

        public void PlayBounceAfterMoveAnim()
        {
            m_bounceAfterMoveAnim.PlayEnteryAnimations();
        }

        public void ResetRotation() {
            if (m_dragginCoroutine != null) StopCoroutine(m_dragginCoroutine);
            if(m_applyWobbleAndBounce)
            {
                m_renderer.material.SetFloat("_BounceTimeSinceStop", int.MaxValue);
                m_renderer.material.SetVector("_WobbleVelocity", Vector2.zero);
            }
            // Also stops the drag coroutine, but it does not change m_dragging.
            transform.rotation = Quaternion.identity;
        }
    }
}
