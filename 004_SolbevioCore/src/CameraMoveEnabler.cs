/*
 * Decides each frame whether a mouse press may start camera movement. Update samples the pointer,
 * checks whether it is over UI and casts a 2D physics ray from the main camera. The mouse-down and
 * mouse-up handlers then read those cached results to set or clear the shared static CAN_MOVE
 * flag. With the map open every hit along the ray is kept, otherwise only the first one.
 */
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.Core
{
    public class CameraMoveEnabler : Singleton<CameraMoveEnabler>
    {
        /// <summary>
        /// Static so other code can read it without the instance; VerifyMouseDown alone sets it
        /// true, and it is cleared by VerifyMouseUp or by a press over UI or with an invalid
        /// pointer.
        /// </summary>
        public static bool CAN_MOVE = false;

        private bool m_isHoveringUI = false;
        private bool m_validRaycast = false;
        private Vector2 l_mousePosition;

        private Ray l_ray;
        private RaycastHit2D l_hit;
        private RaycastHit2D[] l_hits;

        private void Update()
        {
            l_mousePosition = Input.mousePosition;
            // A non-finite pointer position skips the raycast and makes the next VerifyMouseDown
            // refuse movement.
            m_validRaycast = float.IsFinite(l_mousePosition.x) && float.IsFinite(l_mousePosition.y);
            if (m_validRaycast)
            {
                m_isHoveringUI = EventSystem.current.IsPointerOverGameObject();
                l_ray = MainCamera.CAMERA.ScreenPointToRay(l_mousePosition);
                if (IsMapOpen.MAP_OPEN)
                {
                    l_hits = Physics2D.RaycastAll(l_ray.origin, l_ray.direction);
                }
                else
                {
                    l_hit = Physics2D.Raycast(l_ray.origin, l_ray.direction);
                }
            }
        }

        public void VerifyMouseDown()
        {
            if (m_isHoveringUI || !m_validRaycast)
            {
                CAN_MOVE = false;
                return;
            }

            if (IsMapOpen.MAP_OPEN)
            {
                // With no cached hits yet, CAN_MOVE is left unchanged.
                if (l_hits == null)
                {
                    return;
                }

                for (int i = 0; i < l_hits.Length; i++)
                {
                    // This local shadows the field, so the single-ray result stored by Update is
                    // left untouched.
                    RaycastHit2D l_hit = l_hits[i];
                    if (l_hit.collider == null)
                    {
                        continue;
                    }

                    // One hit on the Drag layer, or tagged Wall or CombatArena, is enough to allow
                    // movement; other colliders are passed over.
                    if (l_hit.collider.gameObject.layer != LayerMask.NameToLayer("Drag") && !l_hit.collider.CompareTag("Wall") && !l_hit.collider.CompareTag("CombatArena"))
                    {
                        continue;
                    }

                    CAN_MOVE = true;
                    break;
                }
            }
            else
            {
                // A press that hits nothing, or only a collider that does not qualify, returns
                // without touching CAN_MOVE.
                if (l_hit.collider == null)
                {
                    return;
                }

                if (l_hit.collider.gameObject.layer != LayerMask.NameToLayer("Drag") && !l_hit.collider.CompareTag("Wall") && !l_hit.collider.CompareTag("CombatArena"))
                {
                    return;
                }

                CAN_MOVE = true;
            }
        }

        public void VerifyMouseUp()
        {
            CAN_MOVE = false;
        }
    }
}
