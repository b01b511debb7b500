/*
 * Drives a timed capture of a card. A start method links the task to the card, picks the catch
 * time of the capture device whose config matches the one used, and starts a coroutine. Each frame
 * that coroutine advances progress and updates the fill bar, the spinning circle, the shaking
 * totem and the capture audio parameters. When progress reaches the total time, Complete plays a
 * chain of capture and appear animations, rebuilds the card's data from a copy of its current base
 * attributes, raises the two static events and ends with Stop(true). Pause, Resume and ForceResume
 * stop and start the coroutine while m_progress keeps the elapsed time, and ResetInstance clears
 * the card's capture flags and the timers.
 */
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
    public class CaptureTask : MonoBehaviour, IInstance
    {
        /// <summary>
        /// Pairs a device config with its catch time in seconds. StartTask finds an entry by
        /// comparing device with the capturing behaviour's config, and the entry's array index is
        /// what CaptureDeviceId exposes and what StartTaskLoad takes back.
        /// </summary>
        [Serializable]
        private struct CaptureDevice
        {
            public string name;
            public CardDataConfig device;
            public float catchTime;
        }

        #region Properties
        #region Design
        [Header("Design")]
        [FormerlySerializedAs("_captureDevices")]
        [SerializeField] private CaptureDevice[] m_captureDevices;
        /// <summary>
        /// Base spin of the progress circle in degrees per second, multiplied each frame by
        /// m_rotationCurve at the current progress fraction.
        /// </summary>
        [SerializeField] private float m_rotateSpeed = 15f;
        /// <summary>
        /// Shake radius at full progress; the random offset on both totem parts grows linearly from
        /// 0 at the start of the capture.
        /// </summary>
        [SerializeField] private float m_totemShakeForce = 0.2f;
        #endregion

        #region References
        [Header("References")]
        [SerializeField] private ObjectAnimationBehaviour m_captureAnim;
        [SerializeField] private ObjectAnimationBehaviour m_appearAnim;

        /// <summary>
        /// x is the fill width at zero progress and y the width at full progress; only the sprite's
        /// width changes, and its height is kept.
        /// </summary>
        [SerializeField] private Vector2 m_minMaxFillValue;
        [FormerlySerializedAs("_progressFill")]
        [SerializeField] private SpriteRenderer m_progressFill;

        [SerializeField] private AnimationCurve m_rotationCurve;
        [FormerlySerializedAs("_progressCircle")]
        [SerializeField] private Transform m_progressCircle;

        /// <summary>
        /// x and y are the local y of the totem top at zero and at full progress. Its local x and z
        /// come from l_tempTotemTopPosition, which only ever has its y written.
        /// </summary>
        [SerializeField] private Vector2 m_minMaxTotemTopPosition;
        [FormerlySerializedAs("_progressTotemTopTrasform")]
        [SerializeField] private Transform m_progressTotemTopTrasform;
        [FormerlySerializedAs("_progressTotemBottomTrasform")]
        [SerializeField] private Transform m_progressTotemBottomTrasform;
        [FormerlySerializedAs("_audioPlayer")]
        [SerializeField] private CardAudioPlayer m_audioPlayer;
        #endregion

        #region Fields
        private Card m_card;
        private int m_captureDeviceId;

        /// <summary>
        /// Elapsed capture time in seconds, not a fraction: with a catch time of 4, a value of 1
        /// means the bar is a quarter full.
        /// </summary>
        private float m_progress;
        private float m_totalTime;

        /// <summary>
        /// Handle of the running UpdateProgress coroutine, or null when none runs; Resume relies on
        /// it being null so it never starts a second loop.
        /// </summary>
        private Coroutine m_updateProgressCoroutine;

        #endregion

        #region Getters && Setters
        public float Progress { get => m_progress; }
        public int CaptureDeviceId { get => m_captureDeviceId; }

        #endregion
        #endregion

        #region Delegates
        /// <summary>
        /// Raised at the start of Complete, before the capture animations play; onCompleteCapture
        /// is raised only after the whole animation chain ends and the card data has been
        /// redefined.
        /// </summary>
        public static Action<Card> onStartCompleteCapture;
        public static Action<Card> onCompleteCapture;
        #endregion

        #region Methods

        #region Main Methods

        /// <summary>
        /// Waits until the game has finished loading, restarts the capture audio with Captured at
        /// 0, then adds GameTime.DeltaTime to m_progress each frame. Every visual is driven by lerp
        /// = progress / total time. With a catch time of 4 and 1 second elapsed, lerp is 0.25, so
        /// the fill sits a quarter of the way from min to max width and the shake is a quarter of
        /// m_totemShakeForce. Because the coroutine begins from the top each time, a resumed
        /// capture replays the audio start but keeps its progress.
        /// </summary>
        private IEnumerator UpdateProgress()
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
                yield return null;
            
            m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "Captured", 0);
            m_card.AudioPlayer.Play(CardAudioID.CAPTURE_SEQUENCE);
            m_card.Fighter.IsAnimatingCapture = true;
            float lerp = 0f;
            while (true)
            {
                m_progress += GameTime.DeltaTime;

                lerp = m_progress / m_totalTime;
                // The audio parameter is capped at 1, while the fill and totem positions use the
                // raw lerp, which can slightly exceed 1 on the last frame.
                m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "CaptureBarProgress", Mathf.Min(1f, lerp));
                if (Mathf.Approximately(Mathf.Min(1f, lerp), 1f))
                    m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "Captured", 1);

                l_fillSize.x = Mathf.Lerp(m_minMaxFillValue.x, m_minMaxFillValue.y, lerp);
                m_progressFill.size = l_fillSize;
                // The rotation is added to the current angle every frame, so the circle keeps
                // spinning rather than mapping to a fixed angle per progress.
                m_progressCircle.localRotation = Quaternion.Euler(0f, 0f, m_progressCircle.localEulerAngles.z + GameTime.DeltaTime * m_rotateSpeed * m_rotationCurve.Evaluate(lerp));

                l_tempTotemTopPosition.y = Mathf.Lerp(m_minMaxTotemTopPosition.x, m_minMaxTotemTopPosition.y, lerp);

                m_progressTotemTopTrasform.localPosition = l_tempTotemTopPosition;
                m_progressTotemTopTrasform.localPosition += UnityEngine.Random.insideUnitSphere * Mathf.Lerp(0f, m_totemShakeForce, lerp);

                // The bottom totem shakes around the position cached when the task started, so
                // offsets never build up across frames.
                m_progressTotemBottomTrasform.localPosition = l_initialTotemBottomPosition + UnityEngine.Random.insideUnitSphere * Mathf.Lerp(0f, m_totemShakeForce, lerp);

                if (m_progress >= m_totalTime)
                {
                    // Puts the bottom totem back at rest before Complete starts the capture
                    // animations.
                    m_progressTotemBottomTrasform.localPosition = l_initialTotemBottomPosition;
                    Complete();

                    break;
                }

                yield return null;
            }

            // After completion the circle spins down for 0.3 seconds, with the curve read from 1
            // back toward 0 so the spin follows the curve in reverse. This part uses
            // Time.deltaTime rather than GameTime.
            for (float i = 0; i < 0.3f; i += Time.deltaTime)
            {
                m_progressCircle.localRotation = Quaternion.Euler(0f, 0f, m_progressCircle.localEulerAngles.z + Time.deltaTime * m_rotateSpeed * m_rotationCurve.Evaluate(1f - i / 0.3f));

                yield return null;
            }

            // Clearing the handle lets a later Resume start a new loop.
            m_updateProgressCoroutine = null;
        }

        
        /// <summary>
        /// Called from the loop when progress reaches the total time. The static
        /// IS_ANIMATING_CAPTURE flag stays set for the whole chain: capture entry, then capture
        /// exit, then appear exit, each started from the previous one's completion callback. Only
        /// in the last callback is the card redefined with its own config, card ID and rarity and
        /// with a new Attributes copied field by field from its current base attributes. After that
        /// the completion event fires, the flag is cleared and Stop(true) releases the task.
        /// </summary>
        private void Complete()
        {
            IsAnimating.IS_ANIMATING_CAPTURE = true;
            
            // The card is made non-displaceable and its unconscious state ended before listeners
            // hear onStartCompleteCapture.
            m_card.PhysicalCollision.SetDisplaceable(false);
            m_card.Fighter.EndUnconsciousnessTime(true, false);
            
            onStartCompleteCapture?.Invoke(m_card);
            
            m_captureAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                m_captureAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                {
                    m_appearAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                    {
                        l_baseAttibutes = new()
                        {
                            attack = m_card.Fighter.BaseAttributes.attack,
                            combatSpeed = m_card.Fighter.BaseAttributes.combatSpeed,
                            defense = m_card.Fighter.BaseAttributes.defense,
                            health = m_card.Fighter.BaseAttributes.health,
                            taskSpeed = m_card.Fighter.BaseAttributes.taskSpeed,
                            criticalChance = m_card.Fighter.BaseAttributes.criticalChance,
                        };

                        m_card.DefineCardData(m_card.CardBehavior.Config, true, l_baseAttibutes, int.MinValue, false, m_card.CardID, m_card.Rarity, false);
                        m_card.Fighter.SetPostCaptureValues();

                        onCompleteCapture?.Invoke(m_card);
                        IsAnimating.IS_ANIMATING_CAPTURE = false;

                        Stop(true);
                    });
                });
            });
        }

        #endregion

        #region Start/Get/Stop Methods
        /// <summary>
        /// Links the card and the task both ways, cancels any running unconscious controller, and
        /// picks the first capture device whose config is the same object as the behaviour's
        /// config. It resets the fill to zero width and caches the current bottom totem position as
        /// the rest point for shaking, so it must run before Resume starts the loop.
        /// </summary>
        public void StartTask(Card p_card, CardBehavior p_cardBehavior)
        {
            m_card = p_card;
            m_card.Stackable.SetCaptureTask(this);
            m_card.IsBeingCaptured = true;

            if (m_card.Fighter != null && m_card.Fighter.Unconscious)
            {
                m_card.Fighter.UnconsciousController.CancelUnconsciousController();
            }
            
            for (int i = 0; i < m_captureDevices.Length; i++)
            {
                if (m_captureDevices[i].device == p_cardBehavior.Config)
                {
                    m_captureDeviceId = i;
                    break;
                }
            }

            m_totalTime = m_captureDevices[m_captureDeviceId].catchTime;
            m_progressCircle.localRotation = Quaternion.identity;

            l_fillSize = m_progressFill.size;
            l_fillSize.x = 0f;
            m_progressFill.size = l_fillSize;

            m_appearAnim.PlayEnteryAnimations();

            l_initialTotemBottomPosition = m_progressTotemBottomTrasform.localPosition;

            Resume();
        }

        /// <summary>
        /// Restores a saved capture with the device index that was saved with it.
        /// </summary>
        public void StartTaskLoad(Card p_card, float p_progress, int p_captureDeviceId)
        {
            m_card = p_card;
            m_card.Stackable.SetCaptureTask(this);
            m_card.IsBeingCaptured = true;

            // The saved index is used directly, with no config match, and the saved elapsed
            // seconds are restored. The first loop frame redraws the fill and totem at that
            // progress even though the fill is zeroed here. Unlike StartTask, this does not touch
            // the card's unconscious controller.
            m_captureDeviceId = p_captureDeviceId;
            m_totalTime = m_captureDevices[m_captureDeviceId].catchTime;
            m_progress = p_progress;
            m_progressCircle.localRotation = Quaternion.identity;

            l_fillSize = m_progressFill.size;
            l_fillSize.x = 0f;
            m_progressFill.size = l_fillSize;

            m_appearAnim.PlayEnteryAnimations();

            l_initialTotemBottomPosition = m_progressTotemBottomTrasform.localPosition;

            Resume();
        }

        /// <summary>
        /// Stops the loop without touching m_progress, so a later Resume continues from the same
        /// elapsed time.
        /// </summary>
        public void Pause()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }
        }


        public void Resume()
        {
            if (m_updateProgressCoroutine == null)
            {
                m_updateProgressCoroutine = StartCoroutine(UpdateProgress());
            }
        }

        /// <summary>
        /// Restarts the loop even if one is running; the new loop keeps the progress but replays
        /// the audio start.
        /// </summary>
        public void ForceResume()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            m_updateProgressCoroutine = StartCoroutine(UpdateProgress());
        }

        /// <summary>
        /// Stop the task, destroying it inside InstantiatorManager
        /// </summary>
        /// <param name="p_completed"> If the capture bar was completed when task is stopped, update audio parameters</param>
        public void Stop(bool p_completed)
        {
            // Stopping the loop first keeps it from calling Complete or moving the visuals after
            // the task is handed back.
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            // A completed capture leaves the sequence playing with both parameters at their
            // finished values; an abandoned one stops the sound and zeroes them.
            if(p_completed)
            {
                m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "CaptureBarProgress", 1f);
                m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "Captured", 1);
            }
            else
            {
                m_card.AudioPlayer.Stop(CardAudioID.CAPTURE_SEQUENCE);
                m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "CaptureBarProgress", 0f);
                m_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "Captured", 0);
            }

            Singleton<InstantiatorManager>.Instance.Destroy(this, gameObject);
        }

        #endregion

        #region Monobehaviours

        private void OnDisable()
        {
        }

        #endregion
        #endregion

        #region IInstance implementations
        /// <summary>
        /// Undoes what the start methods set on the card and zeroes the timers. It reads m_card, so
        /// it expects a start method to have run. m_captureDeviceId is not reset and keeps its last
        /// value.
        /// </summary>
        public void ResetInstance()
        {
            if (m_updateProgressCoroutine != null)
            {
                StopCoroutine(m_updateProgressCoroutine);
                m_updateProgressCoroutine = null;
            }

            m_card.IsBeingCaptured = false;
            m_card.Stackable.SetCaptureTask(null);

            m_progress = 0f;
            m_totalTime = 0f;

            m_updateProgressCoroutine = null;
        }

        public GameObject GetPrefab()
        {
            return gameObject;
        }
        #endregion

        #region Cached variables
        /// <summary>
        /// Shared by the start methods, the loop and Complete. l_initialTotemBottomPosition is the
        /// bottom totem's rest position, and l_fillSize carries the fill's height from the start
        /// method into each loop frame.
        /// </summary>
        private Vector3 l_tempTotemTopPosition;
        private Vector3 l_initialTotemBottomPosition;
        private Vector2 l_fillSize;

        private Attributes l_baseAttibutes;
        #endregion
    }
}
