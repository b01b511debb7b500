/*
 * Shows a status effect icon whose fill material counts down over the effect's duration, and shows
 * a hover hint while the cursor is over it. SetEffect stores the duration and elapsed time, writes
 * the starting progress, replays the appear animation and restarts the fill coroutine.
 * UpdateProgress then adds game delta time each frame until the time runs out, playing the leave
 * animation when an appear effect exists. While enabled, UpdateHover polls the cursor every frame
 * and raises enter and exit only when the hover state changes. The hint reads the data passed to
 * SetStatusEffectConfig and SetFighterData.
 */
using NaughtyAttributes;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Solbevio.Combat;


namespace Solbevio
{
    public class StatusEffectIcon : MonoBehaviour
    {
        [Header("Hover")]
        [SerializeField] protected SpriteRenderer m_hoverTarget;
        [SerializeField] protected UnityEvent m_onHoverEnter;
        [SerializeField] protected UnityEvent m_onHoverExit;

        /// <summary>
        /// Holds the last polled state, so enter and exit fire once per change rather than every
        /// frame.
        /// </summary>
        [field: SerializeField, ReadOnly] public bool Hovered { get; private set; } = false;

        [Header("Visuals")]
        [SerializeField] private SpriteRenderer m_iconSprite;
        [SerializeField] protected SpriteRenderer m_fillSprite = default;
        [SerializeField] private ObjectAnimationBehaviour m_appearEffect = default;

        //The time of the object taht is the combatAppliedStatusEffect
        private float m_time = 0f;
        /// <summary>
        /// Elapsed seconds out of m_time; the shader gets 1 - m_currentTime / m_time, so 2 of 8
        /// seconds gives 0.75.
        /// </summary>
        private float m_currentTime = 0f;
        /// <summary>
        /// Added to the summed modifier health when the hint is shown.
        /// </summary>
        private float m_baseValue = 0f;

        public Bounds HighlightBounds => m_hoverTarget != null ? m_hoverTarget.bounds : default;

        /// <summary>
        /// Looked up through Camera.main on each access.
        /// </summary>
        private Camera Camera => Camera.main;
        private Coroutine m_fillCoroutine = null;
        private Coroutine m_hoverCoroutine = null;

        /// <summary>
        /// The z of this point is overwritten in CheckMouseHover before the bounds test.
        /// </summary>
        private Vector3 CursorToWorld => Camera.ScreenToWorldPoint(InputManager.CursorPosition);
        /// <summary>
        /// Resolved once and shared by all instances, so SetFloat avoids a string lookup each
        /// frame.
        /// </summary>
        static protected readonly int s_progress = Shader.PropertyToID("_Progress");

        [Header("Config")]
        [SerializeField] private StatusEffectConfig m_statusEffectConfig = default;
        private Fighter m_fighter = null;

        /// <summary>
        /// Stops both the fill and hover loops; Hovered is reset directly, so m_onHoverExit is not
        /// raised here.
        /// </summary>
        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            Hovered = false;
        }

        /// <summary>
        /// m_currentTime is kept while disabled, so re-enabling resumes the fill from where it
        /// stopped.
        /// </summary>
        protected virtual void OnEnable()
        {
            StartFill();
            m_hoverCoroutine = StartCoroutine(UpdateHover());
        }

        /// <summary>
        /// Stopping the old coroutine first keeps a single fill loop running. A time of zero or
        /// less never starts one, and an inactive object is skipped because Unity cannot start
        /// coroutines on it; OnEnable calls this again later.
        /// </summary>
        private void StartFill()
        {
            if (m_fillCoroutine != null)
                StopCoroutine(m_fillCoroutine);

            if (m_time > 0f)
            {
                if (gameObject.activeInHierarchy == true)
                {
                    m_fillCoroutine = StartCoroutine(UpdateProgress());
                }
            }
        }

        public void SetFighterData(Fighter p_fighter)
        {
            m_fighter = p_fighter;
        }

        public void SetStatusEffectConfig(StatusEffectConfig p_statusEffect, float p_baseValue = 0f)
        {
            m_statusEffectConfig = p_statusEffect;
            m_baseValue = p_baseValue;
        }

        /// <summary>
        /// p_progress is elapsed seconds, not a fraction: SetEffect(sprite, 8, 2) shows 0.75 and 6
        /// seconds left. With the default time of 0 no fill loop starts.
        /// </summary>
        public void SetEffect(Sprite p_sprite = null, float p_time = 0f, float p_progress = 0f)
        {
            m_time = p_time;
            m_currentTime = p_progress;

            if (m_iconSprite != null)
            {
                m_iconSprite.sprite = p_sprite;
            }

            if (m_fillSprite != null)
            {
                m_fillSprite.material.SetFloat(s_progress, 1f - (m_currentTime / m_time));
            }

            //In case the appear coroutine is already running but it needs to restart again, it stops it with StopAllCoroutines() then plays it again 
            if (m_appearEffect != null && m_appearEffect.Animating)
            {
                m_appearEffect.StopAllCoroutines();
            }

            if (m_appearEffect != null)
            {
                m_appearEffect.PlayEnteryAnimations();
            }

            StartFill();
        }

