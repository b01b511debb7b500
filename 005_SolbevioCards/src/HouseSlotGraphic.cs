/*
 * Shows the art of the card linked into one slot of a house card and lets the player unlink it by
 * clicking. When hover is enabled and the object is active, a coroutine tests the cursor each
 * frame against the background sprite's bounds. The slot counts as hovered only when nothing is
 * being dragged or the dragged item is the house card itself. Hover changes play the entry or exit
 * animation, and a mouse click, or in gamepad mode the InputManager left-click event, calls
 * OnClick while hovered.
 */
using System.Collections;
using Solbevio.InputSystem;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solbevio.Cards
{
	public class HouseSlotGraphic : MonoBehaviour
	{
		Card m_houseParent;
		Card m_currentSolbevio;
		public bool Hovered { get; private set; }
		[Header("Components")]
		[SerializeField] SpriteRenderer m_solbevio;
		[SerializeField] SpriteRenderer m_bg;
		[SerializeField] SpriteRenderer m_cardBackground1;
		[SerializeField] SpriteRenderer m_cardBackground2;
		[SerializeField] GameObject m_solbevioElementsParent;
		[Header("Hover")]
		[SerializeField] bool m_isHoverEnabled = false;
		[SerializeField] ObjectAnimationBehaviour m_currentHoverAnimation;
		[SerializeField] ObjectAnimationBehaviour m_standardhoverAnimation;
		[SerializeField] ObjectAnimationBehaviour m_unlinkhoverAnimation;
		[SerializeField] ObjectAnimationBehaviour m_unlinkButtonAnimation;
		Coroutine m_hoverCoroutine;
		private Camera Camera => Camera.main;
		private Vector3 CursorToWorld => Camera.ScreenToWorldPoint(InputManager.CursorPosition);
		private void Start()
		{
			// Instatiate new materials to allow each slot to have their own adjustments.
			m_cardBackground1.material = new Material(m_cardBackground1.material);
			m_cardBackground2.material = new Material(m_cardBackground2.material);
		}
		protected virtual void OnEnable()
		{
			InputManager.ON_MOUSE_LEFT_CLICK.AddListener(HandleLeftClick);
			// Reset to the standard animation on every enable, so an unlink choice set by
			// SetUnlinkAnimation does not outlast a disable.
			m_currentHoverAnimation = m_standardhoverAnimation;
			SetHoverEnabled(m_isHoverEnabled);
			if (m_isHoverEnabled)
			{
				StartHoverCoroutine();
			}
		}
		protected virtual void OnDisable()
		{
			InputManager.ON_MOUSE_LEFT_CLICK.RemoveListener(HandleLeftClick);
			StopHoverCoroutine();
		}

		public void SetHoverEnabled(bool p_enabled)
		{
			m_isHoverEnabled = p_enabled;

			// A coroutine can only start on an active object. Otherwise the coroutine stops, which
			// also plays the exit animation if the slot was hovered.
			if (m_isHoverEnabled && gameObject.activeInHierarchy)
			{
				StartHoverCoroutine();
			}
			else
			{
				StopHoverCoroutine();
			}
		}

		private void StartHoverCoroutine()
		{
			// The null check keeps at most one hover coroutine running.
			if (m_hoverCoroutine == null)
			{
				m_hoverCoroutine = StartCoroutine(UpdateHover());
			}
		}

		private void StopHoverCoroutine()
		{
			if (m_hoverCoroutine != null)
			{
				StopCoroutine(m_hoverCoroutine);
				m_hoverCoroutine = null;
			}
			// Stopping while hovered still plays the exit animation and clears Hovered.
			if (Hovered)
			{
				Hovered = false;
				OnHoverExit();
			}
		}

		public void SetHouseParent(Card p_card)
		{
			m_houseParent = p_card;
		}
		public void SetSolbevio(Card p_card)
		{
			bool isCardNull = p_card == null;
			m_currentSolbevio = p_card;
			// A null card clears the sprite and hides the elements. The background textures keep
			// their last values.
			m_solbevio.sprite = isCardNull ? null : p_card.CardBehavior.Config.MainArt(CardRarity.NORMAL);
			if (!isCardNull)
			{
				m_cardBackground1.material.SetTexture("_CardTex", p_card.CardBehavior.Config.BGArtTexture);
				m_cardBackground2.material.SetTexture("_CardTex", p_card.CardBehavior.Config.BGArtTexture);
			}
			m_solbevioElementsParent.SetActive(!isCardNull);
		}

		IEnumerator UpdateHover()
		{
			while (true)
			{
				CheckMouseHover(CursorToWorld);

				// Mouse clicks are read here each frame. In gamepad mode HandleLeftClick also
				// calls OnClick.
				if (Hovered && Input.GetMouseButtonDown(0))
				{
					OnClick();
				}
				yield return null;
			}
		}
		public void HandleLeftClick()
		{
			if (InputManager.InGamepadMode && Hovered)
			{
				OnClick();
			}
		}
		private void CheckMouseHover(Vector3 mouseWorldPosition)
		{
			bool currentlyHovered = false;
			if (m_bg != null && m_bg.gameObject.activeInHierarchy)
			{
				// The cursor takes the background's centre z, so only x and y decide containment.
				mouseWorldPosition.z = m_bg.bounds.center.z;
				currentlyHovered = m_bg.bounds.Contains(mouseWorldPosition);
			}

			// While anything is held, only the house card itself keeps hover. Any other card, or a
			// held draggable with no card, clears it.
			if (Singleton<DraggableManager>.Instance.HeldDraggable != null)
			{
				if (Singleton<DraggableManager>.Instance.HeldDraggable.Card != null)
				{
					if (Singleton<DraggableManager>.Instance.HeldDraggable.Card != m_houseParent)
					{
						currentlyHovered = false;
					}
				}
				else
				{
					currentlyHovered = false;
				}
			}

			// Animations play only when the hovered state changes, not on every frame.
			if (currentlyHovered == Hovered)
			{
				return;
			}
			Hovered = currentlyHovered;

			if (Hovered)
			{
				OnHoverEnter();
			}
			else
			{
				OnHoverExit();
			}
		}

		protected virtual void OnHoverEnter()
		{
			m_currentHoverAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, null);
		}

		protected virtual void OnHoverExit()
		{
			m_currentHoverAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, null);
		}

		protected virtual void OnClick()
		{
			// Unlinking needs a linked card, and either the cursor must be off the UI or the
			// inspect-card UI must be open.
			if (m_currentSolbevio != null && (!Singleton<UIManager>.Instance.IsCursorOverUI || Singleton<UIManager>.Instance.InspectCardUI.IsActive))
			{
				m_unlinkButtonAnimation.SetInitialTransforms();
				m_currentSolbevio.TryUnlinkFromHouse();
			}
		}

		/// <summary>
		/// Takes effect at the next hover enter or exit. OnEnable resets it to the standard
		/// animation.
		/// </summary>
		internal void SetUnlinkAnimation(bool p_state)
		{
			if (p_state)
			{
				m_currentHoverAnimation = m_unlinkhoverAnimation;
			}
			else
			{
				m_currentHoverAnimation = m_standardhoverAnimation;
			}
		}
	}
}
