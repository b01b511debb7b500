/*
 * Builds the map's route objects from each point's connection list. GenerateLinks first snapshots
 * every existing route's end points, hide flag and blocker from ExplorationMapManager, then
 * destroys every child of the lines container. It then creates one sprite-shape curve per unique
 * pair of connected points, copies the snapshotted settings back onto routes whose end points
 * match, and hands the new list to ExplorationMapManager.UpdateRoutes. PositionAllBlockers is a
 * separate step: it moves each route's blocker to the midpoint of its curve, using whatever routes
 * the manager currently holds.
 */
using System.Collections.Generic;

using NaughtyAttributes;

using UnityEngine;
using UnityEngine.U2D;

namespace Solbevio.Core
{
    /**
     * This class is responsible of creating every link of the map, 
     * it does so by connecting two points, defined on the exploration manager
    */
    public class MapRouteLinksManager : MonoBehaviour
    {
        #region Variables
        [Header( "Manager References" )]
        [SerializeField] private ExplorationMapManager m_explorationMapManager;

        [Header("Configuration")]
        [SerializeField] private List<ExplorationPointBehaviour> m_allMapPoints;

        /// <summary>
        /// Each intensity scales one tangent as a fraction of the route's length, and its sign
        /// picks the side the curve bends toward.
        /// </summary>
        [Header("Curve Settings")]
        [Range(-1f, 1f)]
        [SerializeField] private float m_startCurveIntensity = 0.2f;
        [Range(-1f, 1f)]
        [SerializeField] private float m_endCurveIntensity = 0.2f;

        [Header( "Line Prefab" )]
        [SerializeField] private GameObject m_spriteShapePrefab;
        [SerializeField] private Transform m_linesContainer;

        // local variables
        private HashSet<KeyValuePair<Transform, Transform>> m_createdConnections;

        /// <summary>
        /// One (point A, point B, Hide, Blocker) entry per existing route, taken before the old
        /// route objects are destroyed so those settings survive regeneration.
        /// </summary>
        private List<(ExplorationPointBehaviour, ExplorationPointBehaviour, bool, ExplorationPointBehaviour)> m_excludedRouteReferences = new List<(ExplorationPointBehaviour, ExplorationPointBehaviour, bool, ExplorationPointBehaviour)>();
        #endregion

        #region Generation Functions
        /*
         * Iterate through the list of points and create links between points with connections
        */
        [Button]
        public void GenerateLinks()
        {
            if (m_explorationMapManager == null)
            {
                Debug.LogError( "[MapRouteLinksManager] No Exploration Map manager reference" );
                return;
            }

            // Filled while the existing routes can still be read, before CleanMapLinks runs.
            m_excludedRouteReferences.Clear();
            for(int i = 0; i < m_explorationMapManager.Routes.Count; i++)
            {
                m_excludedRouteReferences.Add( (m_explorationMapManager.Routes[i].PointA, m_explorationMapManager.Routes[i].PointB, m_explorationMapManager.Routes[i].Hide, m_explorationMapManager.Routes[i].Blocker) );
            }

            CleanMapLinks();

            // Rebuilt on every call. Each pair is stored in the direction it was first met.
            m_createdConnections = new HashSet<KeyValuePair<Transform, Transform>>();
            List<ExplorationRouteBehaviour> l_gameObjects = new List<ExplorationRouteBehaviour>();

            // A point with no connection list, or a null entry in that list, is skipped without
            // error.
            foreach (ExplorationPointBehaviour l_mapPoint in m_allMapPoints)
            {
                if (l_mapPoint == null || l_mapPoint.ConnectedPoints == null)
                {
                    continue;
                }

                foreach (ExplorationPointBehaviour l_connectedPoint in l_mapPoint.ConnectedPoints)
                {
                    if (l_connectedPoint == null)
                    {
                        continue;
                    }

                    // make sure the pair is unique and only create the connection once
                    var l_pair = new KeyValuePair<Transform, Transform>(l_mapPoint.transform, l_connectedPoint.transform);
                    var l_reversedPair = new KeyValuePair<Transform, Transform>(l_connectedPoint.transform, l_mapPoint.transform);

                    // Each link is stored one way but checked both ways. When A lists B and B
                    // lists A, only the first visit creates a route, directed from the point that
                    // comes first in m_allMapPoints.
                    if (!m_createdConnections.Contains(l_pair) && !m_createdConnections.Contains(l_reversedPair))
                    {
                        ExplorationRouteBehaviour l_gameObject = CreateLinkWithSpriteShape(l_mapPoint, l_connectedPoint);

                        if( l_gameObject != null )
                        {
                            l_gameObjects.Add( l_gameObject );

                            VerifyHideOptions( l_gameObject );
                        }

                        // Recorded even when creation returned null, so a pair that failed is not
                        // retried in this pass.
                        m_createdConnections.Add(l_pair);
                    }
                }
            }

            m_explorationMapManager.UpdateRoutes( l_gameObjects );
        }