        /// <summary>
        /// m_time is left unchanged, so a later OnEnable starts the fill loop again.
        /// </summary>
        public void RemoveEffect()
        {
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
            }

            if (m_appearEffect != null && m_appearEffect.Animating)
            {
                m_appearEffect.StopAllCoroutines();
            }

            if (m_appearEffect != null)
            {
                m_appearEffect.PlayLeaveAnimations();
            }
        }

        /// <summary>
        /// Only when this icon's effect is negative, the health of every negative effect on the
        /// fighter that has a modifier entry under STATUS_EFFECT_ID plus its ModifierKey is summed.
        /// With a base of 5 and entries of 3 and 2, the hint gets 10 and a remaining time of m_time
        /// - m_currentTime.
        /// </summary>
        protected virtual void OnHoverEnter()
        {
            m_onHoverEnter?.Invoke();
            float damage = 0;

            if (m_fighter != null && m_fighter.StatusEffectBehaviour != null)
            {
                if (m_statusEffectConfig.buffType == StatusEffectConfig.StatusEffectBuffType.NEGATIVE)
                {
                    for (int i = 0; i < m_fighter.StatusEffectBehaviour.GetStatusEffects.Count; i++)
                    {
                        if (m_fighter.StatusEffectBehaviour.GetStatusEffects[i].Config.buffType == StatusEffectConfig.StatusEffectBuffType.NEGATIVE
                            && m_fighter.AttributesModifier.GetAttributesModifiers.ContainsKey(Cards.StatusEffectBehavior.STATUS_EFFECT_ID + m_fighter.ModifierKey(m_fighter.StatusEffectBehaviour.GetStatusEffects[i].GetID)))
                        {
                            damage += m_fighter.AttributesModifier.GetAttributesModifiers[Cards.StatusEffectBehavior.STATUS_EFFECT_ID + m_fighter.ModifierKey(m_fighter.StatusEffectBehaviour.GetStatusEffects[i].GetID)].health;
                        }
                    }
                }
            }
            
            Singleton<UIManager>.Instance.HoverHint.ShowStatusEffectHint(m_statusEffectConfig, m_baseValue + damage, m_time - m_currentTime);
        }

        protected virtual void OnHoverExit()
        {
            m_onHoverExit?.Invoke();
            Singleton<UIManager>.Instance.HoverHint.HideWindow(null);
        }
        
        private IEnumerator UpdateHover()
        {
            while (true)
            {
                CheckMouseHover(CursorToWorld);
                yield return null;
            }
        }

        /// <summary>
        /// Each branch below uses the same pattern: change Hovered, then raise the matching
        /// callback only on a real transition.
        /// </summary>
        private void CheckMouseHover(Vector3 p_mouse)
        {
            //If the pause menu is active then the hover state is false and hide the hint
            if (Singleton<UIManager>.Instance.PauseUI.IsActive == true)
            {
                if (Hovered == true)
                {
                    Hovered = false;
                    OnHoverExit();
                }

                return;
            }

            //If the hover target or the game object is not active then return the hover state as false
            if (m_hoverTarget == null || m_hoverTarget.gameObject.activeInHierarchy == false)
            {
                if (Hovered == true)
                {
                    Hovered = false;
                    OnHoverExit();
                }

                return;
            }

            // Flattening z onto the bounds turns the 3D containment test into an x/y test,
            // whatever depth the camera gives.
            p_mouse.z = m_hoverTarget.bounds.min.z;

            if (m_hoverTarget.bounds.Contains(p_mouse) == true)
            {
                if (Hovered == false)
                {
                    Hovered = true;
                    OnHoverEnter();
                }
            }
            else
            {
                if (Hovered == true)
                {
                    Hovered = false;
                    OnHoverExit();
                }
            }
        }
        
        /// <summary>
        /// Runs once per frame on game delta time. With an appear effect, the leave animation waits
        /// until the effect stops animating, and the elapsed time keeps growing meanwhile.
        /// </summary>
        private IEnumerator UpdateProgress()
        {
            while (true)
            {
                m_currentTime += GameTime.DeltaTime;

                if (m_fillSprite != null)
                    m_fillSprite.material.SetFloat(s_progress, 1f - (m_currentTime / m_time));

                // Without an appear effect the loop ends once the time has run out.
                if (m_appearEffect == null && (m_currentTime / m_time) >= 1f)
                {
                    yield break;
                }

                if ((m_currentTime / m_time) >= 1f && m_appearEffect.Animating == false)
                {
                    m_appearEffect.PlayLeaveAnimations();
                    break;
                }

                yield return null;
            }
        }

        [SerializeField] private bool m_debug = false;

        [SerializeField, ShowIf("m_debug")] private float m_debugTime = 0f;

        /// <summary>
        /// Replays the current sprite for m_debugTime seconds, starting from zero elapsed.
        /// </summary>
        [Button, ShowIf("m_debug")]
        private void DebugSetEffect()
        {
            SetEffect(m_iconSprite.sprite, m_debugTime, 0);
        }
    }
}
