/*
 * Bobs the object vertically around the local position captured in Start, following a sine wave
 * scaled by m_range.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class FloatingObject : MonoBehaviour
    {
        [SerializeField] private float m_range = 0.5f;
        [SerializeField] private float m_frequency = 1f;

        private Vector3 m_startPosition;

        private float l_yPos;
        void Start()
        {
            m_startPosition = transform.localPosition;
        }

        void Update()
        {
            // The offset swings between -m_range and +m_range; with m_frequency 1 one cycle takes
            // about 6.28 seconds.
            l_yPos = Mathf.Sin(Time.time * m_frequency) * m_range;
            transform.localPosition = m_startPosition + new Vector3(0, l_yPos, 0);
        }
    }
}
