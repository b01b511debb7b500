/*
 * Spins the object about world Z at m_speed degrees per second with a coroutine. The coroutine
 * starts on enable when m_rotateOnEnable is set and stops on disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Utilities
{
    public class Rotator : MonoBehaviour
    {
        [SerializeField] private bool m_rotateOnEnable = true;
        [FormerlySerializedAs("_speed"), SerializeField] private float m_speed = 90f;

        private Coroutine m_rotationCoroutine;

        private void OnEnable()
        {
            if(m_rotateOnEnable) { 
                Rotate(true);
            }
        }

        private void OnDisable()
        {
            Rotate(false);
        }

        public void Rotate(bool p_state)
        {
            // The stored handle means repeated Rotate(true) calls start only one coroutine, and
            // clearing it on stop lets a later call restart.
            if(p_state && m_rotationCoroutine == null)
            {
                m_rotationCoroutine = StartCoroutine(UpdateAngle());
            }
            else if(!p_state && m_rotationCoroutine != null)
            {
                StopCoroutine(m_rotationCoroutine);
                m_rotationCoroutine = null;
            }
        }

        private IEnumerator UpdateAngle()
        {
            while(true)
            {
                // Scaling by deltaTime keeps the speed independent of frame rate.
                transform.eulerAngles += new Vector3(0, 0, m_speed * Time.deltaTime);
                yield return null;
            }
        }
    }
}
