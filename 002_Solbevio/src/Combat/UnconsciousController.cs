/*
 * Drives the unconsciousness display: a clock fill plus stars around a rotating pivot that drift,
 * pulse and spin until the given time has passed. StartTimer waits for loading to finish, plays
 * the entry animation and runs AnimateUnconscious, which writes the elapsed fraction to the clock
 * each frame. When the time is up it raises onEndUnconsciousness with false first, while
 * SkipUnconsciousTimer raises it at once with true. CancelUnconsciousController and ResetInstance
 * stop the animation without raising it.
 */
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Combat
{
    public class UnconsciousController : MonoBehaviour
    {
        #region Variables -> Public
        [HideInInspector]
        public UnityEvent<bool, bool> onEndUnconsciousness;

        #endregion

        #region Variable -> Private
        [Header("References")]
        [SerializeField] private Transform m_pivotStarts;
        [SerializeField] private List<Transform> m_stars;
        [SerializeField] private SpriteRenderer m_clockFill;
        [SerializeField] private ObjectAnimationBehaviour m_unconsciousAnim;

        [Header("Values")]
        [SerializeField] private float m_startMoveDistance = 0.5f;
        [SerializeField] private float m_pivotMaxSpeed;
        [SerializeField] private AnimationCurve m_pivotCurveAnim;
        [SerializeField] private Vector3 m_minStarSize;
        [SerializeField] private AnimationCurve m_moveStarCurveAnim;
        [SerializeField] private float m_rotateStartSpeed;

        /// <summary>
        /// Read from the first star in Awake, so m_stars needs at least one entry; it is the upper
        /// end of every star size lerp.
        /// </summary>
        private Vector3 m_starsBaseSize;

        private float m_unconsciousTime;
        private float m_ellapsedTime;

        // Tool variables, reused between animations
        private Vector3 l_tempSize;
        // x: duration, y: elapsed time, z: 1 grows the star, 0 shrinks it
        private Vector3[] l_randomTimes;
        private Vector3[] l_randomPositions;
        private Vector3[] l_lastPositions;
        private Vector3[] l_initialPositions;
        #endregion


        #region Properties
        public float UnconsciousTime { get { return m_unconsciousTime; } }
        public float EllapsedTime { get { return m_ellapsedTime; } }

        public Bounds ClockBounds 
        {  
            get 
            {
                // Returns an empty Bounds at the origin when no fill renderer is assigned.
                if(m_clockFill != null)
                    return m_clockFill.bounds; 
                else return new Bounds();
            }
        }
        #endregion


        #region Coroutines
        private Coroutine m_unconsciousCoroutine;
        private Coroutine m_startTimerCoroutine;
        #endregion


        #region Unity Functions
        private void Awake()
        {
            m_starsBaseSize = m_stars[0].transform.localScale;
        }
        #endregion


        #region Functions -> Public
        public void StartTimer(float p_time, float p_elapsedTime = 0.0f)
        {
            if(m_startTimerCoroutine != null) StopCoroutine(m_startTimerCoroutine);
            m_startTimerCoroutine = StartCoroutine(StartTimerCoroutine(p_time, p_elapsedTime));
        }

        public IEnumerator StartTimerCoroutine(float p_time, float p_elapsedTime = 0.0f)
        {
            while (IsSaveLoading.IS_GAME_LOADED == false)
            {
                yield return null;
            }

            yield return null;
            m_unconsciousAnim.PlayEnteryAnimations();

            m_unconsciousCoroutine = StartCoroutine(AnimateUnconscious(p_time, p_elapsedTime));

            yield return null;
            // Cleared only after the animation coroutine has started; CancelUnconsciousController
            // uses it to tell whether the start sequence is still pending.
            m_startTimerCoroutine = null;
        }

        public void CancelUnconsciousController()
        {
            if (m_startTimerCoroutine != null)
                StopCoroutine(m_startTimerCoroutine);
            else
            {
                // Once the start sequence has finished, cancelling plays the exit animation first
                // and stops the animation coroutine in its completion callback.
                m_unconsciousAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () => { StopUnconsciousAnimation(); });
            }
        }

        public void StopUnconsciousAnimation()
        {
            if(m_unconsciousCoroutine != null)
            {
                StopCoroutine(m_unconsciousCoroutine);
            }
        }

        public void SkipUnconsciousTimer()
        {
            onEndUnconsciousness?.Invoke(true, true);
        }
        #endregion


        #region Coroutines Private
        private IEnumerator AnimateUnconscious(float p_time, float p_elapsedTime = 0.0f)
        {
            if (l_randomTimes == null) l_randomTimes = new Vector3[m_stars.Count];
            if (l_randomPositions == null) l_randomPositions = new Vector3[m_stars.Count];
            if (l_initialPositions == null) l_initialPositions = new Vector3[m_stars.Count];
            if (l_lastPositions == null) l_lastPositions = new Vector3[m_stars.Count];

            float l_fill = 0;

            // Give every star a random size, timing and target position
            for (int i = 0; i < m_stars.Count; i++)
            {
                // Each star starts between 20% and 80% of the way from m_minStarSize to the base
                // size, with z kept at 1.
                l_tempSize = Vector3.Lerp(m_minStarSize, m_starsBaseSize, UnityEngine.Random.Range(0.2f, 0.8f));
                l_tempSize.z = 1.0f;
                m_stars[i].localScale = l_tempSize;

                l_randomTimes[i].x = UnityEngine.Random.Range(1.0f, 3.0f);
                // FloorToInt over [0, 1.999) yields 0 or 1, choosing at random whether the star
                // first shrinks or grows.
                l_randomTimes[i].z = Mathf.FloorToInt(UnityEngine.Random.Range(0.0f, 1.999f));

                l_lastPositions[i] = m_stars[i].localPosition;
                l_initialPositions[i] = m_stars[i].localPosition;
                l_randomPositions[i] = m_stars[i].localPosition + UnityEngine.Random.onUnitSphere * m_startMoveDistance;
            }

            m_unconsciousTime = p_time;
            m_ellapsedTime = p_elapsedTime;

            // A nonzero elapsed time resumes the timer: with p_time 10 and p_elapsedTime 4 the
            // clock starts at 0.4 fill, and if elapsed already reaches p_time the end event fires
            // at once.
            while (m_ellapsedTime < p_time)
            {
                m_ellapsedTime += GameTime.DeltaTime;
                l_fill = m_ellapsedTime / m_unconsciousTime;
                // Reading material gives this renderer its own material instance, so the fill does
                // not spread to other renderers sharing it.
                m_clockFill.material.SetFloat("_Fill", l_fill);

                // This curve, sampled by overall progress, scales the pivot spin, each star's spin
                // and how fast each star's own timer runs.
                float l_speedFactor = m_pivotCurveAnim.Evaluate(l_fill);

                for (int i = 0; i < m_stars.Count; i++)
                {
                    float l_starProgress = l_randomTimes[i].y / l_randomTimes[i].x;

                    m_stars[i].localRotation = Quaternion.Euler(0.0f, 0.0f, m_stars[i].localEulerAngles.z + l_speedFactor * m_rotateStartSpeed * GameTime.DeltaTime);
                    // Example: with a star duration of 2 and a timer of 0.5, progress is 0.25, so
                    // a growing star (z = 1) is 25% of the way from minimum to base size and a
                    // shrinking one is 75%.
                    m_stars[i].localScale = Vector3.Lerp(m_minStarSize, m_starsBaseSize, l_randomTimes[i].z == 1.0f ? l_starProgress : 1.0f - l_starProgress);
                    m_stars[i].localPosition = Vector3.Lerp(l_lastPositions[i], l_randomPositions[i], m_moveStarCurveAnim.Evaluate(l_starProgress));

                    l_randomTimes[i].y += GameTime.DeltaTime * l_speedFactor;

                    // Pick a new target and flip the scaling direction
                    if (l_randomTimes[i].y >= l_randomTimes[i].x)
                    {
                        // New targets are drawn around the initial position, not the current one,
                        // so stars do not drift further each cycle; the next move starts from
                        // wherever the star is now.
                        l_randomPositions[i] = l_initialPositions[i] + UnityEngine.Random.onUnitSphere * m_startMoveDistance;
                        l_lastPositions[i] = m_stars[i].localPosition;
                        l_randomTimes[i].y = 0.0f;
                        // Later cycles last 1 to 5 units of scaled time, against 1 to 3 for the
                        // first, and z flips so the star reverses between growing and shrinking.
                        l_randomTimes[i].x = UnityEngine.Random.Range(1.0f, 5.0f);
                        l_randomTimes[i].z = l_randomTimes[i].z == 1.0f ? 0.0f : 1.0f;
                    }
                }

                m_pivotStarts.localRotation = Quaternion.Euler(0.0f, 0.0f, m_pivotStarts.localEulerAngles.z + l_speedFactor * m_pivotMaxSpeed * GameTime.DeltaTime);

                yield return null;
            }

            // Reset before raising the event, so EllapsedTime reads 0 inside its handlers.
            m_ellapsedTime = 0;

            onEndUnconsciousness?.Invoke(false, true);
        }
        #endregion


        #region Functions -> Private
        public void ResetInstance()
        {
            m_ellapsedTime = 0;
            // Stops both the start sequence and the animation without playing the exit animation
            // or raising onEndUnconsciousness.
            StopAllCoroutines();
            m_pivotStarts.localScale = Vector3.zero;
        }
        #endregion
    }
}
