/*
 * Shows up to two active-ability buttons beside a fighter's card and slides them in or out as the
 * fighter's AbilityBehaviour reports equips, unequips, enemy use and graphics refreshes. At combat
 * start and end it moves itself between the combat parent and the card parent, and m_isInCombat
 * picks each button's resting position. UpdateGraphics decides visibility: a button shows when its
 * config passes CanDoEffect and the card is not stacked outside combat. Button clicks go back to
 * AbilityBehaviour.UseActiveAbility. All subscriptions are made in OnEnable and removed in
 * OnDisable.
 */
using LZTween;
using NaughtyAttributes;
using Solbevio.Combat;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.Cards
{
	public class ActiveAbilityGraphicsManager : MonoBehaviour
	{
		[FormerlySerializedAs("_normalLayer")]
		[SerializeField]
		private string m_normalLayer;

		[SerializeField]
		private AbilityBehaviour m_abilityBehaviour;

		[SerializeField]
		private Stackable m_stackable;

		[SerializeField]
		private ActiveAbilityCardButton m_button1;
		[SerializeField]
		private ActiveAbilityCardButton m_button2;

		[SerializeField]
		private Transform m_combatParent;
		[SerializeField]
		private Transform m_cardParent;

		[SerializeField]
		private float m_appearDuration = 0.3f;
		[SerializeField]
		private AnimationCurve m_appearCurve;

		[SerializeField]
		private Vector2 m_parentDefaultPosition;
		[SerializeField]
		private Vector2 m_childEnabledDefaultPosition;
		[SerializeField]
		private Vector2 m_childInCombatPosition;
		[SerializeField]
		private Vector2 m_childHidePosition;

		[SerializeField]
		private WorldLayout m_worldLayout;

		private Vector3 l_startingPos;
		private Vector3 l_combatStartPos;

		private bool m_isInCombat;

		/// <summary>
		/// Target visibility of each button, set at the start of AppearAnim rather than the end, so
		/// repeated refreshes during an animation do not start it again.
		/// </summary>
		[ReadOnly]
		private bool m_showingAbility1, m_showingAbility2;

		private void Start()
		{
			this.m_isInCombat = false;
		}

		private void OnEnable()
		{
			// Every enable starts with both buttons hidden; a later UpdateGraphics brings them
			// back.
			m_button1.gameObject.SetActive(false);
			m_button2.gameObject.SetActive(false);

			m_showingAbility1 = false;
			m_showingAbility2 = false;

			m_abilityBehaviour.OnEquipAbility += this.OnEquipAbility;
			m_abilityBehaviour.OnUnequipAbility += this.OnUnequipAbility;
			m_abilityBehaviour.OnEnemyUseAbility += this.OnEnemyUseAbility;
			m_abilityBehaviour.OnUpdateGraphics += this.UpdateGraphics;

			l_startingPos = m_abilityBehaviour.Fighter.transform.localPosition;
			m_abilityBehaviour.Fighter.onStartCombat.AddListener(this.OnStartCombat);
			m_abilityBehaviour.Fighter.onEndCombat.AddListener(this.OnEndCombat);

			m_button1.OnClick += this.UseAbility1;
			m_button2.OnClick += this.UseAbility2;
		}

		private void OnDisable()
		{
			m_abilityBehaviour.OnEquipAbility -= this.OnEquipAbility;
			m_abilityBehaviour.OnUnequipAbility -= this.OnUnequipAbility;
			m_abilityBehaviour.OnEnemyUseAbility -= this.OnEnemyUseAbility;
			m_abilityBehaviour.OnUpdateGraphics -= this.UpdateGraphics;

			m_abilityBehaviour.Fighter.onStartCombat.RemoveListener(this.OnStartCombat);
			m_abilityBehaviour.Fighter.onEndCombat.RemoveListener(this.OnEndCombat);

			m_button1.OnClick -= this.UseAbility1;
			m_button2.OnClick -= this.UseAbility2;

			StopAllCoroutines();
		}

		/// <summary>
		/// Recurses through all descendants, so the whole button hierarchy ends up on one layer.
		/// </summary>
		private void SetObjectAndChildLayer(Transform p_object, string p_layer)
		{
			p_object.gameObject.layer = LayerMask.NameToLayer(p_layer);

			for (int i = 0; i < p_object.childCount; ++i)
				SetObjectAndChildLayer(p_object.GetChild(i), p_layer);
		}

		private void OnStartCombat(Fighter p_fighter)
		{
			// Runs on m_abilityBehaviour, so StopAllCoroutines in this OnDisable does not stop it;
			// it refreshes once the game is loaded, this object is active and the combat flag is
			// set.
			m_abilityBehaviour.StartCoroutine(this.WaitCombatToUpdateGraphics());

			this.transform.parent = m_combatParent;
			SetObjectAndChildLayer(this.transform, m_normalLayer);

			this.transform.localPosition = m_parentDefaultPosition;
			this.transform.localScale = Vector3.one;
			this.transform.localEulerAngles = Vector3.zero;

			this.m_isInCombat = true;

			// Buttons snap to their positions here without animating, keeping their current
			// visibility.
			m_button1.transform.localPosition = m_showingAbility1 ? m_childInCombatPosition : m_childHidePosition;
			m_button2.transform.localPosition = m_showingAbility2 ? m_childInCombatPosition : m_childHidePosition;
		}

		private void OnEndCombat()
		{
			this.transform.parent = m_cardParent;

			this.transform.localPosition = m_parentDefaultPosition;
			this.transform.localScale = Vector3.one;
			this.transform.localEulerAngles = Vector3.zero;

			this.m_isInCombat = false;

			m_button1.transform.localPosition = m_showingAbility1 ? m_childEnabledDefaultPosition : m_childHidePosition;
			m_button2.transform.localPosition = m_showingAbility2 ? m_childEnabledDefaultPosition : m_childHidePosition;

			// Leaving combat can turn on stack mode, so visibility is checked again.
			UpdateGraphics();
		}

		private IEnumerator WaitCombatToUpdateGraphics()
		{
			while(!IsSaveLoading.IS_GAME_LOADED || !this.gameObject.activeInHierarchy || !this.m_isInCombat)
			{
				yield return null;
			}

			UpdateGraphics();
		}

		private Vector3 l_initialPosition;

		/// <summary>
		/// Sets the slot's flag and activates the button before animating, so later checks already
		/// see the new state. The layout is reorganized before and after. LerpUnclamped lets the
		/// curve overshoot the end point. The button snaps to its exact final position, any button
		/// whose flag is false is deactivated, and then the callback runs.
		/// </summary>
		private IEnumerator AppearAnim(bool p_appear, AbilitySlot p_slot, System.Action p_action = null)
		{
			if (p_slot == AbilitySlot.ACTIVE_1)
			{
				m_showingAbility1 = p_appear;

				if (p_appear)
					m_button1.gameObject.SetActive(true);
			}
			else
			{
				m_showingAbility2 = p_appear;

				if (p_appear)
					m_button2.gameObject.SetActive(true);
			}

			m_worldLayout.Reorganize();

			l_initialPosition = p_slot == AbilitySlot.ACTIVE_1 ? m_button1.transform.localPosition : m_button2.transform.localPosition;

			// Uses Time.deltaTime, so the slide runs on Unity time, unlike the cooldowns, which
			// use GameTime.DeltaTime.
			for (float i = 0; i < m_appearDuration; i += Time.deltaTime)
			{
				if (p_slot == AbilitySlot.ACTIVE_1)
					m_button1.transform.localPosition = Vector3.LerpUnclamped(l_initialPosition, p_appear ? (m_isInCombat ? m_childInCombatPosition : m_childEnabledDefaultPosition) : m_childHidePosition, m_appearCurve.Evaluate(i / m_appearDuration));
				else
					m_button2.transform.localPosition = Vector3.LerpUnclamped(l_initialPosition, p_appear ? (m_isInCombat ? m_childInCombatPosition : m_childEnabledDefaultPosition) : m_childHidePosition, m_appearCurve.Evaluate(i / m_appearDuration));

				yield return null;
			}

			if (p_slot == AbilitySlot.ACTIVE_1)
				m_button1.transform.localPosition = p_appear ? (m_isInCombat ? m_childInCombatPosition : m_childEnabledDefaultPosition) : m_childHidePosition;
			else
				m_button2.transform.localPosition = p_appear ? (m_isInCombat ? m_childInCombatPosition : m_childEnabledDefaultPosition) : m_childHidePosition;

			m_worldLayout.Reorganize();

			// Checks both slots, not only the animated one.
			if (m_showingAbility1 == false)
				m_button1.gameObject.SetActive(false);

			if (m_showingAbility2 == false)
				m_button2.gameObject.SetActive(false);

			p_action?.Invoke();
		}

		/// <summary>
		/// Starts an animation only when the requested state differs from the slot's current flag;
		/// otherwise it does nothing.
		/// </summary>
		private void CheckToAppearAbilities(bool p_appear, AbilitySlot p_slot, System.Action p_action = null)
		{
			if (p_appear)
			{
				if (!m_showingAbility1 && p_slot == AbilitySlot.ACTIVE_1)
				{
					StartCoroutine(AppearAnim(true, p_slot, p_action));
				}

				if (!m_showingAbility2 && p_slot == AbilitySlot.ACTIVE_2)
				{
					StartCoroutine(AppearAnim(true, p_slot, p_action));
				}
			}
			else
			{
				if (m_showingAbility1 && p_slot == AbilitySlot.ACTIVE_1)
				{
					StartCoroutine(AppearAnim(false, p_slot, p_action));
				}

				if (m_showingAbility2 && p_slot == AbilitySlot.ACTIVE_2)
				{
					StartCoroutine(AppearAnim(false, p_slot, p_action));
				}
			}
		}

		private void UpdateGraphics()
		{
			if(!this.gameObject.activeInHierarchy)
			{
				return;
			}

			// Stack mode applies only outside combat, when the stackable has a child; it hides
			// both buttons.
			bool l_stackMode = !m_isInCombat && m_stackable != null && m_stackable.Child != null;

			if (!m_showingAbility1 && m_abilityBehaviour.CanDoEffect(m_button1.AbilityConfig) && !l_stackMode)
			{
				CheckToAppearAbilities(true, AbilitySlot.ACTIVE_1);

				// Runs right after the appear animation starts, so the button's fill and click
				// state match the manager's remaining cooldown.
				m_button1.Setup(AbilityCooldownManager.Instance.GetCooldownTime(this.m_button1.ButtonAbility), m_abilityBehaviour.Fighter.OwnedByPlayer);
			}
			else if (m_showingAbility1 && !m_abilityBehaviour.CanDoEffect(m_button1.AbilityConfig) || l_stackMode)
				CheckToAppearAbilities(false, AbilitySlot.ACTIVE_1);

			if (!m_showingAbility2 && m_abilityBehaviour.CanDoEffect(m_button2.AbilityConfig) && !l_stackMode)
			{
				CheckToAppearAbilities(true, AbilitySlot.ACTIVE_2);

				m_button2.Setup(AbilityCooldownManager.Instance.GetCooldownTime(this.m_button2.ButtonAbility), m_abilityBehaviour.Fighter.OwnedByPlayer);
			}
			else if (m_showingAbility2 && !m_abilityBehaviour.CanDoEffect(m_button2.AbilityConfig) || l_stackMode)
				CheckToAppearAbilities(false, AbilitySlot.ACTIVE_2);
		}

		/// <summary>
		/// Both slots pass the config they received straight to UseActiveAbility.
		/// </summary>
		private void UseAbility1(ActiveAbilityConfig p_abilityConfig)
		{
			m_abilityBehaviour.UseActiveAbility(p_abilityConfig);
		}

		private void UseAbility2(ActiveAbilityConfig p_abilityConfig)
		{
			m_abilityBehaviour.UseActiveAbility(p_abilityConfig);
		}

		private void OnEquipAbility(Ability p_ability, AbilitySlot p_slot, bool p_ownedByPlayer, bool p_fromLoad)
		{
			if (p_slot == AbilitySlot.ACTIVE_1)
				m_button1.SetAbility(p_ability);
			else if (p_slot == AbilitySlot.ACTIVE_2)
				m_button2.SetAbility(p_ability);

			// Equips made during loading skip the refresh; a later UpdateGraphics, such as the one
			// after combat starts, covers them.
			if (!p_fromLoad)
				UpdateGraphics();
		}

		private void OnUnequipAbility(Ability p_ability, AbilitySlot p_slot, bool p_ownedByPlayer)
		{
			// Unequips for non-player fighters change no buttons.
			if (!p_ownedByPlayer)
				return;

			if (p_slot == AbilitySlot.ACTIVE_1)
				m_button1.SetAbility(null);
			else if (p_slot == AbilitySlot.ACTIVE_2)
				m_button2.SetAbility(null);

			UpdateGraphics();
		}

		private void OnEnemyUseAbility(Ability p_ability)
		{
			// Matches by config, and slot 1 is checked first, so if both buttons hold the same
			// config only button 1 reacts.
			if (m_button1.gameObject.activeInHierarchy && m_button1.AbilityConfig == p_ability.ability)
			{
				m_button1.EnemyClicked();
				return;
			}

			if (m_button2.gameObject.activeInHierarchy && m_button2.AbilityConfig == p_ability.ability)
			{
				m_button2.EnemyClicked();
				return;
			}
		}
	}
}
