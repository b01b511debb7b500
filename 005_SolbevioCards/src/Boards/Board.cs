using System.Collections;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Boards
{
    /// <summary>
    /// One play area (the hub or one of the two route boards). Its limits are half extents around
    /// its position: the walls sit on them, so cards stay inside, and the camera is confined to
    /// them.
    /// </summary>
    public class Board : MonoBehaviour
    {
        public static Board Current { get; set; }
        public static Board Hub { get; set; }
        public static Board RouteA { get; set; }
        public static Board RouteB { get; set; }

        [Header("Walls")]
        [SerializeField] private BoxCollider2D m_leftWall;
        [SerializeField] private BoxCollider2D m_rightWall;
        [SerializeField] private BoxCollider2D m_topWall;
        [SerializeField] private BoxCollider2D m_bottomWall;
        [SerializeField] private float m_wallThickness = 1f;
        [SerializeField] private Vector2 m_defaultLimits = new Vector2(12, 6);

        [Header("Thunder")]
        [SerializeField] private GameObject m_thunderPost;
        [SerializeField] private float m_thunderPostDuration = 0.5f;

        public RouteDataConfig routeDataConfig;
        public RarityChances rarityChances;
        /// <summary>
        /// Set once the first Solbevio of this board setup has been given its rarity, so the
        /// forced first-Solbevio rarities apply only once.
        /// </summary>
        public bool spawnedFirstsolbevio;

        private Coroutine m_thunderRoutine;

        public bool IsHub { get; private set; }

        /// <summary>
        /// Half extents of the board, taken from its route.
        /// </summary>
        public Vector2 Limits => routeDataConfig != null ? routeDataConfig.boardLimits : m_defaultLimits;

        public void Setup(RouteDataConfig p_routeDataConfig, RarityChances p_rarityChances, bool p_isHub)
        {
            routeDataConfig = p_routeDataConfig;
            rarityChances = p_rarityChances;
            IsHub = p_isHub;
            spawnedFirstsolbevio = false;

            PlaceWalls();
        }

        /// <summary>
        /// Gives the position moved inside the board's limits; a position already inside is
        /// returned as it is.
        /// </summary>
        public Vector3 IsInsideBoard(Vector3 p_position)
        {
            Vector3 l_center = transform.position;
            Vector2 l_limits = Limits;

            p_position.x = Mathf.Clamp(p_position.x, l_center.x - l_limits.x, l_center.x + l_limits.x);
            p_position.y = Mathf.Clamp(p_position.y, l_center.y - l_limits.y, l_center.y + l_limits.y);
            return p_position;
        }

        public void SetCollidersState(bool p_state)
        {
            SetWallState(m_leftWall, p_state);
            SetWallState(m_rightWall, p_state);
            SetWallState(m_topWall, p_state);
            SetWallState(m_bottomWall, p_state);
        }

        /// <summary>
        /// Shows the thunder flash over the board for a moment.
        /// </summary>
        public void RunThunderPost()
        {
            if (m_thunderPost == null)
            {
                return;
            }

            if (m_thunderRoutine != null)
            {
                StopCoroutine(m_thunderRoutine);
            }
            m_thunderRoutine = StartCoroutine(ThunderPostRoutine());
        }

        private IEnumerator ThunderPostRoutine()
        {
            m_thunderPost.SetActive(true);
            yield return new WaitForSeconds(m_thunderPostDuration);
            m_thunderPost.SetActive(false);
            m_thunderRoutine = null;
        }

        /// <summary>
        /// Walls sit just outside the limits, in board-local space; cards read a wall's local
        /// position to know which way to push away from it.
        /// </summary>
        private void PlaceWalls()
        {
            Vector2 l_limits = Limits;
            float l_halfThickness = m_wallThickness * 0.5f;

            PlaceWall(m_leftWall, new Vector2(-l_limits.x - l_halfThickness, 0f), new Vector2(m_wallThickness, l_limits.y * 2f + m_wallThickness * 2f));
            PlaceWall(m_rightWall, new Vector2(l_limits.x + l_halfThickness, 0f), new Vector2(m_wallThickness, l_limits.y * 2f + m_wallThickness * 2f));
            PlaceWall(m_topWall, new Vector2(0f, l_limits.y + l_halfThickness), new Vector2(l_limits.x * 2f, m_wallThickness));
            PlaceWall(m_bottomWall, new Vector2(0f, -l_limits.y - l_halfThickness), new Vector2(l_limits.x * 2f, m_wallThickness));
        }

        private void PlaceWall(BoxCollider2D p_wall, Vector2 p_localPosition, Vector2 p_size)
        {
            if (p_wall == null)
            {
                return;
            }

            p_wall.transform.localPosition = p_localPosition;
            p_wall.size = p_size;
        }

        private void SetWallState(BoxCollider2D p_wall, bool p_state)
        {
            if (p_wall != null)
            {
                p_wall.enabled = p_state;
            }
        }
    }
}
