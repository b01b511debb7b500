/*
 * Turns the object toward the mouse. The pointer's offset from screen centre, clamped to ±0.5 per
 * axis, becomes target X and Y angles, and the local rotation eases toward them each frame.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class MouseParallaxRotation : MonoBehaviour
    {
        [SerializeField] private float m_limitX = 10;
        [SerializeField] private float m_limitY = 10;
        [SerializeField] private float m_smoothingSpeed = 5f;
        [SerializeField] private bool m_invertX;
        [SerializeField] private bool m_invertY;

        private Quaternion m_targetRotation;

        private void Update()
        {
            float mousePositionX = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f), -0.5f, 0.5f);
            // The vertical offset, negated and scaled by m_limitX, becomes the X angle, so with a
            // limit of 10 the top edge gives -5°.
            float mousePositionY = -Mathf.Clamp((Input.mousePosition.y / Screen.height) - 0.5f, -0.5f, 0.5f) * m_limitX;
            float mousePositionZ = mousePositionX * m_limitY;

            if(m_invertX)
            {
                mousePositionY *= -1;
            }
            if(m_invertY)
            {
                mousePositionZ *= -1;
            }

            m_targetRotation = Quaternion.Euler(mousePositionY, mousePositionZ, 0);
            transform.localRotation = Quaternion.Lerp(transform.localRotation, m_targetRotation, (Time.deltaTime * m_smoothingSpeed));
        }
    }
}
