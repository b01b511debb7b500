/*
 * Builds and returns three tweens on m_target: a move between two world positions, a Z tilt from a
 * random angle back to zero, and a flip of X scale from -1 to 1, each using the durations and
 * eases set here. Every step writes to the target only while it still exists, and each onComplete
 * sets the exact end value. ResetMovement restores rotation and scale but not position.
 * TransformExtension adds child-search helpers that reuse static lists, so their results are only
 * valid until the next call.
 */
using UnityEngine;
using LZTween;
using UnityEngine.Serialization;

namespace Solbevio.Utilities
{
    public class TransformAnimator : MonoBehaviour
    {
        [Header("Position")]
        [FormerlySerializedAs("_moveTime")]
        [SerializeField] private float m_moveTime = 0.25f;
        [FormerlySerializedAs("_moveEase")]
        [SerializeField] private EaseType m_moveEase = EaseType.InSine;

        [Header("Rotation")]
        [FormerlySerializedAs("_tiltTime")]
        [SerializeField] private float m_tiltTime = 0.2f;
        [FormerlySerializedAs("_randomAngleLimit")]
        [SerializeField] private float m_randomAngleLimit = 40f;
        [FormerlySerializedAs("_tiltEase")]
        [SerializeField] private EaseType m_tiltEase;

        [Header("Scale")]
        [FormerlySerializedAs("_flipTime")]
        [SerializeField] private float m_flipTime = 0.2f;
        [FormerlySerializedAs("_flipEase")]
        [SerializeField] private EaseType m_flipEase = EaseType.OutQuad;

        [FormerlySerializedAs("_target")]
        [SerializeField] private Transform m_target;

        private Tween<Vector3> l_moveTween;

        private float l_randomAngle;
        private Tween<float> l_tiltTween;

        private Tween<float> l_flipTween;

        /// <summary>
        /// Durations are read when a tween is built, so changing them affects only later tweens.
        /// </summary>
        public float MoveTime { get => m_moveTime; set => m_moveTime = value; }
        public float TiltTime { get => m_tiltTime; set => m_tiltTime = value; }
        public float FlipTime { get => m_flipTime; set => m_flipTime = value; }

        public Tween<Vector3> AnimateMoveDynamic(Vector3 p_from, Vector3 p_to)
        {
            // The name joins a prefix with this instance's ID, giving each animator's move, tilt
            // and flip tweens distinct names.
            l_moveTween = new Tween<Vector3>(
                    m_target,
                    $"Jump{GetInstanceID()}",
                    p_from,
                    p_to,
                    m_moveTime,
                    (step) =>
                    {
                        // Unity's == reports a destroyed object as null, so a tween that outlives
                        // its target stops writing to it.
                        if(m_target != null)
                        {
                            m_target.position = step;
                        }
                    }
            )
            .SetEase(m_moveEase);

            // Sets p_to at the end, whatever value the last eased step had.
            l_moveTween.onComplete += () => {
                if(m_target != null)
                {
                    m_target.position = p_to;
                }
            };

            return l_moveTween;
        }

        public Tween<float> AnimateTilt()
        {
            // Float Random.Range includes both ends, so a limit of 40 gives an angle from -40 to
            // 40.
            l_randomAngle = Random.Range(-m_randomAngleLimit, m_randomAngleLimit);
            l_tiltTween = new Tween<float>(
                    m_target,
                    $"Tilt{GetInstanceID()}",
                    l_randomAngle,
                    0,
                    m_tiltTime,
                    (step) =>
                    {
                        if(m_target != null)
                        {
                            m_target.eulerAngles = new Vector3(0, 0, step);
                        }
                    }
            )
            .SetEase(m_tiltEase);

            l_tiltTween.onComplete += () => {
                if(m_target != null)
                {
                    m_target.eulerAngles = Vector3.zero;
                }
            };

            return l_tiltTween;
        }

        public Tween<float> AnimateFlip()
        {
            // Ignoring easing, X scale is 0 halfway through and the target is edge-on; during the
            // first half it shows mirrored.
            l_flipTween = new Tween<float>(
                    m_target,
                    $"Flip{GetInstanceID()}",
                    -1,
                    1,
                    m_flipTime,
                    (step) =>
                    {
                        if(m_target != null)
                        {
                            m_target.localScale = new Vector3(step, 1, 1);
                        }
                    }
            )
            .SetEase(m_flipEase);

            l_flipTween.onComplete += () => {
                if(m_target != null)
                {
                    m_target.localScale = Vector3.one;
                }
            };

            return l_flipTween;
        }

        /// <summary>
        /// Touches no tween, so it only sets rotation and scale once.
        /// </summary>
        public void ResetMovement()
        {
            if(m_target == null) { return; }
            m_target.eulerAngles = Vector3.zero;
            m_target.localScale = Vector3.one;
        }
    }

    public static class TransformExtension
    {
        private static Transform l_current;

        /// <summary>
        /// Breadth-first search below p_transform, not including it, for the first descendant whose
        /// layer index equals the mask's implicit int value. Returns null when none match.
        /// </summary>
        public static Transform FindChildWithLayer(this Transform p_transform, LayerMask p_layer)
        {
            l_current = p_transform;
            // The list is static and shared, so it is cleared before each search.
            l_remaining.Clear();
            l_current.PopulateListWithAllDirectChildren(ref l_remaining);
            while(l_remaining.Count > 0)
            {
                l_current = l_remaining[0];
                if(l_current.gameObject.layer == p_layer)
                {
                    return l_current;
                }

                // Children are appended behind the current level: with children A and B, where A
                // has A1, the order checked is A, B, A1.
                if(l_current.childCount > 0)
                {
                    l_current.PopulateListWithAllDirectChildren(ref l_remaining);
                }
                l_remaining.RemoveAt(0);
            }

            return null;
        }

        public static void PopulateListWithAllDirectChildren(this Transform transform, ref System.Collections.Generic.List<Transform> p_list)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                p_list.Add(transform.GetChild(i));
            }
        }

        public static System.Collections.Generic.List<Transform> GetAllDirectChildren(this Transform transform)
        {
            // Returns the same static list on every call, so a later call replaces its contents;
            // copy it to keep it.
            l_allChildren.Clear();
            for(int i = 0; i < transform.childCount; i++)
            {
                l_allChildren.Add(transform.GetChild(i));
            }
            return l_allChildren;
        }

        private static  System.Collections.Generic.List<Transform> l_remaining = new System.Collections.Generic.List<Transform>();
        private static  System.Collections.Generic.List<Transform> l_allChildren = new System.Collections.Generic.List<Transform>();
    }
}
