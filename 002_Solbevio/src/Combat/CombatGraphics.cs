/*
 * Presents one fighter card's state: health and attack texts out of combat, and in combat a health
 * bar with a lagging shadow, a turn bar, XP fill and level-up effects, status icons and particles,
 * hit VFX, a heat indicator and pop-ups. Initialize binds a Fighter and subscribes to its evolve,
 * defeat and damage-opponent events, and ResetInstance unsubscribes. XP runs as a chain:
 * AnimateXpGain waits out any level-up, plays the receive animation, shows the bar and starts a
 * delay Timer. Update then steps the fill each frame until it hands off to PrepareToLevelUp at a
 * full bar or to EndXpBarFill. UpdateStatusEffects redraws the status icons from a full effect
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Save;
using Solbevio.Utilities;
using I2.Loc;
using UnityEngine;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.VFX.Animation;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using Solbevio.UI;
using LZTween;
using Debug = UnityEngine.Debug;
using Attribute = Solbevio.SO.Attribute;

namespace Solbevio.Combat
{
    public class CombatGraphics : MonoBehaviour
    {
        /// <summary>
        /// Shader property ID for _Progress, looked up once so SetHeatProgress does not hash the
        /// name on every call.
        /// </summary>
        protected static readonly int s_progress = Shader.PropertyToID("_Progress");

        /// <summary>
        /// One configurable particle slot, matched to a status effect through statusEffect. It is a
        /// class, so coroutines and loops that change isPlaying write to the same object the array
        /// holds.
        /// </summary>
        [Serializable]
        public class StatusEffectParticle
        {
            /// <summary>
            /// Auto-stop coroutine started by PlayStatusEffectParticle; stopped before a new one
            /// starts and by StopAllStatusEffectParticle.
            /// </summary>
            public Coroutine statusWaitCoroutine;

            public StatusEffectConfig.StatusEffectType statusEffect;

            /// <summary>
            /// Set when OnPlayParticle fires; cleared by the stop methods, by
            /// ResetStatusEffectParticleState and by the auto-stop coroutine.
            /// </summary>
            public bool isPlaying;

            /// <summary>
            /// When true the particle plays once and stays until explicitly stopped, because
            /// PlayStatusEffectParticle skips it while isPlaying and starts no auto-stop; when
            /// false every call replays it and restarts the auto-stop timer.
            /// </summary>
            public bool sameStatusDuration;

            /// <summary>
            /// Raised by PlayStatusEffectParticle.
            /// </summary>
            public UnityEvent OnPlayParticle;

            /// <summary>
            /// Raised by StopStatusEffectParticle, StopAllStatusEffectParticle and the auto-stop
            /// coroutine.
            /// </summary>
            public UnityEvent OnForceStop;

            /// <summary>
            /// Raised from PlayHitOpponent for ENVENOMED slots and from PlayTakeHitVFX for SPIKY
            /// slots.
            /// </summary>
            public UnityEvent OnTrigger;

            /// <summary>
            /// Raised by PlayBadTriggerStatusEffect, which an opponent's PlayHitOpponent calls on
            /// this instance.
            /// </summary>
            public UnityEvent OnBadTrigger;
        }

        /// <summary>
        /// Seconds AnimateHealthShadow waits before the shadow starts shrinking toward the new
        /// health width.
        /// </summary>
        [Header("Health Bar Shadow")]
        [SerializeField]
        private float m_healthShadowDelay = 0.4f;
        
        /// <summary>
        /// Length, in game time, of the shadow shrink that follows the delay.
        /// </summary>
        [SerializeField]
        private float m_healthShadowDuration = 0.7f;
        
        /// <summary>
        /// Maps the elapsed fraction of the shrink to an interpolation factor; it is applied with
        /// LerpUnclamped, so curve values outside 0..1 overshoot the start or target width.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_healthShadowCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Per-side layout offsets; SetupInCombatUI adds the chosen side's containerPosition to the
        /// card's position.
        /// </summary>
        [Serializable]
        public struct SidedUI
        {
            public Vector2 containerPosition;
            public Vector2 healthBarPosition;
            public Vector2 turnBarPosition;
            public Vector2 parametersPosition;
            public Vector2 healthTextPosition;
        }

        [Serializable]
        private struct StatusEffectImage
        {
            public StatusEffectConfig.StatusEffectType Type;
            public Sprite Sprite;
        }

        private struct XpAnimationRequest
        {
            public float FromPercent;
            public float ToPercent;
        }

        [Header("Design")]
        [SerializeField]
        private SidedUI m_leftUI;

        [SerializeField]
        private SidedUI m_rightUI;

        [SerializeField]
        private float m_xpFadeInDuration;

        [SerializeField]
        private float m_xpFillDelay;

        [SerializeField]
        private float m_xpFillSpeed;

        [SerializeField]
        [Range(0f, 0.5f)]
        private float m_xpVibrationAmount = 0.05f;

        [SerializeField]
        [Range(1f, 20f)]
        private float m_xpVibrationSpeed = 10f;

        [SerializeField]
        private Color m_xpGlowColor = Color.white;

        [SerializeField]
        [Range(0f, 1f)]
        private float m_xpGlowIntensity = 0.8f;

        [SerializeField]
        private float m_xpGlowFadeOutDuration = 0.5f;

        /// <summary>
        /// Transparent white: the glow overlay starts from and fades back to this colour, and its
        /// zero alpha keeps the overlay invisible at rest.
        /// </summary>
        private readonly Color m_initialOverlayColor = new Color(1f, 1f, 1f, 0f);

        [SerializeField]
        private Color[] m_attributeColors;

        [SerializeField]
        private StatusEffectIconsConfig m_statusEffectsIconMatcher;

        [SerializeField]
        private StatusEffectTextsConfig m_statusEffectsTextsMatcher;
        
        [Header("XP Animation Effects")]
        [SerializeField] private Transform m_cardTransform;
        [SerializeField] private SpriteRenderer m_cardWhiteOverlayRenderer;

        [Header("General References")]
        [SerializeField]
        private TextMeshPro m_levelTMP;

        [SerializeField]
        private GameObject m_unconsciousGO;

        [SerializeField]
        private ObjectAnimationBehaviour m_unconsciousAnim;

        [SerializeField]
        private GameObject m_unconsciousAllyGO;
        
        [SerializeField]
        private Transform m_vfxParent;

        /// <summary>
        /// Bound fighter; ChangeHealth, the hit handlers and the status-effect code read it, so it
        /// has to be set before they run.
        /// </summary>
        [SerializeField]
        private Fighter m_currentFighter;

        [Header("References (out of combat)")]
        [SerializeField]
        private GameObject m_outOfCombatGO;

        [SerializeField]
        private TextMeshPro m_outHealthTMP;

        [SerializeField]
        private TextMeshPro m_outAttackTMP;

        [SerializeField]
        private ObjectAnimationBehaviour m_elementAnimation;

        [Header("References (in combat)")]
        [SerializeField]
        private GameObject m_inCombatGO;

        /// <summary>
        /// Its width at Awake becomes m_healthBarFullWidth, the width used for a fighter at its
        /// full base maximum health.
        /// </summary>
        [SerializeField]
        private SpriteRenderer m_healthBarFill;
        
        /// <summary>
        /// Trails the health fill: ChangeHealth raises it at once on healing, and
        /// AnimateHealthShadow shrinks it later on damage.
        /// </summary>
        [SerializeField] 
        private SpriteRenderer m_healthBarFillShadow;
        
        /// <summary>
        /// Covers the part of the bar that is cut away when the current maximum health is below the
        /// fighter's MaxHealth.
        /// </summary>
        [SerializeField]
        private SpriteRenderer m_soothideHealthBarFill;

        [SerializeField]
        private TextMeshPro m_healthTMP;

        [SerializeField]
        private SpriteRenderer m_turnBarFill;

        [SerializeField]
        private SpriteRenderer m_turnBarBackground;

        [SerializeField]
        private TextMeshPro m_attackTMP;

        [SerializeField]
        private SpriteRenderer m_xpBarFill;

        /// <summary>
        /// Width of m_xpBarFill at 100%; ChangeXp multiplies the fill fraction by it.
        /// </summary>
        [SerializeField]
        private float m_xpBarFillSize;

        [SerializeField]
        private Color m_allyContainerColor;

        [SerializeField]
        private Color m_enemyContainerColor;

        [SerializeField]
        private SpriteRenderer m_battleContainer;

        [SerializeField]
        private ObjectAnimationBehaviour m_battleContainerAnimations;

        [SerializeField]
        private Color m_healthBarFullColor;

        [SerializeField]
        private Color m_healthBarMidColor;

        [SerializeField]
        private Color m_healthBarEmptyColor;

        [Header("Particles References")]
        [SerializeField]
        private ObjectAnimationBehaviour m_escapeVFX;

        [SerializeField]
        private Transform m_leftSideHitPositon;

        [SerializeField]
        private Transform m_rightSideHitPositon;

        [Header("Particles config")]
        [SerializeField]
        private List<ElementParticles> m_elementParticles;

        [Header("Pop Ups")]
        [SerializeField]
        private PopUpBehavior m_popUpBehavior;

        [SerializeField]
        private Adaptors.LocalizedString m_levelUpText;

        [Header("XP Bar")]
        [SerializeField]
        private ObjectAnimationBehaviour m_xpBarEnableDisableAnimations;

        [SerializeField]
        private ObjectAnimationBehaviour m_xpBarBgRotateAnimation;

        [Header("Level Up References")]
        [SerializeField]
        private ObjectAnimationBehaviour m_receiveXpAnimation;

        [SerializeField]
        private ObjectAnimationBehaviour m_levelUpAnimation;

        [SerializeField]
        private ObjectAnimationBehaviour m_shakeCardAnimation;

        /// <summary>
        /// Eases both the XP fill and the glow; its output feeds Mathf.Lerp and Color.Lerp, which
        /// clamp to 0..1, so keys that overshoot are cut off.
        /// </summary>
        [SerializeField]
        private AnimationCurve m_xpBarFillCurve;

        [SerializeField]
        private SpriteRenderer m_shinyLevelUpSpriteRenderer;

        /// <summary>
        /// Wait in scaled seconds after a fill or a level-up before WaitToNotifyAnimationsFinished
        /// clears the busy flags.
        /// </summary>
        [SerializeField] 
        private float m_timingToFinishAnimations = 0.6f;
        /// <summary>
        /// Duration of the XP fill in game time; zero or less finishes the fill on its first frame.
        /// </summary>
        [SerializeField]
        private float m_timeToFillXpBar = 1f;
        
        [Header("StatusEffectReferences")]
        [SerializeField]
        private Vector3 m_statusEffectPosition;

        [SerializeField]
        private Vector3 m_statusEffectOpponentPosition;

        [SerializeField]
        private Transform m_statusEffectsParent;

        [SerializeField]
        private StatusEffectIcon m_positiveStatusEffectIcons;

        [SerializeField]
        private StatusEffectIcon m_negativeStatusEffectIcons;
        
        [SerializeField]
        private StatusEffectIcon m_sootsStatusEffectIcons;

        [SerializeField]
        private ObjectAnimationBehaviour m_positiveStatusEffectAnim;

        [SerializeField]
        private ObjectAnimationBehaviour m_negativeStatusEffectAnim;

        [SerializeField]
        private SpriteRenderer m_positiveStatusEffectSPR;

        [SerializeField]
        private SpriteRenderer m_negativeStatusEffectSPR;

        /// <summary>
        /// Particle slots found by type through linear scans; several entries may share a type, and
        /// the play and stop methods act on every match, while PlayBadTriggerStatusEffect uses only
        /// the first.
        /// </summary>
        [SerializeField]
        private StatusEffectParticle[] m_statusEffectParticles;

        [SerializeField]
        private bool m_isAnimatingNegativeStatusEffect;

        [SerializeField]
        private bool m_isAnimatingPositiveStatusEffect;

        [SerializeField]
        private GameObject m_positiveStatusEffectOverlayGO;

        [SerializeField]
        private GameObject m_negativeStatusEffectOverlayGO;

        [SerializeField]
        private GameObject m_abilitiesTriggerGO;

        private int m_currentLevelUpPopUpIndex;

        [SerializeField]
        private Animator m_levelUpAnimator;

        [SerializeField]
        private TextMeshPro m_attributeGainTMP;

        [SerializeField]
        private SpriteRenderer m_attributeIconRenderer;

        [SerializeField]
        private Sprite[] m_attributeIcons;

        [Header("Heat References")]
        [SerializeField]
        private SpriteRenderer m_heatIndicator;

        [SerializeField]
        private GameObject m_heatIndicatorParent;

        [SerializeField]
        private GameObject m_heatDistortion;

        [HideInInspector] 
        public UnityEvent onFillXpBar;

        /// <summary>
        /// Reusable pop-up payloads. Slot 1 is shared by the level-up message, Heal and Damage, and
        /// slot 6 by the ability and level-cap messages; each call overwrites the fields of the
        /// same instance before passing it to m_popUpBehavior.
        /// </summary>
        private PopUpData l_tempPopUpData1 = new PopUpData();

        private PopUpData l_tempPopUpData2 = new PopUpData();

        private PopUpData l_tempPopUpData3 = new PopUpData();
        
        private PopUpData l_tempPopUpData4 = new PopUpData();

        private PopUpData l_tempPopUpData5 = new PopUpData();

        private PopUpData l_tempPopUpData6 = new PopUpData();

        private PopUpData l_tempPopUpData7 = new PopUpData();

        /// <summary>
        /// Cleared and refilled by LevelUpPopUp on each call.
        /// </summary>
        private List<PopUpData> l_tempPopUpDataList = new List<PopUpData>();

        private Tween<Vector3> m_endXpFillTween;
        /// <summary>
        /// Target fill fraction of the running XP animation; 1 or more routes the end of the fill
        /// to PrepareToLevelUp.
        /// </summary>
        private float m_xpBarFinalPercentage;
        /// <summary>
        /// Fill fraction last written to the bar during the animation.
        /// </summary>
        private float m_xpBarPercentage;
        /// <summary>
        /// Fill fraction the animation interpolates from.
        /// </summary>
        private float m_xpBarStartPercentage;
        /// <summary>
        /// Game time since StartXpBarFill; divided by m_timeToFillXpBar to get the fill progress.
        /// </summary>
        private float m_xpFillElapsedTime;
        private bool m_ownedByPlayer;
        /// <summary>
        /// Selects which SidedUI offset SetupInCombatUI uses: enemies get the left one, player
        /// fighters the right one.
        /// </summary>
        private bool m_inCombatUIOnLeft;
        private bool m_isUnconscious;
        /// <summary>
        /// True from TriggerXpGainAnimation until the fill ends and either PrepareToLevelUp's exit
        /// callback or WaitToNotifyAnimationsFinished clears it.
        /// </summary>
        private bool m_isAnimatingXp;
        /// <summary>
        /// Set by AnimateLevelUp and cleared by WaitToNotifyAnimationsFinished; while it is true,
        /// new XP gains wait in WaitForLevelUpAnim.
        /// </summary>
        private bool m_isAnimatingLevelUp;
        /// <summary>
        /// Gates Update: UpdateXpGain advances the fill only while this is true.
        /// </summary>
        private bool m_isFillingXp;
        private Coroutine m_colorFadeCoroutine;
        /// <summary>
        /// Captured once in Awake from the health fill sprite; every health, shadow and soot width
        /// is computed as a fraction of it.
        /// </summary>
        private float m_healthBarFullWidth;
        private Coroutine m_healthShadowCoroutine;
        /// <summary>
        /// True while a shadow coroutine reference is held; AnimateHealthShadow and Reset clear it.
        /// </summary>
        public bool AnimatingHealthShadow => m_healthShadowCoroutine != null;
        /// <summary>
        /// Records whether the XP bar's entry animation has played, so consecutive fills do not
        /// replay it; PrepareToLevelUp clears it at once, HideXpBar only after its exit animation.
        /// </summary>
        private bool m_isXpBarVisible;

        public bool HeatActive => m_heatIndicatorParent.activeSelf;
        public bool IsUnconscious => m_isUnconscious;
        public bool IsAnimatingLevelUp => m_isAnimatingLevelUp;
        public bool IsAnimatingXp => m_isAnimatingXp;
        public bool IsBusyAnimatingXpOrLevelUp => m_isAnimatingXp || m_isAnimatingLevelUp;
        public bool IsAnimatingNegativeStatusEffect => m_isAnimatingNegativeStatusEffect;
        public bool IsAnimatingPositiveStatusEffect => m_isAnimatingPositiveStatusEffect;
        
        /// <summary>
        /// Raised when the per-frame fill begins, after the delay Timer.
        /// </summary>
        public Action OnFillXpStarted;
        /// <summary>
        /// Raised with false by WaitToNotifyAnimationsFinished once both busy flags are clear.
        /// </summary>
        public Action<bool> OnFillXpFinished;
        /// <summary>
        /// Raised by AnimateLevelUp and, on evolution, by ForceLevelUpAnim.
        /// </summary>
        public Action OnLevelUpStarted;
        /// <summary>
        /// Raised at the start of every XP gain, before any wait for a running level-up.
        /// </summary>
        public Action OnXpReceivingBegin;

        /// <summary>
        /// Pending or running negative-effect entry coroutine; while it is set, UpdateStatusEffects
        /// does not start a second one.
        /// </summary>
        private Coroutine m_negativeStatusEffectCoroutine;
        
        /// <summary>
        /// Soot entry coroutine; its animation callback clears it.
        /// </summary>
        private Coroutine m_sootStatusEffectCoroutine;

        /// <summary>
        /// Authored turn-bar fill size captured in Awake; ChangeTurnFill scales its width and keeps
        /// its height.
        /// </summary>
        private Vector3 m_turnbarOriginalFillSize = Vector3.zero;

        /// <summary>
        /// Scratch scale for hit VFX; only x changes, to mirror the effect per side, and assigning
        /// it to localScale copies the struct.
        /// </summary>
        private Vector3 l_vfxLocalScale = new Vector3(-1f, 1f, 1f);

        /// <summary>
        /// Prefers the background sprite's bounds, falls back to the fill's bounds, and returns an
        /// empty default Bounds when neither renderer is assigned.
        /// </summary>
        public Bounds TurnBarBounds
        {
            get
            {
                if (m_turnBarBackground != null)
                {
                    return m_turnBarBackground.bounds;
                }

                if (m_turnBarFill != null)
                {
                    return m_turnBarFill.bounds;
                }

                return default;
            }
        }

        /// <summary>
        /// Reports the highlight bounds of the first icon group active in the hierarchy, checked in
        /// the order negative, positive, soot; returns false with default bounds when none is
        /// shown.
        /// </summary>
        public bool TryGetStatusEffectIconBounds(out Bounds p_bounds)
        {
            p_bounds = default;
            
            if (m_negativeStatusEffectIcons != null && m_negativeStatusEffectIcons.gameObject.activeInHierarchy)
            {
                p_bounds = m_negativeStatusEffectIcons.HighlightBounds;
                return true;
            }
            
            if (m_positiveStatusEffectIcons != null && m_positiveStatusEffectIcons.gameObject.activeInHierarchy)
            {
                p_bounds = m_positiveStatusEffectIcons.HighlightBounds;
                return true;
            }
            
            if (m_sootsStatusEffectIcons != null && m_sootsStatusEffectIcons.gameObject.activeInHierarchy)
            {
                p_bounds = m_sootsStatusEffectIcons.HighlightBounds;
                return true;
            }
            return false;
        }

        private Color l_targetGlowColor;
        
        /// <summary>
        /// Kept across frames by FadeColorRoutine, so only one fade may run at a time;
        /// EndXpBarFill, PrepareToLevelUp and TriggerXpGainAnimation stop m_colorFadeCoroutine
        /// before starting or replacing one.
        /// </summary>
        private float l_fadeElapsedTime;

        private Coroutine m_waitToNotifyXpFillFinished;

        private Vector3 l_inCombatOffset;

        private Color l_healthColor;

        private List<Fighter> l_opponents;

        private bool l_hasNegative;

        private bool l_hasPositive;
        
        private bool l_hasSoot;

        #region UnityEvents
        /// <summary>
        /// Puts the card into a neutral, hidden state: an empty XP bar, no unconscious overlays, a
        /// hidden glow overlay and idle XP bar animations.
        /// </summary>
        private void Awake()
        {
            ChangeXp(0);
            
            m_unconsciousGO.SetActive(false);
            m_unconsciousAllyGO.SetActive(false);
            
            // Detaches the in-combat UI from the card so it keeps its own world position;
            // SetupInCombatUI places it explicitly.
            m_inCombatGO.transform.SetParent(null);
            m_xpBarEnableDisableAnimations.SetInitialTransforms();
            
            m_xpBarBgRotateAnimation.StopAllCoroutines();
            
            if (m_cardWhiteOverlayRenderer != null)
            {
                m_cardWhiteOverlayRenderer.color = m_initialOverlayColor;
                m_cardWhiteOverlayRenderer.gameObject.SetActive(false);
            }
            
            Show(false);
            // The turn and health fill sizes are captured here, before any ChangeTurnFill or
            // ChangeHealth call alters them, because both methods scale from the stored values.
            StoreOriginalTurnBarFillSize();
            StoreOriginalHealthBarFillSize();
        }

        /// <summary>
        /// When disabled during an XP or level-up animation, snaps the receive, bar and shake
        /// animations back to their initial transforms and resets. Status-effect leave animations
        /// always play and every coroutine stops; StopAllCoroutines does not null fields such as
        /// m_healthShadowCoroutine, which the Reset in OnEnable clears.
        /// </summary>
        private void OnDisable()
        {
            if (IsBusyAnimatingXpOrLevelUp)
            {
                m_receiveXpAnimation.SetInitialTransforms();
                m_xpBarEnableDisableAnimations.SetInitialTransforms();
                m_xpBarBgRotateAnimation.StopAllCoroutines();
                m_shakeCardAnimation.SetInitialTransforms();
                Reset();
            }
            
            //Force reset status effect
            m_positiveStatusEffectAnim.PlayLeaveAnimations();
            m_negativeStatusEffectAnim.PlayLeaveAnimations();
            
            StopAllCoroutines();
        }

        /// <summary>
        /// Stops any pending negative-effect coroutine and hides the negative icon group: it is
        /// animated out if its entry animation is the current state, otherwise deactivated at once.
        /// Runs on the fighter's onDefeated event and from UpdateStatusEffects while the fighter is
        /// unconscious.
        /// </summary>
        private void HandleFighterDefeated()
        {
            if (m_negativeStatusEffectCoroutine != null)
            {
                StopCoroutine(m_negativeStatusEffectCoroutine);
                m_negativeStatusEffectCoroutine = null;
            }
            
            m_isAnimatingNegativeStatusEffect = false;
            
            if (m_negativeStatusEffectAnim.CurrentState == ObjectAnimationBehaviour.AnimationType.ENTRY)
            {
                m_negativeStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT,
                    () =>
                    {
                        m_negativeStatusEffectIcons.gameObject.SetActive(false);
                    });
                // RemoveEffect runs right away; only the deactivation waits for the exit
                // animation's callback.
                m_negativeStatusEffectIcons.RemoveEffect();
            }
            else
            {
                if (m_negativeStatusEffectIcons.gameObject.activeSelf)
                {
                    m_negativeStatusEffectIcons.gameObject.SetActive(false);
                }   
            }
        }

        #endregion

        /// <summary>
        /// Binds the fighter, fills the out-of-combat texts and shows the card. Handlers are added
        /// on every call, so ResetInstance must run before binding again, or each event would
        /// invoke them twice.
        /// </summary>
        public void Initialize(Fighter p_fighter)
        {
            m_currentFighter = p_fighter;
            m_ownedByPlayer = p_fighter.OwnedByPlayer;
            
            // Two-digit format: 7 becomes "07", while 123 stays "123".
            m_outHealthTMP.text = p_fighter.CurrentHealth.ToString("00");
            m_outAttackTMP.text = p_fighter.AttackPower.ToString("00");
            
            ShowOutOfCombatGraphics();
            Show(true);
            
            m_currentFighter.onEvolve.AddListener(HandleEvolve);
            m_currentFighter.onDefeated.AddListener(HandleFighterDefeated);
            m_currentFighter.OnDamageOpponent += PlayHitOpponent;
        }

        private void StoreOriginalHealthBarFillSize()
        {
            if (m_healthBarFill != null)
            {
                m_healthBarFullWidth = m_healthBarFill.size.x;
            }
        }

        /// <summary>
        /// On evolution, removes every runtime listener on onEvolve, this one and any others, then
        /// plays the level-up animation.
        /// </summary>
        private void HandleEvolve(BattleCardDataConfig p_newCardDataConfig, int p_level, int p_xp, Attributes p_previousEvolutionAttributes)
        {
            if (m_currentFighter != null)
            {
                m_currentFighter.onEvolve.RemoveAllListeners();
            }
            
            ForceLevelUpAnim();
        }
        
        /// <summary>
        /// Unlike AnimateLevelUp, this does not set m_isAnimatingLevelUp, so XP gains arriving
        /// meanwhile do not wait for it; WaitToNotifyAnimationsFinished still runs once the entry
        /// callback fires.
        /// </summary>
        private void ForceLevelUpAnim()
        {
            OnLevelUpStarted?.Invoke();
            m_levelUpAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => { StartCoroutine(WaitToNotifyAnimationsFinished()); });
        }

        /// <summary>
        /// Advances the XP fill once per frame while a fill is active.
        /// </summary>
        private void Update()
        {
            if (m_isFillingXp)
            {
                UpdateXpGain();
            }
        }
        
        /// <summary>
        /// Steps the XP fill by one frame of game time. Example: fill time 1, start 0.2, final 0.8;
        /// after 0.5 of elapsed time the curve at 0.5 gives c, and the bar shows Lerp(0.2, 0.8, c).
        /// When progress reaches 1 the bar takes the final value and the chain continues to
        /// level-up or to the fade-out.
        /// </summary>
        private void UpdateXpGain()
        {
            float fillDuration = m_timeToFillXpBar; 
            
            m_xpFillElapsedTime += GameTime.DeltaTime;

            float normalizedTime = 1f;
            
            // A non-positive duration skips the division and finishes on this frame.
            if (fillDuration > 0)
            {
                normalizedTime = Mathf.Clamp01(m_xpFillElapsedTime / fillDuration);
            }
            
            if (m_cardWhiteOverlayRenderer != null)
            {
                m_cardWhiteOverlayRenderer.gameObject.SetActive(true);
            }
            
            // The glow follows the same eased progress as the bar.
            UpdateColor(m_xpBarFillCurve.Evaluate(normalizedTime));
            
            m_xpBarPercentage = Mathf.Lerp(m_xpBarStartPercentage, m_xpBarFinalPercentage, m_xpBarFillCurve.Evaluate(normalizedTime));
            ChangeXp(m_xpBarPercentage);
            
            // The curve's value at 1 need not be 1, so the final fraction is written exactly once
            // progress is complete.
            if (normalizedTime >= 1f)
            {
                m_isFillingXp = false;
                m_xpBarPercentage = m_xpBarFinalPercentage;
                ChangeXp(m_xpBarPercentage);
                
                // A full bar, 1 or more, takes the level-up path; anything less ends the fill
                // normally.
                if (m_xpBarFinalPercentage >= 1f)
                {
                    PrepareToLevelUp();
                }
                else
                {
                    EndXpBarFill();
                }
            }
        }
        
        /// <summary>
        /// The glow target is transparent white moved toward m_xpGlowColor by m_xpGlowIntensity;
        /// with white and 0.8 that gives alpha 0.8, and a progress of 0.5 then yields alpha 0.4.
        /// </summary>
        private void UpdateColor(float p_normalizedTime)
        {
            if (m_cardWhiteOverlayRenderer != null)
            {
                l_targetGlowColor = Color.Lerp(m_initialOverlayColor, m_xpGlowColor, m_xpGlowIntensity);
                m_cardWhiteOverlayRenderer.color = Color.Lerp(m_initialOverlayColor, l_targetGlowColor, p_normalizedTime);
            }
        }

        /// <summary>
        /// Fades the glow overlay between two colours over duration in game time, then hides it and
        /// clears m_colorFadeCoroutine. A duration of zero or less skips the loop and applies
        /// endColor at once.
        /// </summary>
        private IEnumerator FadeColorRoutine(Color startColor, Color endColor, float duration)
        {
            l_fadeElapsedTime = 0f;
            
            while (l_fadeElapsedTime < duration)
            {
                l_fadeElapsedTime += GameTime.DeltaTime;
                
                if (m_cardWhiteOverlayRenderer != null)
                {
                    m_cardWhiteOverlayRenderer.color = Color.Lerp(startColor, endColor, Mathf.Clamp01(l_fadeElapsedTime / duration));
                }
                
                yield return null;
            }
            
            if (m_cardWhiteOverlayRenderer != null)
            {
                m_cardWhiteOverlayRenderer.color = endColor;
                m_cardWhiteOverlayRenderer.gameObject.SetActive(false);
            }
            
            m_colorFadeCoroutine = null;
        }

        /// <summary>
        /// Full-bar exit: stops any glow fade and plays the XP bar exit, and only in its callback
        /// empties the bar and clears m_isAnimatingXp. Visibility is marked false immediately, so
        /// the next fill replays the bar's entry.
        /// </summary>
        private void PrepareToLevelUp()
        {
            if (m_colorFadeCoroutine != null)
            {
                StopCoroutine(m_colorFadeCoroutine);
                m_colorFadeCoroutine = null;
            }
            
            m_xpBarEnableDisableAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
            {
                m_xpBarPercentage = 0;
                m_xpBarFinalPercentage = 0;
                ChangeXp(m_xpBarPercentage);
                m_isAnimatingXp = false;
            });
            m_isXpBarVisible = false;
        }

        /// <summary>
        /// Public entry for an XP animation from p_fromPercent to p_toPercent, given as fractions
        /// where 1 is a full bar; isFirstInSequence plays the receive animation before filling.
        /// </summary>
        public void AnimateXpGain(float p_fromPercent, float p_toPercent, bool isFirstInSequence)
        {
            TriggerXpGainAnimation(p_fromPercent, p_toPercent, isFirstInSequence);
        }

        /// <summary>
        /// Records the range, resets the glow overlay to hidden transparent white, and cancels a
        /// pending finish notice so it cannot clear the flags during this new fill. If a level-up
        /// animation is running, the fill starts only after it ends.
        /// </summary>
        private void TriggerXpGainAnimation(float p_fromPercent, float p_toPercent, bool isFirstInSequence)
        {
            m_isAnimatingXp = true;
            m_xpBarStartPercentage = p_fromPercent;
            m_xpBarFinalPercentage = p_toPercent;
            
            if (m_colorFadeCoroutine != null)
            {
                StopCoroutine(m_colorFadeCoroutine);
                m_colorFadeCoroutine = null;
            }
            
            if (m_cardWhiteOverlayRenderer != null)
            {
                m_cardWhiteOverlayRenderer.color = m_initialOverlayColor;
                m_cardWhiteOverlayRenderer.gameObject.SetActive(false);
            }
            
            OnXpReceivingBegin?.Invoke();
            
            if (m_waitToNotifyXpFillFinished != null)
            {
                StopCoroutine(m_waitToNotifyXpFillFinished);
            }
            
            if (m_isAnimatingLevelUp)
            {
                StartCoroutine(WaitForLevelUpAnim(p_fromPercent, isFirstInSequence));
            }
            else
            {
                TriggerReceiveXpAnimation(p_fromPercent, isFirstInSequence);
            }
        }
        
        /// <summary>
        /// Only the first gain of a sequence plays the receive entry animation; later gains start
        /// filling straight away.
        /// </summary>
        private void TriggerReceiveXpAnimation(float p_fromPercent, bool isFirstInSequence)
        {
            if (isFirstInSequence)
            {
                m_receiveXpAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    StartXpFillSequence(p_fromPercent);
                });
            }
            else
            {
                StartXpFillSequence(p_fromPercent);
            }
        }

        /// <summary>
        /// Polls each frame until m_isAnimatingLevelUp is false, then continues the normal XP path.
        /// </summary>
        private IEnumerator WaitForLevelUpAnim(float p_fromPercent, bool isFirstInSequence)
        {
            yield return new WaitUntil(() => !m_isAnimatingLevelUp);
            
            TriggerReceiveXpAnimation(p_fromPercent, isFirstInSequence);
        }

        /// <summary>
        /// Begins the per-frame fill driven by Update and starts the card shake.
        /// </summary>
        private void StartXpBarFill()
        {
            m_xpFillElapsedTime = 0f; // important: reset start time
            m_isFillingXp = true;
            OnFillXpStarted?.Invoke();
            
            m_shakeCardAnimation.PlayAnimations(
                ObjectAnimationBehaviour.AnimationType.ENTRY, 
                default(Action));
        }
        
        /// <summary>
        /// Normal end of a fill below 100%: fades the glow from its current colour back to
        /// transparent, and restarts the finish notice so that only the latest one clears the busy
        /// flags.
        /// </summary>
        private void EndXpBarFill()
        {
            if (m_cardWhiteOverlayRenderer != null)
            {
                if (m_colorFadeCoroutine != null)
                {
                    StopCoroutine(m_colorFadeCoroutine);
                }
                
                Color currentColor = m_cardWhiteOverlayRenderer.color;
                m_colorFadeCoroutine = StartCoroutine(FadeColorRoutine(currentColor, m_initialOverlayColor, m_xpGlowFadeOutDuration));
            }
            
            if (m_waitToNotifyXpFillFinished != null)
            {
                StopCoroutine(m_waitToNotifyXpFillFinished);
            }
            
            m_waitToNotifyXpFillFinished = StartCoroutine(WaitToNotifyAnimationsFinished());
        }
        
        /// <summary>
        /// Plays the level-up entry animation; its callback shows pop-ups for the gained
        /// attributes, runs p_afterAction and starts the finish notice that clears
        /// m_isAnimatingLevelUp.
        /// </summary>
        public void AnimateLevelUp(Attributes p_attributesGained, bool p_shouldShowLevelUp = true, Action p_afterAction = null)
        {
            m_isAnimatingLevelUp = true;
            OnLevelUpStarted?.Invoke();
            
            m_levelUpAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => {
                LevelUpPopUp(p_attributesGained, p_shouldShowLevelUp);
                p_afterAction?.Invoke();
                StartCoroutine(WaitToNotifyAnimationsFinished());
            });
        }

        /// <summary>
        /// Waits m_timingToFinishAnimations scaled seconds and clears both busy flags. It removes
        /// the fighter from IsReceivingXpOrEvolving when the fighter's pending XP queue is empty,
        /// then validates the backpack, raises OnFillXpFinished(false) and resets the card while
        /// keeping the status-effect visuals.
        /// </summary>
        private IEnumerator WaitToNotifyAnimationsFinished()
        {
            yield return new WaitForSeconds(m_timingToFinishAnimations);
            m_isAnimatingLevelUp = false;
            m_isAnimatingXp = false;
            if (m_currentFighter != null)
            {
                if (m_currentFighter.PendingXpQueueSize <= 0)
                {
                    IsReceivingXpOrEvolving.RemoveObject(m_currentFighter.gameObject);
                }
            }
            
            //EVOLVE FIX
            Singleton<UIManager>.Instance.ExploreUI.ValidateBackpack();
            
            // Checked after ValidateBackpack, which runs between the clearing of the flags and
            // this test.
            if (!IsAnimatingLevelUp && !IsAnimatingXp)
            {
                OnFillXpFinished?.Invoke(false);
                Reset(true);
            }
        }

        /// <summary>
        /// Builds one pop-up per positive gain, in the order level-up message, health, attack,
        /// combat speed, task speed and critical chance, and plays them as one list. Zero or
        /// negative gains are skipped, so empty gains with p_shouldShowLevelUp false play an empty
        /// list.
        /// </summary>
        public void LevelUpPopUp(Attributes p_attributesGained, bool p_shouldShowLevelUp = true, bool p_ignoreGameTimeScale = false)
        {
            l_tempPopUpDataList.Clear();

            if (p_shouldShowLevelUp)
            {
                l_tempPopUpData1.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                l_tempPopUpData1.SetMessage(PopUpType.LEVEL_UP, m_levelUpText);
                l_tempPopUpData1.SetDelay(1.1f);
                l_tempPopUpDataList.Add(l_tempPopUpData1);
            }

            if (p_attributesGained.health > 0)
            {
                l_tempPopUpData2.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                l_tempPopUpData2.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.Health, p_attributesGained.health, 1);
                l_tempPopUpDataList.Add(l_tempPopUpData2);                
            }

            if (p_attributesGained.attack > 0)
            {
                l_tempPopUpData3.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                l_tempPopUpData3.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.Attack, p_attributesGained.attack, 1);
                l_tempPopUpDataList.Add(l_tempPopUpData3);                
            }

            if (p_attributesGained.combatSpeed > 0)
            {
                l_tempPopUpData4.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                l_tempPopUpData4.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.CombatSpeed, p_attributesGained.combatSpeed, 1);
                l_tempPopUpDataList.Add(l_tempPopUpData4);                
            }

            if (p_attributesGained.taskSpeed > 0)
            {
                l_tempPopUpData5.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                l_tempPopUpData5.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.TaskSpeed, p_attributesGained.taskSpeed, 1);
                l_tempPopUpDataList.Add(l_tempPopUpData5);                
            }

            if (p_attributesGained.criticalChance > 0)
            {
                l_tempPopUpData7.IgnoreGameTimeScale = p_ignoreGameTimeScale;
                // Critical chance is multiplied by 100 for display: a gain of 0.05 is passed as 5.
                l_tempPopUpData7.SetAttribute(PopUpType.ATTRIBUTE_UP, Attribute.Critical_Chance, p_attributesGained.criticalChance * 100f, 1);
                l_tempPopUpDataList.Add(l_tempPopUpData7);                
            }

            m_popUpBehavior.Play(l_tempPopUpDataList);
        }

        /// <summary>
        /// Turning heat off also hides the distortion; turning it on leaves the distortion to
        /// SetHeatProgress.
        /// </summary>
        public void SetHeat(bool p_state)
        {
            m_heatIndicatorParent.SetActive(p_state);
            
            if (!p_state)
            {
                m_heatDistortion.SetActive(false);
            }
        }

        /// <summary>
        /// Writes the progress to the indicator's shader and shows the distortion only at 0.999 or
        /// above, toggling it only when its state has to change.
        /// </summary>
        public void SetHeatProgress(float p_progress)
        {
            // Renderer.material gives this renderer its own material copy, so the value does not
            // reach other renderers that share the asset.
            m_heatIndicator.material.SetFloat(s_progress, p_progress);
            
            if (p_progress >= 0.999f && !m_heatDistortion.activeInHierarchy)
            {
                m_heatDistortion.SetActive(true);
            }
            else if (p_progress < 0.999f && m_heatDistortion.activeInHierarchy)
            {
                m_heatDistortion.SetActive(false);   
            }
        }

        /// <summary>
        /// Ability pop-ups reuse slot 6, as do UnlockAbility and LevelCapWarning.
        /// </summary>
        public void UseAbility(AbilityConfig p_ability)
        {
            l_tempPopUpData6.SetAbility(PopUpType.USE_ABILITY, p_ability);
            m_popUpBehavior.Play(l_tempPopUpData6);
        }

        public void UnlockAbility(AbilityConfig p_ability)
        {
            l_tempPopUpData6.SetAbility(PopUpType.LEARN_ABILITY, p_ability);
            m_popUpBehavior.Play(l_tempPopUpData6);
        }

        /// <summary>
        /// Uses the LEVEL_UP pop-up type, but with text supplied by the caller.
        /// </summary>
        public void LevelCapWarning(string p_text)
        {
            l_tempPopUpData6.SetMessage(PopUpType.LEVEL_UP, p_text);
            m_popUpBehavior.Play(l_tempPopUpData6);
        }

        /// <summary>
        /// Skipped while this card is inactive in the hierarchy, or while an assigned pop-up
        /// behaviour's object is inactive; p_healOrigin selects the pop-up type.
        /// </summary>
        public void Heal(int p_amount, bool p_ownedByPlayer, PopUpType p_healOrigin)
        {
            if (gameObject.activeInHierarchy && ((m_popUpBehavior != null && m_popUpBehavior.gameObject.activeInHierarchy) || m_popUpBehavior == null))
            {
                l_tempPopUpData1.SetHealOrDamage(p_healOrigin, p_amount, AttackStrength.NONE, p_ownedByPlayer, false);
                m_popUpBehavior.Play(l_tempPopUpData1);
            }
        }

        /// <summary>
        /// Same visibility gate as Heal; the attack strength and the critical flag are passed to
        /// the pop-up.
        /// </summary>
        public void Damage(int p_amount, AttackStrength p_strength, bool p_ownedByPlayer, bool p_critical)
        {
            if (gameObject.activeInHierarchy && ((m_popUpBehavior != null && m_popUpBehavior.gameObject.activeInHierarchy) || m_popUpBehavior == null))
            {
                l_tempPopUpData1.SetHealOrDamage(PopUpType.TAKE_DAMAGE, p_amount, p_strength, p_ownedByPlayer, p_critical);
                m_popUpBehavior.Play(l_tempPopUpData1);
            }
        }

        /// <summary>
        /// Sets the XP fill width to p_percentage times m_xpBarFillSize and keeps the height; 0.5
        /// with a size of 3 gives a width of 1.5.
        /// </summary>
        private void ChangeXp(float p_percentage)
        {
            m_xpBarFill.size = new Vector2(p_percentage * m_xpBarFillSize, m_xpBarFill.size.y);
        }

        /// <summary>
        /// Player fighters get the right-side layout and the ally container colour; enemies get the
        /// left layout and the enemy colour.
        /// </summary>
        public void SetupAsPlayerFighter(Fighter p_fighter)
        {
            m_inCombatUIOnLeft = false;
            Setup(p_fighter, m_rightUI);

            m_battleContainer.color = m_allyContainerColor;
        }

        public void SetupAsEnemyFighter(Fighter p_fighter)
        {
            m_inCombatUIOnLeft = true;
            Setup(p_fighter, m_leftUI);
            
            m_battleContainer.color = m_enemyContainerColor;
        }

        /// <summary>
        /// Draws the fighter's current health on the bar and texts.
        /// </summary>
        private void Setup(Fighter p_fighter, SidedUI p_sidedUI)
        {
            ChangeHealth(p_fighter.CurrentHealth, p_fighter.CurrentMaxHealth);
        }

        public void Show(bool p_show)
        {
            gameObject.SetActive(p_show);
        }

        /// <summary>
        /// Switches to the out-of-combat look: stops every status particle, clears the status
        /// animation flags, and deactivates the in-combat UI only when the container exit animation
        /// calls back.
        /// </summary>
        public void ShowOutOfCombatGraphics()
        {
            m_outOfCombatGO.SetActive(true);
            StopAllStatusEffectParticle();
                
            m_isAnimatingNegativeStatusEffect = false;
            m_isAnimatingPositiveStatusEffect = false;
            
            m_battleContainerAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
            {
                m_inCombatGO.SetActive(false);
            });
        }

        /// <summary>
        /// Shows the in-combat UI and replays the particles for each current status effect of the
        /// fighter.
        /// </summary>
        public void ShowInCombatGraphics()
        {
            m_inCombatGO.SetActive(true);
            m_battleContainerAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);

            for (int i = 0; i < m_currentFighter.StatusEffectBehaviour.StatusEffects.Count; i++)
            {
                StatusEffectConfig l_config = m_currentFighter.StatusEffectBehaviour.StatusEffects[i].Item1;

                if (l_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT)
                {
                    // A soot slot may still be marked playing from an earlier fight; clearing the
                    // flag lets PlayStatusEffectParticle fire it again, and the rift VFX follows.
                    ResetStatusEffectParticleState(l_config);
                }
                
                PlayStatusEffectParticle(l_config);
                
                if (l_config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT)
                {
                    //Play rift
                    PlaySootRiftVFX();
                }
            }
        }

        /// <summary>
        /// Also an inspector button through NaughtyAttributes. Because Awake unparented the
        /// in-combat UI, this sets its world position once, to the card's position plus the side's
        /// container offset.
        /// </summary>
        [Button]
        public void SetupInCombatUI()
        {
            l_inCombatOffset = m_inCombatUIOnLeft ? m_leftUI.containerPosition : m_rightUI.containerPosition;
            m_inCombatGO.transform.position = transform.position + l_inCombatOffset;
        }

        /// <summary>
        /// Redraws the health texts and bars. Example with full width 2, fighter MaxHealth 100,
        /// p_maxHealth 50 and p_currentHealth 30: normalized 0.6, bar cap 2·50/100 = 1, fill 0.6,
        /// soot cover 2 − 1 = 1, and the colour 20% of the way from mid toward full.
        /// </summary>
        public void ChangeHealth(int p_currentHealth, int p_maxHealth)
        {
            // Clamped for display only; the unconscious test below uses the raw value.
            int l_health = Mathf.Clamp(p_currentHealth, 0, p_maxHealth);
            
            m_outHealthTMP.text = l_health.ToString();
            
            m_healthTMP.text = $"{l_health} / {p_maxHealth}";
            
            float l_normalizedHealth = 0f;
            
            // A maximum of zero or less leaves the bar empty instead of dividing by zero.
            if (p_maxHealth > 0)
            {
                l_normalizedHealth = (float)l_health / p_maxHealth;
            }
            
            // A current maximum below the fighter's MaxHealth shortens the bar; the clamp keeps a
            // raised maximum from exceeding the full width.
            float l_widthByMaxHealth = m_healthBarFullWidth * p_maxHealth / m_currentFighter.MaxHealth;
            l_widthByMaxHealth = Mathf.Clamp(l_widthByMaxHealth, 0f, m_healthBarFullWidth);
            
            float l_targetHealthWidth = l_normalizedHealth * l_widthByMaxHealth;

            // Two-segment gradient: empty to mid over 0..0.5, and mid to full over 0.5..1.
            if (l_normalizedHealth > 0.5f)
            {
                float l_t = Mathf.InverseLerp(0.5f, 1f, l_normalizedHealth);
                l_healthColor = Color.Lerp(m_healthBarMidColor, m_healthBarFullColor, l_t);
            }
            else
            {
                float l_t = Mathf.InverseLerp(0f, 0.5f, l_normalizedHealth);
                l_healthColor = Color.Lerp(m_healthBarEmptyColor, m_healthBarMidColor, l_t);
            }
            
            m_soothideHealthBarFill.size = new Vector2(Mathf.Max(0, m_healthBarFullWidth - l_widthByMaxHealth), m_soothideHealthBarFill.size.y);
            
            // Logic for health shadow
            float l_shadowWidth = m_healthBarFillShadow.size.x;
            
            // Healing lifts the shadow at once to the new fill; damage leaves it at its old width
            // for AnimateHealthShadow to shrink.
            if (l_targetHealthWidth > l_shadowWidth)
            {
                l_shadowWidth = l_targetHealthWidth;
            }
            
            m_healthBarFillShadow.size = new Vector2(l_shadowWidth, m_healthBarFillShadow.size.y);
            
            m_healthBarFill.size = new Vector2(l_targetHealthWidth, m_healthBarFill.size.y);

            m_healthBarFill.color = l_healthColor;
            
            if (m_healthShadowCoroutine != null)
            {
                StopCoroutine(m_healthShadowCoroutine);
            }

            // Coroutines cannot start on an inactive object, so while the card is hidden the
            // shadow keeps its width until a later call.
            if (gameObject.activeInHierarchy)
            {
                m_healthShadowCoroutine = StartCoroutine(AnimateHealthShadow(l_targetHealthWidth));   
            }
            
            // Health of zero or less sets the flag and the overlays; positive health clears the
            // flag but leaves the overlays for RegainConsciousness.
            m_isUnconscious = p_currentHealth <= 0;
            
            if (m_isUnconscious)
            {
                SetUnconscious();
            }
        }
        
        /// <summary>
        /// After m_healthShadowDelay scaled seconds, eases the shadow from its current width to the
        /// target over m_healthShadowDuration of game time, then sets the exact target width and
        /// clears its own reference.
        /// </summary>
        private IEnumerator AnimateHealthShadow(float p_targetWidth)
        {
            yield return new WaitForSeconds(m_healthShadowDelay);

            float l_elapsedTime = 0f;
            float l_curveValue = 0f;
            float l_startWidth = m_healthBarFillShadow.size.x;
            Vector2 l_shadowSize = m_healthBarFillShadow.size;
            
            while (l_elapsedTime < m_healthShadowDuration)
            {
                l_elapsedTime += GameTime.DeltaTime;
                l_curveValue = m_healthShadowCurve.Evaluate(Mathf.Clamp01(l_elapsedTime / m_healthShadowDuration));
                // Unclamped, so a curve that goes beyond 1 makes the shadow pass the target before
                // the final width is set.
                l_shadowSize.x = Mathf.LerpUnclamped(l_startWidth, p_targetWidth, l_curveValue);
                m_healthBarFillShadow.size = l_shadowSize;
                yield return null;
            }

            l_shadowSize.x = p_targetWidth;
            m_healthBarFillShadow.size = l_shadowSize;
            m_healthShadowCoroutine = null;
        }

        /// <summary>
        /// The enemy overlay animates out only if its entry animation is the current state; the
        /// ally overlay is hidden immediately. m_isUnconscious is not changed here.
        /// </summary>
        public void RegainConsciousness()
        {
            if (!m_ownedByPlayer)
            {
                if (m_unconsciousAnim.CurrentState.Equals(ObjectAnimationBehaviour.AnimationType.ENTRY))
                {
                    m_unconsciousAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () => m_unconsciousGO.SetActive(false));
                }
            }

            m_unconsciousAllyGO.SetActive(false);
        }

        /// <summary>
        /// Reads the authored fill size once; called from Awake.
        /// </summary>
        private void StoreOriginalTurnBarFillSize()
        {
            m_turnbarOriginalFillSize.x = m_turnBarFill.size.x;
            m_turnbarOriginalFillSize.y = m_turnBarFill.size.y;
        }

        /// <summary>
        /// A p_percentage of 0.25 with an original width of 4 gives a width of 1, and the height
        /// stays the original; values above 1 make the bar wider than the original.
        /// </summary>
        public void ChangeTurnFill(float p_percentage)
        {
            m_turnBarFill.size =
                new Vector2(p_percentage * m_turnbarOriginalFillSize.x, m_turnbarOriginalFillSize.y);
        }

        /// <summary>
        /// Fires OnBadTrigger on the first slot of the given type and returns; with no matching
        /// slot nothing happens.
        /// </summary>
        public void PlayBadTriggerStatusEffect(StatusEffectConfig.StatusEffectType p_status)
        {
            for (int i = 0; i < m_statusEffectParticles.Length; i++)
            {
                if (m_statusEffectParticles[i].statusEffect == p_status)
                {
                    m_statusEffectParticles[i].OnBadTrigger?.Invoke();
                    return;
                }
            }
        }

        /// <summary>
        /// Subscribed to the fighter's OnDamageOpponent. For every pair of an ON_HIT, non-soot
        /// status effect and an ENVENOMED particle slot, it fires that slot's OnTrigger and makes
        /// each opponent play its ENVENOMED bad trigger, so two such effects trigger twice.
        /// </summary>
        private void PlayHitOpponent(float p_damage)
        {
            for (int i = 0; i < m_currentFighter.StatusEffectBehaviour.StatusEffects.Count; i++)
            {
                for (int j = 0; j < m_statusEffectParticles.Length; j++)
                {
                    if (m_currentFighter.StatusEffectBehaviour.StatusEffects[i].Item1.occurrence ==
                            StatusEffectConfig.StatusEffectOccurrence.ON_HIT
                        && m_currentFighter.StatusEffectBehaviour.StatusEffects[i].Item1.buffType !=
                            StatusEffectConfig.StatusEffectBuffType.SOOT
                        && m_statusEffectParticles[j].statusEffect == StatusEffectConfig.StatusEffectType.ENVENOMED)
                    {
                        m_statusEffectParticles[j].OnTrigger?.Invoke();

                        l_opponents = m_currentFighter.Opponents;
                        
                        for (int k = 0; k < l_opponents.Count; k++)
                        {
                            l_opponents[k].CombatGraphics.PlayBadTriggerStatusEffect(StatusEffectConfig.StatusEffectType.ENVENOMED);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the element's hit effect at the left hit point for the player side, mirrored
        /// through an x scale of −1, or at the right hit point unmirrored. It fires the SPIKY
        /// triggers, then plays the particle for the strength, using normal for any other value; an
        /// element with no configured particles does nothing.
        /// </summary>
        public void PlayTakeHitVFX(bool p_isPlayerSolbevio, Element p_element, AttackStrength p_attackStrenght)
        {
            ElementParticles l_particlesPair = GetElementParticlesByElement(p_element);
            
            if (l_particlesPair == null)
            {
                return;
            }

            if (p_isPlayerSolbevio)
            {
                l_particlesPair.normalParticle.transform.parent.position = m_leftSideHitPositon.position;
                l_vfxLocalScale.x = -1f;
                l_particlesPair.normalParticle.transform.parent.localScale = l_vfxLocalScale;
            }
            else
            {
                l_particlesPair.normalParticle.transform.parent.position = m_rightSideHitPositon.position;
                l_vfxLocalScale.x = 1f;
                l_particlesPair.normalParticle.transform.parent.localScale = l_vfxLocalScale;
                
            }

            // Each SPIKY status effect fires OnTrigger once on every SPIKY slot.
            for (int i = 0; i < m_currentFighter.StatusEffectBehaviour.StatusEffects.Count; i++)
            {
                for (int j = 0; j < m_statusEffectParticles.Length; j++)
                {
                    if (m_currentFighter.StatusEffectBehaviour.StatusEffects[i].Item1.statusEffectType ==
                            StatusEffectConfig.StatusEffectType.SPIKY
                        && m_statusEffectParticles[j].statusEffect ==
                            StatusEffectConfig.StatusEffectType.SPIKY)
                    {
                        m_statusEffectParticles[j].OnTrigger?.Invoke();
                    }
                }
            }

            switch (p_attackStrenght)
            {
                case AttackStrength.WEAK:
                    l_particlesPair.weakParticle.gameObject.SetActive(true);
                    l_particlesPair.weakParticle.Play();
                    break;
                case AttackStrength.NORMAL:
                    l_particlesPair.normalParticle.gameObject.SetActive(true);
                    l_particlesPair.normalParticle.Play();
                    break;
                case AttackStrength.STRONG:
                    l_particlesPair.strongParticle.gameObject.SetActive(true);
                    l_particlesPair.strongParticle.Play();
                    break;
                default:
                    l_particlesPair.normalParticle.gameObject.SetActive(true);
                    l_particlesPair.normalParticle.Play();
                    break;
            }
        }

        /// <summary>
        /// Linear scan that continues past a match, so with duplicate entries for an element the
        /// last one is returned; null when there is none.
        /// </summary>
        private ElementParticles GetElementParticlesByElement(Element p_element)
        {
            ElementParticles l_element = null;

            for (int i = 0; i < m_elementParticles.Count; i++)
            {
                if (m_elementParticles[i].element.Equals(p_element))
                {
                    l_element = m_elementParticles[i];
                }
            }

            return l_element;
        }

        /// <summary>
        /// Plays the soot element's normal particle on the fighter's own side, mirrored for
        /// player-owned fighters as in PlayTakeHitVFX.
        /// </summary>
        public void PlaySootRiftVFX()
        {
            ElementParticles l_particlesPair = GetElementParticlesByElement(Element.Soot);
            
            if (l_particlesPair == null)
            {
                return;
            }

            if (m_currentFighter.OwnedByPlayer)
            {
                l_particlesPair.normalParticle.transform.parent.position = m_leftSideHitPositon.position;
                l_vfxLocalScale.x = -1f;
            }
            else
            {
                l_particlesPair.normalParticle.transform.parent.position = m_rightSideHitPositon.position;
                l_vfxLocalScale.x = 1f;
                
            }
            
            l_particlesPair.normalParticle.transform.parent.localScale = l_vfxLocalScale;

            l_particlesPair.normalParticle.gameObject.SetActive(true);
            l_particlesPair.normalParticle.Play();
        }

        /// <summary>
        /// Chains the escape VFX: entry, then p_middleAction, then exit, then p_endAction; either
        /// action may be null.
        /// </summary>
        public void PlayEscapeVFX(Action p_middleAction, Action p_endAction)
        {
            m_escapeVFX.PlayAnimations(
                ObjectAnimationBehaviour.AnimationType.ENTRY,
                () =>
                {
                    p_middleAction?.Invoke();
                    m_escapeVFX.PlayAnimations(
                        ObjectAnimationBehaviour.AnimationType.EXIT,
                        () => { p_endAction?.Invoke(); });
                });
        }
        
        public void SetLevel(int level)
        {
            m_levelTMP.text = $"{level}";
        }

        /// <summary>
        /// Updates only the two health texts, without clamping; the bar widths change only through
        /// ChangeHealth.
        /// </summary>
        public void SetMaxHealth(int maxHealth, int currentHealth)
        {
            m_outHealthTMP.text = currentHealth.ToString();
            m_healthTMP.text = $"{currentHealth} / {maxHealth}";
        }

        public void SetAttackPower(int attackPower)
        {
            m_outAttackTMP.text = attackPower.ToString("00");
        }
        
        public void ShowStatusEffects()
        {
            m_statusEffectsParent.gameObject.SetActive(true);
        }

        public void HideStatusEffects()
        {
            m_statusEffectsParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Each enable starts with both busy flags cleared and a full Reset that includes the
        /// status-effect UI.
        /// </summary>
        private void OnEnable()
        {
            m_isAnimatingXp = false;
            m_isAnimatingLevelUp = false;
            
            Reset();
        }

        /// <summary>
        /// Redraws the status icons from the fighter's complete effect list: groups with no effect
        /// in the list are hidden first, then each effect is applied. p_load treats every effect as
        /// newly applied, as a progress of 0.1 or less does, which replays the entry animations.
        /// </summary>
        public void UpdateStatusEffects(List<StatusEffectBehavior.StatusEffect> p_statusEffects, bool p_opponent, bool p_load)
        {
            // Opponent cards use a separate icon offset.
            m_statusEffectsParent.transform.localPosition = p_opponent ? m_statusEffectOpponentPosition : m_statusEffectPosition;

            if (p_statusEffects.Count == 0)
            {
                // no effect
                HideEffect(StatusEffectConfig.StatusEffectBuffType.POSITIVE);
                HideEffect(StatusEffectConfig.StatusEffectBuffType.NEGATIVE);
                HideEffect(StatusEffectConfig.StatusEffectBuffType.SOOT);
                return;
            }

            // Classifies the effects by buff type; buff types other than these three set no flag.
            l_hasNegative = l_hasPositive = l_hasSoot = false;
            
            for (int i = 0; i < p_statusEffects.Count; i++)
            {
                if (p_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.NEGATIVE)
                {
                    l_hasNegative = true;
                }
                else if (p_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.POSITIVE)
                {
                    l_hasPositive = true;
                }
                else if (p_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.SOOT)
                {
                    l_hasSoot = true;
                }
            }
            
            //Hide the types that have no effect
            if (!l_hasPositive)
            {
                HideEffect(StatusEffectConfig.StatusEffectBuffType.POSITIVE);
            }
            
            if (!l_hasNegative)
            {
                HideEffect(StatusEffectConfig.StatusEffectBuffType.NEGATIVE);   
            }
            
            if (!l_hasSoot)
            {
                HideEffect(StatusEffectConfig.StatusEffectBuffType.SOOT);
            }

            for (int i = 0; i < p_statusEffects.Count; i++)
            {
                if (p_statusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.POSITIVE)
                {
                    if (!m_positiveStatusEffectIcons.gameObject.activeInHierarchy)
                    {
                        m_positiveStatusEffectIcons.gameObject.SetActive(true);
                    }

                    // Each new positive effect overwrites the shared sprite and icon, so with
                    // several of them the last one in the list is shown.
                    if (p_statusEffects[i].Progress <= 0.1 || p_load)
                    {
                        m_positiveStatusEffectSPR.sprite =
                            GetStatusEffectSprite(p_statusEffects[i].Config.statusEffectType);
                        m_isAnimatingPositiveStatusEffect = true;

                        m_positiveStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY,
                            () =>
                            {
                                m_isAnimatingPositiveStatusEffect = false;
                            });

                        m_positiveStatusEffectIcons.SetEffect(GetStatusEffectSprite(p_statusEffects[i].Config.statusEffectType), p_statusEffects[i].Config.effectDuration, p_statusEffects[i].Progress);
                        m_positiveStatusEffectIcons.SetStatusEffectConfig(p_statusEffects[i].Config);
                    }
                }
                else
                {
                    // Non-positive effects on an unconscious fighter hide the negative group
                    // instead of showing anything.
                    if (m_currentFighter.State.HasFlag(SolbevioState.Unconscious))
                    {
                        HandleFighterDefeated();
                    }
                    else
                    {
                        // NEGATIVE
                        bool l_directSet = p_statusEffects[i].Progress <= 0.1f || p_load;

                        // Soot is recognised by its effect type, not its buff type, and uses the
                        // soot icon group; other non-positive effects use the negative group.
                        if (p_statusEffects[i].Config.statusEffectType == StatusEffectConfig.StatusEffectType.SOOT)
                        {
                            PlayStatusEffectParticle(p_statusEffects[i].Config);

                            // The soot icons are set up and the soot coroutine started only while
                            // that group is not already shown.
                            if (!m_sootsStatusEffectIcons.gameObject.activeInHierarchy)
                            {
                                m_sootsStatusEffectIcons.SetFighterData(m_currentFighter);
                                m_sootsStatusEffectIcons.SetStatusEffectConfig(p_statusEffects[i].Config);
                                m_sootsStatusEffectIcons.gameObject.SetActive(true);
                                if (gameObject.activeInHierarchy)
                                {
                                    m_sootStatusEffectCoroutine = StartCoroutine(PlaySootStatusAnimationWhenReady(p_statusEffects[i]));
                                }
                            }
                        }
                        else
                        {
                            // A new or loaded effect (l_directSet) keeps the icon hidden here and
                            // PlayNegativeStatusAnimationWhenReady reveals it later; an older
                            // effect shows the icon immediately.
                            if (!m_negativeStatusEffectIcons.gameObject.activeInHierarchy)
                            {
                                m_negativeStatusEffectIcons.SetStatusEffectConfig(p_statusEffects[i].Config);
                                if (!l_directSet)
                                {
                                    m_negativeStatusEffectIcons.gameObject.SetActive(true);   
                                }
                            }

                            // At most one deferred negative animation exists at a time, and none
                            // starts while the card is inactive, because coroutines cannot start
                            // on an inactive object.
                            if (l_directSet && m_negativeStatusEffectCoroutine == null && gameObject.activeInHierarchy)
                            {
                                m_negativeStatusEffectCoroutine = StartCoroutine(PlayNegativeStatusAnimationWhenReady(p_statusEffects[i]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides one icon group. The positive and negative groups animate out when an entry
        /// animation is their current state, with the flag set until the exit callback, and
        /// otherwise snap to their initial transforms and deactivate; the soot group is deactivated
        /// directly.
        /// </summary>
        void HideEffect(StatusEffectConfig.StatusEffectBuffType p_type)
        {
            switch (p_type)
            {
                case StatusEffectConfig.StatusEffectBuffType.POSITIVE:
                    if (m_positiveStatusEffectAnim.CurrentState == ObjectAnimationBehaviour.AnimationType.ENTRY)
                    {
                        m_isAnimatingPositiveStatusEffect = true;
                        m_positiveStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT,
                            () =>
                            {
                                m_isAnimatingPositiveStatusEffect = false;
                                m_positiveStatusEffectIcons.gameObject.SetActive(false);
                            });
                        
                        // RemoveEffect runs at once, while the deactivation waits for the exit
                        // callback.
                        m_positiveStatusEffectIcons.RemoveEffect();
                    }
                    else
                    {
                        if (m_positiveStatusEffectIcons.gameObject.activeSelf)
                        {
                            m_positiveStatusEffectAnim.SetInitialTransforms();
                            m_isAnimatingPositiveStatusEffect = false;
                            m_positiveStatusEffectIcons.gameObject.SetActive(false);
                        }   
                    }
                    break;
                case StatusEffectConfig.StatusEffectBuffType.NEGATIVE:
                    if (m_negativeStatusEffectAnim.CurrentState == ObjectAnimationBehaviour.AnimationType.ENTRY)
                    {
                        m_isAnimatingNegativeStatusEffect = true;
                        m_negativeStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT,
                            () =>
                            {
                                m_isAnimatingNegativeStatusEffect = false;
                                m_negativeStatusEffectIcons.gameObject.SetActive(false);
                            });
                        m_negativeStatusEffectIcons.RemoveEffect();
                    }
                    else
                    {
                        if (m_negativeStatusEffectIcons.gameObject.activeSelf)
                        {
                            m_negativeStatusEffectAnim.SetInitialTransforms();
                            m_isAnimatingNegativeStatusEffect = false;
                            m_negativeStatusEffectIcons.gameObject.SetActive(false);
                        }   
                    }
                    break;
                case StatusEffectConfig.StatusEffectBuffType.SOOT:
                    m_sootsStatusEffectIcons.gameObject.SetActive(false);
                    break;
            }
        }
        
        /// <summary>
        /// Defers a negative effect's entry until the arena stops animating, then shows and fills
        /// the negative icon group and plays its entry; the callback clears the flag and the
        /// coroutine reference.
        /// </summary>
        private IEnumerator PlayNegativeStatusAnimationWhenReady(StatusEffectBehavior.StatusEffect p_statusEffect)
        {
            // Waits only while IsSaveLoading.IS_GAME_LOADED is false, the fighter has an arena,
            // and that arena reports an animating card; if any of these fails, the wait ends at
            // once.
            while (!IsSaveLoading.IS_GAME_LOADED && m_currentFighter.CombatArena != null && m_currentFighter.CombatArena.IsAnySolbevioAnimating())
            {
                yield return null;
            }
            
            m_isAnimatingNegativeStatusEffect = true;
            m_negativeStatusEffectIcons.gameObject.SetActive(true);
            m_negativeStatusEffectSPR.sprite =
                GetStatusEffectSprite(p_statusEffect.Config.statusEffectType);
            m_negativeStatusEffectIcons.SetStatusEffectConfig(p_statusEffect.Config);
            m_negativeStatusEffectIcons.SetEffect(
                GetStatusEffectSprite(p_statusEffect.Config.statusEffectType),
                p_statusEffect.Config.effectDuration, p_statusEffect.Progress);
            m_negativeStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                m_isAnimatingNegativeStatusEffect = false;
                m_negativeStatusEffectCoroutine = null;
            });
        }

        /// <summary>
        /// Soot counterpart of the negative routine: it fills the soot icons but plays the shared
        /// negative entry animation and writes the negative sprite renderer.
        /// </summary>
        private IEnumerator PlaySootStatusAnimationWhenReady(Cards.StatusEffectBehavior.StatusEffect p_statusEffect)
        {
            // The first check happens a frame later, after the UpdateStatusEffects call that
            // started this routine has returned.
            yield return null;
            
            // Same gate as the negative routine, with the added condition that a negative
            // coroutine is pending; without one the routine proceeds.
            while (!IsSaveLoading.IS_GAME_LOADED && m_currentFighter.CombatArena != null && m_currentFighter.CombatArena.IsAnySolbevioAnimating() && m_negativeStatusEffectCoroutine != null)
            {
                yield return null;
            }
            
            m_negativeStatusEffectSPR.sprite =
                GetStatusEffectSprite(p_statusEffect.Config.statusEffectType);
            m_sootsStatusEffectIcons.SetEffect(
                GetStatusEffectSprite(p_statusEffect.Config.statusEffectType),
                p_statusEffect.Config.effectDuration, p_statusEffect.Progress);
            m_negativeStatusEffectAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                m_isAnimatingNegativeStatusEffect = false;
                m_sootStatusEffectCoroutine = null;
            });
        }

        /// <summary>
        /// Text and sprite lookups are delegated to the configured matcher assets.
        /// </summary>
        private StatusEffectTextsConfig.StatusEffectTextConfig GetStatusEffectTextConfig(
            StatusEffectConfig.StatusEffectType p_type)
        {
            return m_statusEffectsTextsMatcher.GetStatusEffectTextConfig(p_type);
        }

        private Sprite GetStatusEffectSprite(StatusEffectConfig.StatusEffectType p_type)
        {
            return m_statusEffectsIconMatcher.GetStatusEffectSprite(p_type);
        }

        /// <summary>
        /// Fires OnPlayParticle on every slot of the effect's type, unless that slot has
        /// sameStatusDuration and is already playing. Slots without sameStatusDuration get a new
        /// auto-stop coroutine on each call, which replaces the previous one.
        /// </summary>
        public void PlayStatusEffectParticle(StatusEffectConfig p_statusEffectType)
        {
            for (int i = 0; i < m_statusEffectParticles.Length; i++)
            {
                if (m_statusEffectParticles[i].statusEffect == p_statusEffectType.statusEffectType)
                {
                    if (!m_statusEffectParticles[i].sameStatusDuration || !m_statusEffectParticles[i].isPlaying)
                    {
                        m_statusEffectParticles[i].OnPlayParticle?.Invoke();
                        m_statusEffectParticles[i].isPlaying = true;

                        if (m_statusEffectParticles[i].statusWaitCoroutine != null)
                        {
                            StopCoroutine(m_statusEffectParticles[i].statusWaitCoroutine);
                        }
                        
                        // No auto-stop for sameStatusDuration slots or while the card is inactive;
                        // such slots stay marked as playing until a stop method runs.
                        if (gameObject.activeInHierarchy && !m_statusEffectParticles[i].sameStatusDuration)
                        {
                            m_statusEffectParticles[i].statusWaitCoroutine = StartCoroutine(WaitStatusEffectParticle(m_statusEffectParticles[i], p_statusEffectType.effectDuration));   
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks matching slots as not playing without raising OnForceStop, so the next
        /// PlayStatusEffectParticle call fires them again.
        /// </summary>
        private void ResetStatusEffectParticleState(StatusEffectConfig p_statusEffectType)
        {
            for (int i = 0; i < m_statusEffectParticles.Length; i++)
            {
                if (m_statusEffectParticles[i].statusEffect == p_statusEffectType.statusEffectType)
                {
                    m_statusEffectParticles[i].isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Force-stops every slot of the effect's type through OnForceStop and marks it not
        /// playing.
        /// </summary>
        public void StopStatusEffectParticle(StatusEffectConfig p_statusEffectType)
        {
            for (int i = 0; i < m_statusEffectParticles.Length; i++)
            {
                if (m_statusEffectParticles[i].statusEffect == p_statusEffectType.statusEffectType)
                {
                    m_statusEffectParticles[i].OnForceStop?.Invoke();
                    m_statusEffectParticles[i].isPlaying = false;
                }
            }
        }

        /// <summary>
        /// Force-stops every slot and its auto-stop coroutine; ShowOutOfCombatGraphics calls this
        /// when leaving combat.
        /// </summary>
        public void StopAllStatusEffectParticle()
        {
            for (int i = 0; i < m_statusEffectParticles.Length; i++)
            {
                m_statusEffectParticles[i].OnForceStop?.Invoke();
                m_statusEffectParticles[i].isPlaying = false;
                if (m_statusEffectParticles[i].statusWaitCoroutine != null)
                {
                    StopCoroutine(m_statusEffectParticles[i].statusWaitCoroutine);   
                }
            }
        }

        /// <summary>
        /// Auto-stop: after one frame, waits 1.5 of game time, then marks the slot as not playing
        /// and raises OnForceStop.
        /// </summary>
        private IEnumerator WaitStatusEffectParticle(StatusEffectParticle p_effectStruct, float p_duration)
        {
            yield return null;
            
            float l_elapsed = 0;
            while (l_elapsed < 1.5f)
            {
                l_elapsed += GameTime.DeltaTime;
                yield return null;
            }

            p_effectStruct.isPlaying = false;
            p_effectStruct.OnForceStop?.Invoke();
        }
        
        /// <summary>
        /// Returns the card to an Awake-like state, also turning heat off, hiding the level-up
        /// shine and unsubscribing from the bound fighter's events; m_currentFighter itself stays
        /// assigned.
        /// </summary>
        public void ResetInstance()
        {
            ChangeXp(0);
            m_unconsciousGO.SetActive(false);
            m_unconsciousAllyGO.SetActive(false);
            
            m_inCombatGO.transform.SetParent(null);
            m_shinyLevelUpSpriteRenderer.gameObject.SetActive(false);
            
            SetHeat(false);
            SetHeatProgress(0);
            
            m_xpBarEnableDisableAnimations.SetInitialTransforms();
            
            m_xpBarBgRotateAnimation.StopAllCoroutines();
            
            Show(false);
            
            // onEvolve loses every runtime listener, not only this card's; the other two events
            // lose only this card's handlers.
            if (m_currentFighter != null)
            {
                m_currentFighter.onEvolve.RemoveAllListeners();
                m_currentFighter.onDefeated.RemoveListener(HandleFighterDefeated);
                m_currentFighter.OnDamageOpponent -= PlayHitOpponent;
            }
        }

        /// <summary>
        /// Marks the card unconscious and shows the ally or the enemy overlay, chosen by the
        /// ownership captured in Initialize.
        /// </summary>
        public void SetUnconscious()
        {
            m_isUnconscious = true;
            
            if (m_ownedByPlayer)
            {
                m_unconsciousAllyGO.SetActive(true);
            }
            else
            {
                m_unconsciousGO.SetActive(true);
            }
        }

        public void PlayElementHighlightAnim()
        {
            m_elementAnimation.PlayEnteryAnimations();
        }

        /// <summary>
        /// Starts a fill from p_fromPercent: stops a running end tween, shows the XP bar if it is
        /// hidden, then starts the per-frame fill through a Timer after m_xpFillDelay. The Timer's
        /// name includes the instance ID, so each card's delay has its own name.
        /// </summary>
        private void StartXpFillSequence(float p_fromPercent)
        {
            m_xpBarPercentage = p_fromPercent;
            m_endXpFillTween?.Stop();

            if (!m_isXpBarVisible)
            {
                m_xpBarEnableDisableAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                m_isXpBarVisible = true;
            }
            new Timer(m_xpFillDelay, $"XpFillDelay{GetInstanceID()}", false, StartXpBarFill);
        }

        /// <summary>
        /// m_isXpBarVisible is cleared only in the exit callback, so a fill started during the exit
        /// does not replay the entry.
        /// </summary>
        public void HideXpBar()
        {
            if (m_isXpBarVisible)
            {
                m_xpBarEnableDisableAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT,
                    () => {
                        m_xpBarBgRotateAnimation.StopAllCoroutines();
                        m_isXpBarVisible = false;
                    });
            }
        }

        /// <summary>
        /// Resets transient visuals. With p_ignoreStatusEffect true, as
        /// WaitToNotifyAnimationsFinished passes, the status icons and their animation state are
        /// kept; with false both icon groups are hidden and their animations snapped back.
        /// </summary>
        [Button]
        public void Reset(bool p_ignoreStatusEffect = false)
        {
            // Clears the reference so AnimatingHealthShadow reads false; StopAllCoroutines in
            // OnDisable does not null it.
            m_healthShadowCoroutine = null;
            
            m_shakeCardAnimation.StopAllCoroutines();

            // Puts the card back at its parent's origin once the shake animation's coroutines have
            // stopped.
            transform.localPosition = Vector3.zero;
            
            if (!p_ignoreStatusEffect)
            {
                m_isAnimatingPositiveStatusEffect = false;
                m_isAnimatingNegativeStatusEffect = false;
                m_positiveStatusEffectIcons.gameObject.SetActive(false);
                m_negativeStatusEffectIcons.gameObject.SetActive(false);
                m_positiveStatusEffectAnim.SetInitialTransforms();
                m_negativeStatusEffectAnim.SetInitialTransforms();
                m_negativeStatusEffectAnim.OnEntryAnimationsFinished?.Invoke(true);
            }

            // The overlays, the status sprites and the ability trigger are hidden on every reset,
            // whatever p_ignoreStatusEffect is.
            m_abilitiesTriggerGO.SetActive(false);
            m_positiveStatusEffectOverlayGO.SetActive(false);
            m_negativeStatusEffectOverlayGO.SetActive(false);
            m_positiveStatusEffectSPR.gameObject.SetActive(false);
            m_negativeStatusEffectSPR.gameObject.SetActive(false);
        }
    }
}
