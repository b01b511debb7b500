/*
 * Scales an object in X and Y from its world Z position, so lower Z gives a larger scale, while Z
 * scale keeps m_originalScale.z. Awake applies it once. After that, Update reapplies it only after
 * UseScaleConverter(true), and only when Z has changed or the X scale no longer matches the last
 * factor.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.Utilities
{
    public class DepthToScaleConverter : MonoBehaviour
    {
        [SerializeField] private float m_scalePerZUnit = 0.1f;

        [SerializeField] private float m_baseScale = 1f;

        [SerializeField] private Vector3 m_originalScale = Vector3.one;

        private float m_previousZ;
        private bool m_useScaleConverter;

        private float l_scaleFactor;

        private void Awake()
        {
            UpdateScale();
        }

        private void OnDisable()
        {
            m_previousZ = 0f;
        }

        private void Update()
        {
            if(!m_useScaleConverter) { return; }

            if(!Mathf.Approximately(m_previousZ, transform.position.z) ||
                !Mathf.Approximately(l_scaleFactor, transform.localScale.x))
            {
                UpdateScale();
            }
        }

        public void UpdateScale()
        {
            // Example: base 1 with 0.1 per unit gives 1.5 at z = -5 and 0.5 at z = 5.
            l_scaleFactor = m_baseScale + (-transform.position.z * m_scalePerZUnit);
            transform.localScale = new Vector3(
                    m_originalScale.x * l_scaleFactor,
                    m_originalScale.y * l_scaleFactor,
                    m_originalScale.z
            );
            m_previousZ = transform.position.z;
        }

        public void UseScaleConverter(bool p_use)
        {
            m_useScaleConverter = p_use;
        }
    }
}
