/*
 * Drives a wind effect from serialized settings by writing strength, speed and wiggle values into
 * a wind material and setting counts, rates and simulation speeds on several particle systems.
 * Awake caches the particle modules and subscribes to the game's time-scale change event. Start
 * applies the current time scale before the full settings, so each simulation speed is a base
 * speed multiplied by the time scale. Later time-scale changes only rescale speeds through
 * ChangeWindSpeed, while ChangeWindSettings reapplies everything. Leaf and rock systems are
 * optional and null-checked wherever used.
 */
using UnityEngine;
using NaughtyAttributes;
using Solbevio.GameMechanics;
using Solbevio.Utilities;

namespace Solbevio.VFX
{
    public class WindController : MonoBehaviour
    {
        #region Components
        [Header("Components")]

        [SerializeField] Material m_windMaterial;
        /// <summary>
        /// Awake and both speed methods use these two systems without a null check.
        /// </summary>
        [SerializeField] ParticleSystem m_windLines, m_windCurveLines;
        [SerializeField] ParticleSystem m_fallingLeaves, m_fallingRocks;
        #endregion

        #region Private Variables
        ParticleSystem.MainModule m_windLinesMain;
        ParticleSystem.MainModule m_windCurveLinesMain;

        ParticleSystem.MainModule m_fallingLeavesMain;
        ParticleSystem.MainModule m_fallingRocksMain;

        ParticleSystem.EmissionModule m_fallingLeavesEmission;
        ParticleSystem.VelocityOverLifetimeModule m_fallingLeavesVelocity;
        /// <summary>
        /// This is a struct copy of the leaves' x velocity curve, so edits to it only take effect
        /// once ChangeWindSettings assigns it back to the module.
        /// </summary>
        ParticleSystem.MinMaxCurve m_fallingLeavesMinMaxCurve;

        /// <summary>
        /// This value is 0 until Start or the time-scale event sets it, and every simulation speed
        /// is multiplied by it.
        /// </summary>
        float m_timeScale;
        #endregion

        #region Settings
        [Header("Settings")]

        #region Wind
        [Header("Wind")]

        [SerializeField, Range(0f, 2.8f)] float m_windStrength = 0.9f;
        [SerializeField, Range(0f, 3f)] float m_windSpeed = 1f;
        [SerializeField, Range(0f, 5f)] float m_wiggleIntensity = 4.5f;
        #endregion

        #region Wind Lines
        [Header("Wind Lines")]

        [SerializeField] int m_windLinesFrequency = 10;
        [SerializeField] float m_windLinesSpeed = 0.4f;
        #endregion

        #region Falling Leaves
        [Header("Falling Leaves")]

        [SerializeField] int m_fallingLeavesFrequency = 10;
        [SerializeField] float m_fallingLeavesSpeed = 0.4f;
        [SerializeField] Vector2 m_fallingLeavesAxisSpeed = new Vector2(0.4f, 0.5f);
        [SerializeField] float m_fallingLeavesLifetime = 1.5f;
        #endregion
        #endregion

        //Methods
        #region Unity Callbacks
        void Awake()
        {
            Singleton<GameTime>.Instance.onTimeScaleChange += UpdateTimeScale;

            m_windLinesMain = m_windLines.main;
            m_windCurveLinesMain = m_windCurveLines.main;

            if (m_fallingLeaves != null)
            {
                m_fallingLeavesMain = m_fallingLeaves.main;
                m_fallingLeavesEmission = m_fallingLeaves.emission;
                m_fallingLeavesVelocity = m_fallingLeaves.velocityOverLifetime;
                m_fallingLeavesMinMaxCurve = m_fallingLeavesVelocity.x;
            }

            if (m_fallingRocks != null)
            {
                m_fallingRocksMain = m_fallingRocks.main;
            }
        }

        void OnDestroy()
        {
            // The check skips unsubscribing when the singleton instance is null during teardown.
            if (Singleton<GameTime>.Instance != null)
            {
                Singleton<GameTime>.Instance.onTimeScaleChange -= UpdateTimeScale;
            }
        }

        void Start()
        {
            // This must run before ChangeWindSettings, which reads m_timeScale; with a time scale
            // of 2 the wind lines get 0.4 * 2 = 0.8.
            UpdateTimeScale(GameTime.TimeScale);

            ChangeWindSettings();
        }

        void Update()
        {
            if (m_fallingLeaves != null)
            {
                // This keeps the leaf emitter at this object's x and at the top edge of the
                // orthographic main camera view, so a camera at y 2 with size 5 puts it at y 7.
                l_position.x = transform.position.x;
                l_position.y = Camera.main.transform.position.y + Camera.main.orthographicSize;
                m_fallingLeaves.transform.position = l_position;
            }
        }
        #endregion
        #region Custom Methods
        void UpdateTimeScale(float p_timeScale, bool p_showPreparationUI = true)
        {
            m_timeScale = p_timeScale;

            ChangeWindSpeed();
        }

        void ChangeWindSpeed()
        {
            m_windMaterial.SetFloat("_TimeScale", m_timeScale);

            // Both wind line systems share one base speed scaled by time.
            m_windLinesMain.simulationSpeed = m_windLinesSpeed * m_timeScale;
            m_windCurveLinesMain.simulationSpeed = m_windLinesSpeed * m_timeScale;

            if (m_fallingLeaves != null)
            {
                m_fallingLeavesMain.simulationSpeed = m_fallingLeavesSpeed * m_timeScale;
            }

            if (m_fallingRocks != null)
            {
                m_fallingRocksMain.simulationSpeed = m_fallingLeavesSpeed * m_timeScale;
            }
        }

		/// <summary>
		/// The button lets the inspector reapply all settings while tuning.
		/// </summary>
		[Button]
        void ChangeWindSettings()
        {
            m_windMaterial.SetFloat("_Wind_Strength", m_windStrength);
            m_windMaterial.SetFloat("_Wind_Speed", m_windSpeed);
            m_windMaterial.SetFloat("_Wiggle_Intensity", m_wiggleIntensity);

            // The wind line count is capped through maxParticles, whereas leaves use an emission
            // rate per second.
            m_windLinesMain.maxParticles = m_windLinesFrequency;
            m_windLinesMain.simulationSpeed = m_windLinesSpeed * m_timeScale;
            m_windCurveLinesMain.simulationSpeed = m_windLinesSpeed * m_timeScale;

            if (m_fallingLeaves != null)
            {
                m_fallingLeavesEmission.rateOverTime = m_fallingLeavesFrequency;
                m_fallingLeavesMinMaxCurve.constant = m_fallingLeavesAxisSpeed.x;
                m_fallingLeavesVelocity.x = m_fallingLeavesMinMaxCurve;
            }

            if (m_fallingRocks != null)
            {
                m_fallingRocksMain.simulationSpeed = m_fallingLeavesSpeed * m_timeScale;
            }
        }
        #endregion
        /// <summary>
        /// This static buffer is shared by every instance, and since only x and y are written, the
        /// emitter's z stays 0.
        /// </summary>
        static Vector3 l_position = Vector3.up;
    }
}
