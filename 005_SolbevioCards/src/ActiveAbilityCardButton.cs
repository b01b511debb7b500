/*
 * A card button for one active ability that runs its own cooldown fill animation, separate from
 * AbilityCooldownManager. While enabled it listens for left clicks and acts only when it is
 * hovered and m_canClick is set. A click locks the button, restarts the fill from empty and raises
 * OnClick with the config. When re-enabled it asks AbilityCooldownManager for the time left and
 * resumes the fill. SetCanClick keeps the play-image animation, the background colour and the
 * click flag in step.
 */
using LZTween;
using NaughtyAttributes;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using UnityEngine;

namespace Solbevio.Cards
{
	public class ActiveAbilityCardButton : StatusEffectIcon
	{
		[SerializeField, ReadOnly]
		private bool m_canClick = true;

		[SerializeField]
		private SpriteRenderer m_button;
		[SerializeField]
		private SpriteRenderer m_playIMG;
		[SerializeField]
		private SpriteRenderer m_abilityIcon;

		public AbilitySlot slot;

		public Action<ActiveAbilityConfig> OnClick;
		public Action OnHover;
		public Action OnUnhover;

		/// <summary>
		/// Handle to the running fill coroutine; it is stopped before any restart so only one
		/// drives the fill material.
		/// </summary>
		private Coroutine m_cooldown;

		[SerializeField]
		private ObjectAnimationBehaviour m_appearPlayIMG;
		[SerializeField]
		private ObjectAnimationBehaviour m_hoverAnim;
		[SerializeField]
		private ObjectAnimationBehaviour m_clickAnim;

		[Header("BG Colors")]
		[SerializeField]
		private Color m_disableColor;
		[SerializeField]
		private Color m_activeColor;
		[SerializeField]
		private Color m_passiveColor;

		/// <summary>
		/// Decides whether the button becomes clickable when the fill finishes, so enemy buttons
		/// stay locked.
		/// </summary>
		private bool m_playerFighter;

		[field: SerializeField, ReadOnly]
		public ActiveAbilityConfig AbilityConfig { get; private set; }

		[field: SerializeField, ReadOnly]
		public Ability ButtonAbility { get; private set; }

		protected override void OnEnable()
		{
			base.OnEnable();

			InputManager.ON_MOUSE_LEFT_CLICK.AddListener(CheckClick);

			if (ButtonAbility != null && AbilityCooldownManager.Instance != null)
			{
				// OnDisable stops the fill coroutine, so this resumes it from the manager's
				// remaining time.
				Setup(AbilityCooldownManager.Instance.GetCooldownTime(ButtonAbility), m_playerFighter);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			InputManager.ON_MOUSE_LEFT_CLICK.RemoveListener(CheckClick);

			if (m_cooldown != null)
			{
				StopCoroutine(m_cooldown);
				m_cooldown = null;
			}
		}

		protected override void OnHoverEnter()
		{
			m_onHoverEnter?.Invoke();

			m_hoverAnim.PlayEnteryAnimations();
			// The hint gets a delegate rather than a number, so it can poll the live remaining
			// cooldown while shown.
			Singleton<Solbevio.UI.UIManager>.Instance.HoverHint.ShowAbilityHint(this.AbilityConfig, this.ButtonAbility != null ? new Func<float>(() => { return AbilityCooldownManager.Instance.GetCooldownTime(ButtonAbility); }) : null);
			OnHover?.Invoke();
		}

		protected override void OnHoverExit()
		{
			m_onHoverExit?.Invoke();

			m_hoverAnim.PlayLeaveAnimations();
			Singleton<Solbevio.UI.UIManager>.Instance.HoverHint.HideWindow(null);
			OnUnhover?.Invoke();
		}

		/// <summary>
		/// A positive remaining time locks the button and restarts the fill partway; zero or less
		/// unlocks it (player only) and shows a full fill.
		/// </summary>
		public void Setup(float p_remainingTime, bool p_playerSolbevio)
		{
			m_playerFighter = p_playerSolbevio;

			if (p_remainingTime > 0)
			{
				SetCanClick(false);

				if (m_cooldown != null)
				{
					StopCoroutine(m_cooldown);
					m_cooldown = null;
				}

				m_cooldown = StartCoroutine(UpdateCooldown(p_remainingTime));
			}
			else
			{
				SetCanClick(m_playerFighter);
				m_fillSprite.material.SetFloat(s_progress, 1);
			}
		}

		private void CheckClick()
		{
			if (this.m_canClick && Hovered)
			{
				DoClick();
			}
		}

		private void DoClick()
		{
			if (ButtonAbility == null)
				return;

			SetCanClick(false);

			if (m_cooldown != null)
			{
				StopCoroutine(m_cooldown);
				m_cooldown = null;
			}

			// An argument of 0 means a full cooldown from an empty fill.
			m_cooldown = StartCoroutine(UpdateCooldown(0));

			OnClick?.Invoke(AbilityConfig);

			m_clickAnim.PlayEnteryAnimations();
		}

		/// <summary>
		/// For non-player use: raises OnClick and restarts the fill with no hover or m_canClick
		/// check.
		/// </summary>
		public void EnemyClicked()
		{
			OnClick?.Invoke(AbilityConfig);

			m_cooldown = StartCoroutine(UpdateCooldown(0));

			m_clickAnim.PlayEnteryAnimations();
		}

		private IEnumerator UpdateCooldown(float p_remainingTime = 0)
		{
			// Elapsed time starts at cooldownTime minus the time left, or at 0 when the time left
			// is about 0. For example, cooldownTime 8 with 3 left starts at 5, so the fill rises
			// from 5/8 to 1.
			float remainingCooldown = AbilityConfig.cooldownTime - (Mathf.Approximately(p_remainingTime, 0) ? AbilityConfig.cooldownTime : p_remainingTime);

			while (remainingCooldown < AbilityConfig.cooldownTime)
			{
				remainingCooldown += GameTime.DeltaTime;

				// Stops the fill at once, leaving the button locked, when the ability has been
				// cleared.
				if (this.ButtonAbility == null)
				{
					yield break;
				}

				m_fillSprite.material.SetFloat(s_progress, remainingCooldown / AbilityConfig.cooldownTime);

				yield return null;
			}

			SetCanClick(m_playerFighter);

			m_cooldown = null;
		}

		private void SetCanClick(bool p_state)
		{
			// Halts any running enter or leave animation so the two never overlap.
			if (m_appearPlayIMG.Animating)
				m_appearPlayIMG.StopAllCoroutines();

			if (p_state)
				m_appearPlayIMG.PlayEnteryAnimations();
			else
				m_appearPlayIMG.PlayLeaveAnimations();

			m_button.color = p_state ? m_activeColor : m_disableColor;
			m_canClick = p_state;
		}

		public void SetAbility(Ability p_ability)
		{
			// A null ability or a null config leaves the current ability and config unchanged.
			if (p_ability == null || p_ability.ability == null)
				return;

			ButtonAbility = p_ability;
			// An explicit cast, so a config that is not an ActiveAbilityConfig throws here.
			AbilityConfig = (ActiveAbilityConfig)p_ability.ability;

			if (AbilityConfig == null)
			{
				m_button.color = m_activeColor;
				SetEffect(null, 0, 0);
				return;
			}

			SetEffect(this.AbilityConfig.icon, AbilityConfig.cooldownTime, 0);
		}
	}
}