        private void VerifyHideOptions(ExplorationRouteBehaviour p_route)
        {
            for(int i = 0; i < m_excludedRouteReferences.Count; i++)
            {
                // Matching depends on direction: a saved route A→B is restored only onto a new
                // route also built A→B. If the generated direction flips, the saved Hide and
                // Blocker are not copied.
                if( m_excludedRouteReferences[i].Item1 == p_route.PointA && m_excludedRouteReferences[i].Item2 == p_route.PointB )
                {
                    p_route.Hide = m_excludedRouteReferences[i].Item3;
                    p_route.Blocker = m_excludedRouteReferences[i].Item4;
                    break;
                }
            }
        }

        /*
         * Create a connection between both given points
        */
        private ExplorationRouteBehaviour CreateLinkWithSpriteShape(ExplorationPointBehaviour p_startPoint, ExplorationPointBehaviour p_endPoint)
        {
            // check if there is a prefab of the sprite shape
            if (m_spriteShapePrefab == null)
            {
                Debug.LogError("[MapRouteLinksManager] No Lines container reference");
                return null;
            }

            // instantiate from spriteshape prefab
            GameObject l_lineGameObject = GameObject.Instantiate(m_spriteShapePrefab, m_linesContainer);
            // The object is named after both end points, in creation order.
            l_lineGameObject.name = "ShapeLine_from_" + p_startPoint.name + "_to_" + p_endPoint.name;

            // generate control points for sprite shape
            var spriteShapeController = l_lineGameObject.GetComponent<SpriteShapeController>();
            var spline = spriteShapeController.spline;
            spline.Clear();

            // End-point centres are taken relative to the new line object's position, since spline
            // points are stored in its local space.
            Vector3 startLocal = p_startPoint.GetCenterPosition() - l_lineGameObject.transform.position;
            Vector3 endLocal = p_endPoint.GetCenterPosition() - l_lineGameObject.transform.position;

            Vector3 direction = endLocal - startLocal;
            // (-y, x) is the direction rotated 90° counter-clockwise in the XY plane; z is
            // dropped.
            Vector3 perpendicular = new Vector3(-direction.y, direction.x, 0).normalized;
            float distance = direction.magnitude;

            // create the control points of a sprite shape that is oriented toward the endpoint
            spline.InsertPointAt(0, startLocal); // Starting position
            spline.InsertPointAt(1, endLocal);   // Ending position

            // now adjust the tangent of the startin point to create a curve orinted towards the end point
            spline.SetTangentMode(0, ShapeTangentMode.Continuous);
            spline.SetTangentMode(1, ShapeTangentMode.Continuous);

            // For example, a route of length 10 with both intensities at 0.2 gets tangents of 10 ×
            // 0.2 × 0.5 = 1.
            float startTangentLength = distance * m_startCurveIntensity * 0.5f;
            float endTangentLength = distance * m_endCurveIntensity * 0.5f;

            // The start tangent points along +perpendicular and the end tangent along
            // -perpendicular, so with both intensities positive the control points sit on opposite
            // sides. From (0,0) to (10,0) they are (0,1) and (10,-1), giving an S-shaped curve
            // that crosses the straight line at its middle.
            spline.SetRightTangent(0, perpendicular * startTangentLength);
            spline.SetLeftTangent(1, -perpendicular * endTangentLength);

            spline.SetHeight(0, 1);
            spline.SetHeight(1, 1);

            // The prefab must carry both SpriteShapeController and ExplorationRouteBehaviour.
            // Setup stores only the end points; VerifyHideOptions applies the hide and blocker
            // settings afterwards.
            ExplorationRouteBehaviour l_route = l_lineGameObject.GetComponent<ExplorationRouteBehaviour>();
            l_route.Setup(p_startPoint, p_endPoint);

            return l_route;
        }

