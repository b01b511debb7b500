/*
 * Ties a set of team cards to a house card, up to the slot count in the house card's config.
 * Initialize and ResetInstance raise static events that let a listener register or drop the house,
 * and Populate and RemoveFromHouse raise onPopulate and onVacate for each card. LinkTo hooks the
 * house card's drag events, so hovering over or moving it draws lines from the house to each
 * owner, and unhovering or releasing it hides them. Both actions also pass along to other house
 * cards stacked under it.
 */
using System;
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Cards
{
	public class TeamMemberHouse : MonoBehaviour, IInstance
	{
		[Header("Reference")]
		[SerializeField] private List<LineRenderer> m_linkLines;
		private List<Card> m_owners = new List<Card>();
		private Card m_house;
		/// <summary>
		/// Slot whose line alone is drawn; -1 draws one line per owner.
		/// </summary>
		private int m_overrideSlot = -1;
		private List<Stackable> l_stackables = new List<Stackable>();
		public Card House => m_house;
		public List<Card> Owners => m_owners;

		/// <summary>
		/// Id of this house in the team.
		/// </summary>
		public int ID { get; set; }

		public static event Action<TeamMemberHouse> s_newHouseCreated = (a) => { };

		public static event Action<TeamMemberHouse> s_houseRemoved = (a) => { };
		/// <summary>
		/// Zero before LinkTo or after Unlink, so HasAvailableSlot is false and Populate does
		/// nothing.
		/// </summary>
		private int MaxSlots => m_house!=null?m_house.CardBehavior.Config.HouseSlotsAmount:0;

		[HideInInspector] public UnityEvent<Card> onPopulate;
		[HideInInspector] public UnityEvent<Card> onVacate;

		/// <summary>
		/// Must be called for a listener on s_newHouseCreated to register this house.
		/// </summary>
		public void Initialize()
		{
			s_newHouseCreated?.Invoke(this);
		}
		
		public void LinkTo(Card p_card)
		{
			m_house = p_card;
			m_house.Draggable.onHover.AddListener(ShowLink);
			m_house.Draggable.onMove.AddListener(ShowLink);
			m_house.Draggable.onUnhover.AddListener(HideLink);
			m_house.Draggable.onRelease.AddListener(HideLinkListener);
			transform.SetParent(p_card.transform);
			transform.localPosition = Vector3.zero;
			p_card.HouseComponent = this;
			UpdateGraphics();
		}

		public void Unlink()
		{
			// Unity's overloaded comparison makes a destroyed component equal null, so a destroyed
			// house skips the teardown.
			if (this != null)
			{
				HideLink();
				m_house.Draggable.onHover.RemoveListener(ShowLink);
				m_house.Draggable.onMove.RemoveListener(ShowLink);
				m_house.Draggable.onUnhover.RemoveListener(HideLink);
				m_house.Draggable.onRelease.RemoveListener(HideLinkListener);
				transform.SetParent(null);
				m_house.HouseComponent = null;
				m_house = null;
			}
		}

		  public bool IsAnyOwnerInStackOf(Card p_card)
	        {
	            for (int i = 0; i < m_owners.Count; i++)
	            {
	                if (m_owners[i].IsInStackOf(p_card))
	                {
	                    return true;
	                }
	            }
	            return false;
	        }
		
		/// <summary>
		/// Occupies the house with the Solbevio
		/// </summary>
		/// <param name="p_card"></param>
		public void Populate(Card p_card)
		{
			if (!HasAvailableSlot())
			{
				return;
			}
			p_card.Fighter.onEndEvolve.AddListener(UpdateGraphics);
			m_owners.Add(p_card);
			p_card.SetOwnedHouse(this);
			m_house.Graphics.SetAsOccupiedHouse(true);
			onPopulate?.Invoke(p_card);
			UpdateGraphics();
		}

		private void UpdateGraphics()
		{
			if (m_house == null)
			{
				return;
			}
			m_house.Graphics.SetAsOccupiedHouse(m_owners.Count>0);
			// Clears every slot graphic first, then fills slot i with owner i, so removals shift
			// later owners down one slot.
			for (int i = 0; i < m_house.Graphics.HouseSlotGraphics.Count; i++)
			{
				m_house.Graphics.HouseSlotGraphics[i].SetSolbevio(null);
			}
			for (int i = 0; i < m_owners.Count; i++)
			{
				if (m_house.Graphics.HouseSlotGraphics[i]!=null)
				{
					m_house.Graphics.HouseSlotGraphics[i].SetSolbevio(m_owners[i]);
				}
			}
		}

		/// <summary>
		/// Indicates there is still an available slots
		/// </summary>
		/// <returns></returns>
		public bool HasAvailableSlot()
		{
			return m_owners.Count < MaxSlots;
		}

		/// <summary>
		/// Needs at least one owner, because index ^1 on an empty list throws.
		/// </summary>
		public void RemoveLastFromHouse()
		{
			RemoveFromHouse(m_owners[^1]);
			UpdateGraphics();
		}

		/// <summary>
		/// Removed the Solbevio from house by index. Solbevios are ordered based on how they've been added
		/// </summary>
		/// <param name="p_index"></param>
		public void RemoveFromHouse(int p_index)
		{
			RemoveFromHouse(m_owners[p_index]);
		}

		/// <summary>
		/// Removes a certain Solbevio from their house
		/// </summary>
		/// <param name="p_card"></param>
		public void RemoveFromHouse(Card p_card)
		{
			// A card that is not an owner only triggers a graphics refresh.
			if (m_owners.Contains(p_card))
			{
				p_card.TryRemoveFromBackpack();
				p_card.Fighter.onEndEvolve.RemoveListener(UpdateGraphics);
				p_card.SetOwnedHouse(null);
				m_owners.Remove(p_card);
				onVacate?.Invoke(p_card);
			}
			UpdateGraphics();
		}

		public void Vacate()
		{
			// RemoveFromHouse shrinks m_owners, so iterate over a snapshot of the owners.
			var l_owners = new List<Card>(m_owners);
			for (int i = 0; i < l_owners.Count; i++)
			{
				if (l_owners[i] != null)
				{
					RemoveFromHouse(l_owners[i]);
				}
			}
		}

		private Vector3 GetOwnerLinePosition(Card p_owner)
		{
			// Owners in the backpack point at its UI button. Owners on the stack PC UI point at
			// the tent, or at themselves if there is no tent.
			if (CardCreator.Instance.IsInBackpack(p_owner))
			{
				return UIManager.Instance.GetBackpackButtonWorldPosition();
			}
			if (UIManager.Instance.StackPcUI.CardsOnStackPC().Contains(p_owner))
			{
				return CardsInBoardManager.Instance.GetTent()?.transform.position ?? p_owner.transform.position;
			}
			return p_owner.transform.position;
		}

		public void SetLinkOverrideSlot(int p_slot)
		{
			m_overrideSlot = p_slot;
			ShowLink();
		}

		public void ShowLink()
		{
			// Only the head of a stack passes the call on to other house cards in it. Those cards
			// are not heads, so the recursion stops after one level.
			if (m_house.Stackable.GetHeadOfStack() == m_house.Stackable)
			{
				l_stackables = m_house.Stackable.GetAllInStack();
				for (int i = 0; i < l_stackables.Count; i++)
				{
					if (l_stackables[i].Card != m_house && l_stackables[i].Card.HouseComponent != null)
					{
						l_stackables[i].Card.HouseComponent.ShowLink();
					}
				}
			}
			
			// Lines are paired with owners by index, so m_linkLines needs at least as many entries
			// as there are owners.
			var l_show = m_house != null && m_owners.Count > 0 && !IsMouseOffScreen();
			DeactivateLines();
			if (l_show)
			{
				if (m_overrideSlot >= 0 && m_overrideSlot < m_owners.Count)
				{
					SetLine(m_linkLines[m_overrideSlot], GetOwnerLinePosition(m_owners[m_overrideSlot]));
				}
				else
				{
					for (var i = 0; i < m_owners.Count; i++)
					{
						SetLine(m_linkLines[i], GetOwnerLinePosition(m_owners[i]));
					}
				}
			}
		}

		private void SetLine(LineRenderer p_line, Vector3 p_position)
		{
			p_line.SetPosition(0, m_house.transform.position);
			p_line.SetPosition(1, p_position);
			p_line.enabled = true;
		}

		private void DeactivateLines()
		{
			for (var i = 0; i < m_linkLines.Count; i++)
			{
				m_linkLines[i].enabled = false;
			}
		}

		private void HideLinkListener(bool p_forcedDrop=false)
		{
			HideLink();
		}

		public void HideLink()
		{
			// Lines stay visible while the pointer is still over this house card.
			if (DraggableManager.Instance.IsHoveringDraggable(m_house.Draggable))
			{
				return;
			}
			m_overrideSlot = -1;
			if (m_house.Stackable.GetHeadOfStack() == m_house.Stackable)
			{
				l_stackables = m_house.Stackable.GetAllInStack();
				for (int i = 0; i < l_stackables.Count; i++)
				{
					if (l_stackables[i].Card != m_house && l_stackables[i].Card.HouseComponent != null)
					{
						l_stackables[i].Card.HouseComponent.HideLink();
					}
				}
			}
			DeactivateLines();
		}
		
		public bool ShouldShowOnHint()
		{
			return m_owners.Count > 0;
		}

		/// <summary>
		/// Owners are cleared directly, so no onVacate is raised for them. s_houseRemoved comes
		/// last, after the card is unlinked.
		/// </summary>
		public void ResetInstance()
		{
			m_owners.Clear();
			m_house.Draggable.onHover.RemoveListener(ShowLink);
			m_house.Draggable.onMove.RemoveListener(ShowLink);
			m_house.Draggable.onUnhover.RemoveListener(HideLink);
			m_house.Draggable.onRelease.RemoveListener(HideLinkListener);
			m_house.HouseComponent = null;
			m_house = null;
			s_houseRemoved?.Invoke(this);
		}

		public GameObject GetPrefab()
		{
			return gameObject;
		}

		public bool IsMouseOffScreen()
		{
			// Compares the pointer's pixel coordinates against the screen bounds.
			var l_mousePosition = Input.mousePosition;
			return l_mousePosition.x<0 || l_mousePosition.x>Screen.width || l_mousePosition.y < 0 || l_mousePosition.y > Screen.height;
		}
	}
}
