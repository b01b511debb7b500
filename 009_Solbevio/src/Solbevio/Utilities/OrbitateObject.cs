/*
 * Circles the object around a target in the world XY plane at m_speed degrees per second, keeping
 * the radius and starting angle measured in Start. It also turns the object about Z to face the
 * target, plus m_rotationOffset degrees.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class OrbitateObject : MonoBehaviour
    {
        [SerializeField] private Transform m_target;
        [SerializeField] private float m_speed;
        [SerializeField] private float m_rotationOffset;

        private float m_radius;
        private float m_angle;

        private void Start()
        {
            // With no target set, the parent is used. With neither, Update does nothing.
            if(m_target == null && transform.parent != null)
            {
                m_target = transform.parent;
            }

            if(m_target != null)
            {
                Vector3 l_direction = (transform.position - m_target.position);
                m_radius = l_direction.magnitude;
                m_angle = Mathf.Atan2(l_direction.y, l_direction.x) * Mathf.Rad2Deg;
            }
        }

        private void Update()
        {
            if(m_target == null) { return; }

            m_angle += m_speed * Time.deltaTime;

            float angle_rad = m_angle * Mathf.Deg2Rad;
            float x = Mathf.Cos(angle_rad) * m_radius;
            float y = Mathf.Sin(angle_rad) * m_radius;

            // Z is taken from the target, so the object moves into the target's plane on the first
            // frame.
            transform.position = m_target.position + new Vector3(x, y, 0);

            Vector3 l_directionToTarget = (m_target.position - transform.position);

            float l_targetAngle = Mathf.Atan2(l_directionToTarget.y, l_directionToTarget.x) * Mathf.Rad2Deg + m_rotationOffset;
            transform.rotation = Quaternion.Euler(0, 0, l_targetAngle);
        }
    }
}