        /*
         * Erase any children of container, this method is called when generating a new link
        */
        [Button]
        private void CleanMapLinks()
        {
            // check if there is a container
            if (m_linesContainer == null)
            {
                Debug.LogError("[MapRouteLinksManager] No Lines container reference");
                return;
            }

            // destroy any child of the container
            for (int i = m_linesContainer.childCount - 1; i >= 0; i--)
            {
                // Loops from the last child down because DestroyImmediate removes each child at
                // once, shifting the indices of the ones after it; a forward loop would skip every
                // other child. Unlike Destroy, DestroyImmediate also works in edit mode, which the
                // [Button] calls can run in.
                DestroyImmediate(m_linesContainer.GetChild(i).gameObject);
            }
        }
        #endregion Generation Functions

        #region Blocker Management

        [Button]
        public void PositionAllBlockers()
        {
            if( m_explorationMapManager == null )
            {
                Debug.LogError( "[MapRouteLinksManager] No ExplorationMapManager reference" );
                return;
            }

            List<ExplorationRouteBehaviour> l_allRoutes = m_explorationMapManager.Routes;

            int l_index = 0;
            foreach( ExplorationRouteBehaviour l_route in l_allRoutes )
            {
                if(l_route.Blocker != null)
                {
                    Spline l_spline = l_route.Spline;
                    Transform l_routeTransform = l_route.transform;
                    ExplorationPointBehaviour l_point = l_route.Blocker;

                    // Only the first segment, between points 0 and 1, is used. Splines with fewer
                    // than two points are skipped.
                    if (l_spline.GetPointCount() < 2)
                    {
                        continue;
                    }

                    // Get the start and end points of the first segment
                    Vector3 p0 = l_spline.GetPosition(0);
                    // Cubic Bézier points: p1 and p3 are the inner control points built from the
                    // tangents, and p2 is the end point, which is why the formula below puts p3
                    // before p2.
                    Vector3 p1 = p0 + l_spline.GetRightTangent(0);
                    Vector3 p2 = l_spline.GetPosition(1);
                    Vector3 p3 = p2 + l_spline.GetLeftTangent(1);

                    // move the additional element to the middle of the point
                    float l_t = 0.5f;

                    // local
                    Vector3 l_positionOnCurve = Mathf.Pow( 1 - l_t, 3 ) * p0 +
                    3 * Mathf.Pow( 1 - l_t, 2 ) * l_t * p1 +
                    3 * (1 - l_t) * Mathf.Pow( l_t, 2 ) * p3 +
                    Mathf.Pow( l_t, 3 ) * p2;

                    // global
                    Vector3 l_worldPosition = l_routeTransform.TransformPoint( l_positionOnCurve );
                    // At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8. For the S-curve from (0,0)
                    // to (10,0) with controls (0,1) and (10,-1), this gives (5,0), the middle of
                    // the straight line. TransformPoint turns that route-local point into the
                    // blocker's world position.
                    l_point.transform.position = l_worldPosition;

                    l_index++;
                }
            }
        }
        #endregion Blocker Management
    }
}
