/*
 * Represents one drawn route between two exploration points, with an optional blocker point.
 * UpdateRoute colours the route by one of three states: blocked while the blocker object is
 * active; reachable once explored, or when point A is visited or a hub and point B can be moved
 * to; and unreachable otherwise. UnlockRoute plays the blocker's removal animation, then hides the
 * blocker and raises OnUnblockRoute. Save and Load keep the explored and blocked flags under keys
 * built from an index string, and Load replays SetRouteExplored and UnlockRoute to restore them.
 */
using System;
using LZTween;
using Solbevio.SO;
using Solbevio.Utilities;
using NaughtyAttributes;
using Solbevio.Core;
using Solbevio.Save;
using UnityEngine;
using UnityEngine.U2D;


namespace Solbevio.Core
{
    public class ExplorationRouteBehaviour : MonoBehaviour
    {
        #region Variables

        [Header("Points")]
        [SerializeField] private ExplorationPointBehaviour m_pointA;
        [SerializeField] private ExplorationPointBehaviour m_pointB;

        [Header("Blocker")]
        [SerializeField] private ExplorationPointBehaviour m_blocker;

        /// <summary>
        /// Applied to m_spriteShapeRenderer.color by UpdateRoute, one per branch, in the order
        /// blocked, reachable, unreachable.
        /// </summary>
        [Header("Colors")]
        [SerializeField] private Color m_blockedRouteColor;
        [SerializeField] private Color m_canMoveToRouteColor;
        [SerializeField] private Color m_cannotMoveToRouteColor;

        [Header("References")]
        [SerializeField] private SpriteShapeRenderer m_spriteShapeRenderer;
        [SerializeField] private SpriteShapeController m_spriteShapeController;

        /// <summary>
        /// When set, Start deactivates point B, the blocker and this route's own object, and
        /// ResetRoute leaves the blocker inactive.
        /// </summary>
        [Header("Debug")]
        [SerializeField] private bool m_hide = false;
        [SerializeField] private string m_gizmoDebugName;
        [SerializeField] private string m_gizmoDebugColor = "red";
        [SerializeField] private float m_gizmoDebugPosition = 0.25f;

        // local variables
        private bool m_explored = false;
        /// <summary>
        /// Holds the loaded blocked flag only while Load runs; no other shown member reads it.
        /// </summary>
        private bool l_isBlocked;

        // public actions
        public Action<ExplorationRouteBehaviour> OnUnblockRoute;
        #endregion

        #region Properties
        public ExplorationPointBehaviour PointA => m_pointA;
        public ExplorationPointBehaviour PointB => m_pointB;
        
        /// <summary>
        /// Throws when no blocker is assigned, unlike IsBlocked, which checks for null first.
        /// </summary>
        public Vector3 BlockerPosition => m_blocker.transform.position;

        /// <summary>
        /// Derived from the blocker object's own active flag rather than from l_isBlocked, so Save
        /// records what is currently shown.
        /// </summary>
        public bool IsBlocked => m_blocker != null && m_blocker.gameObject.activeSelf;

        public Spline Spline => m_spriteShapeController.spline;

        public ExplorationPointBehaviour Blocker
        {
            get => m_blocker;
            set => m_blocker = value;
        }

        public bool Hide
        {
            get => m_hide;
            set => m_hide = value;
        }


        #endregion

        #region BuiltIn

        // Start is called before the first frame update
        void Start()
        {
            // A hidden route also hides its far end point and its blocker.
            if(m_hide)
            {
                m_pointB.gameObject.SetActive(false);
                m_blocker?.gameObject.SetActive(false);
                gameObject.SetActive(false);
            }
        }
        #endregion BuiltIn

        #region Initialization
        /**
         * Configure the line, by using the below parameters
         * - Start point
         * - End point
         */
        public void Setup(ExplorationPointBehaviour p_pointA, ExplorationPointBehaviour p_pointB)
        {
            m_pointA = p_pointA;
            m_pointB = p_pointB;
        }

