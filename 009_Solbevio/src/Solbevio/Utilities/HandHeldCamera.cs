/*
 * Adds a small hand-held wobble in LateUpdate by using Perlin noise to nudge the local position
 * and local Euler angles around the pose captured in Start. Position noise advances by a counter
 * scaled by m_positionNoiseSpeed, while rotation noise follows Time.time scaled by
 * m_rotationNoiseSpeed. Both methods reuse the scratch vector l_tempVector and set all three of
 * its components before each use.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.Utilities
{
    public class HandHeldCamera : MonoBehaviour
    {
        [Header("Position Settings")]
        [SerializeField] private bool enableMovement = true;
        [ShowIf("enableMovement")]
        [SerializeField] private float m_maxXOffset = 0.05f;
        [ShowIf("enableMovement")]
        [SerializeField] private float m_maxYOffset = 0.05f;
        [ShowIf("enableMovement")]
        [SerializeField] private float m_positionNoiseSpeed = 1.5f;
        [ShowIf("enableMovement")]
        [SerializeField] private bool m_enableXMovement = true;
        [ShowIf("enableMovement")]
        [SerializeField] private bool m_enableYMovement = true;

        [Header("Rotation Settings")]
        [SerializeField] private bool enableRotation = true;
        [ShowIf("enableRotation")]
        [SerializeField] private float m_maxXRotation = 0.5f;
        [ShowIf("enableRotation")]
        [SerializeField] private float m_maxYRotation = 0.5f;
        [ShowIf("enableRotation")]
        [SerializeField] private float m_rotationNoiseSpeed = 1f;
        [ShowIf("enableRotation")]
        [SerializeField] private bool m_enableXRotation = true;
        [ShowIf("enableRotation")]
        [SerializeField] private bool m_enableYRotation = true;

        [Header("Noise Settings")]
        [SerializeField] private Vector2 m_xNoiseOffset = new Vector2(100f, 200f);
        [SerializeField] private Vector2 m_yNoiseOffset = new Vector2(300f, 400f);

        private Vector3 m_originalRotation;
        private Vector3 m_originalPosition;
        private float m_noisePosition;

        private Vector3 l_tempVector;
        private Vector3 l_newRotation;

        private void Start()
        {
            // This records the rest pose. While an effect is on, that property is overwritten
            // every frame, so changes other scripts make to local position or rotation do not
            // persist.
            m_originalRotation = transform.localEulerAngles;
            m_originalPosition = transform.localPosition;
            m_noisePosition = 0;
        }

        private void LateUpdate()
        {
            // Turning a flag off stops the updates but leaves the last offset in place rather than
            // restoring the rest pose.
            if(enableMovement) { MoveCamera(); }
            if(enableRotation) { RotateCamera(); }
        }

        private void MoveCamera()
        {
            m_noisePosition += Time.deltaTime * m_positionNoiseSpeed;

            // Perlin output in 0..1 is mapped to -1..1 and scaled, so a sample of 0.75 with
            // m_maxXOffset 0.05 gives 0.025. X and Y walk the noise along different coordinates
            // and offsets so they do not move in step.
            float xOffset = m_enableXMovement ? (Mathf.PerlinNoise(m_noisePosition + m_xNoiseOffset.x, m_xNoiseOffset.y) * 2 - 1) * m_maxXOffset : 0;
            float yOffset = m_enableYMovement ? (Mathf.PerlinNoise(m_yNoiseOffset.x, m_noisePosition + m_yNoiseOffset.y) * 2 - 1) * m_maxYOffset : 0;

            l_tempVector.x = xOffset;
            l_tempVector.y = yOffset;
            l_tempVector.z = 0;

            transform.localPosition = m_originalPosition + l_tempVector;
        }

        private void RotateCamera()
        {
            float noisePos = Time.time * m_rotationNoiseSpeed;

            float xNoisePos = m_enableXRotation ? (Mathf.PerlinNoise(noisePos + m_xNoiseOffset.x, m_xNoiseOffset.y) * 2 - 1) : 0;
            float yNoisePos = m_enableYRotation ? (Mathf.PerlinNoise(noisePos + m_yNoiseOffset.x, m_yNoiseOffset.y) * 2 - 1) : 0;

            // Noise in -1..1 times the limits gives angle offsets in degrees, which are added to
            // the rest Euler angles. Both axes advance along the noise's first coordinate with
            // separate offsets.
            l_tempVector.x = xNoisePos * m_maxXRotation;
            l_tempVector.y = yNoisePos * m_maxYRotation;
            l_tempVector.z = 0;

            l_newRotation = m_originalRotation + l_tempVector;
            transform.localEulerAngles = l_newRotation;
        }
    }
}