        [Button]
        public void UpdateRoute()
        {
            // Refreshes the blocker first, whether or not it is active.
            if(m_blocker != null)
            {
                // update blocker position
                m_blocker.UpdatePoint();
            }

            // update the route material to indicate the player as traveling
            if (m_spriteShapeRenderer != null)
            {
                // An active blocker wins over every other state, including an explored route.
                // Otherwise the route is reachable when explored, or when point A is visited or a
                // hub and point B's CanMoveTo is true. For example, a hub A with a B that cannot
                // be moved to gets the cannot-move colour.
                if (m_blocker != null && m_blocker.gameObject.activeSelf)
                {
                    // its blocked
                    m_spriteShapeRenderer.color = m_blockedRouteColor;
                    return;
                }
                else if (m_explored || ((m_pointA.Visited || m_pointA.ExplorationPointType.Equals(ExplorationPointType.Hub)) && m_pointB.CanMoveTo()))
                {
                    // can go
                    m_spriteShapeRenderer.color = m_canMoveToRouteColor;
                    return;
                }
                else
                {
                    // cannot go
                    m_spriteShapeRenderer.color = m_cannotMoveToRouteColor;
                }
            }
        }


        #endregion Initialization

        #region Route Management Methods

        public bool HasPoints(ExplorationPointBehaviour p_pointA, ExplorationPointBehaviour p_pointB)
        {
            // Order does not matter: a route from A to B matches both (A, B) and (B, A). Passing
            // the same point twice matches any route that has that point at either end.
            return (m_pointA == p_pointA || m_pointB == p_pointA) && (m_pointA == p_pointB || m_pointB == p_pointB);
        }

        /**
         * Set route to explored visibility
        */
        public void SetRouteExplored()
        {
            // Marks only point B visited and leaves point A unchanged. The colour stays the same
            // until UpdateRoute runs.
            m_explored = true;
            m_pointB.SetVisited(true);
        }

        /**
         * Reset route state
        */
        public void ResetRoute()
        {
            // change exploration bool
            m_explored = false;

            // show blocker
            if(!m_hide && m_blocker != null)
            {
                // Hidden routes keep their blocker inactive, so Start's hiding stays in effect. A
                // reset changes neither point B's visited flag nor the colour.
                m_blocker.gameObject.SetActive(true);
            }
        }

        /**
         * Verify if route can be explored
        */
        public bool CanUnlockRoute(RouteDataConfig p_route)
        {
            // Compares the given route config with the blocker's RouteData using ==, so a route
            // without a blocker never passes this check.
            if (m_blocker != null && p_route == m_blocker.RouteData)
                return true;

            return false;
        }

        /**
         * Unlock the route of the map (visibility)
        */

        [Button]
        public void UnlockRoute()
        {
            // With a blocker, deactivation and OnUnblockRoute wait for the removal animation's
            // callback, so IsBlocked stays true until it finishes. Without a blocker the event
            // fires at once.
            if (m_blocker != null)
                m_blocker.TriggerBlockerRemovedAnimation(() => 
                {
                    m_blocker.gameObject.SetActive(false);
                    OnUnblockRoute?.Invoke( this );
                });
            else
                OnUnblockRoute?.Invoke(this);
        }

        #region Save/Load

        /**
         * Save serializable information about this object
        */
        public void Save( string p_index )
        {
            // Each key is the index plus a suffix: index "3" writes "3_EXPLORED" and "3_BLOCKED".
            // Load must be given the same index to read them back.
            SaveHandlerManager.Instance.Save( p_index + "_EXPLORED", m_explored );
            SaveHandlerManager.Instance.Save( p_index + "_BLOCKED", IsBlocked );
        }

        /**
         * Load serializable information about this object
        */
        public void Load( string p_index )
        {
            SaveHandlerManager.Instance.Load( p_index + "_EXPLORED", ref m_explored );

            // important to use this validation, our old profiles in the prototype version doesnt have this key saved
            if(SaveHandlerManager.Instance.HasKey( p_index + "_BLOCKED" ))
            {
                SaveHandlerManager.Instance.Load( p_index + "_BLOCKED", ref l_isBlocked );
            }
            else
            {
                // set to true by default
                l_isBlocked = true;
            }
            
            // refresh explored state
            if (m_explored)
            {
                // Replays the side effect on point B rather than only restoring the flag. Neither
                // this call nor UnlockRoute recolours the route.
                SetRouteExplored();
            }

            if (!l_isBlocked)
            {
                // A route saved as unblocked goes through the same animated removal and raises
                // OnUnblockRoute, so listeners also see loaded routes unlock. A missing key leaves
                // the route blocked and untouched.
                UnlockRoute();
            }
        }
        #endregion
        #endregion Route Management Methods
    }
}
