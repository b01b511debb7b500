using System;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Random = System.Random;
using Solbevio.SO;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Solbevio.Cards
{
	public class StoreDroppable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		#region Variables
		[HideInInspector]public UnityEvent<Card> onReceiveCard;

		[HideInInspector] public UnityEvent onHover;
		[HideInInspector] public UnityEvent onUnhover;

		public bool AcceptMoney
		{
			get => m_acceptMoney;
			set => m_acceptMoney = value;
		}

		private bool m_acceptMoney;

		public bool AcceptSellable
		{
			get => m_acceptSellable;
			set => m_acceptSellable = value;
		}

		private bool m_acceptSellable;

		/// <summary>
		/// Shared across all instances: only the most recently entered drop zone counts as hovered.
		/// </summary>
		private static StoreDroppable STORE_HOVERED;

		public static StoreDroppable StoreHovered => STORE_HOVERED;
		#endregion
		#region Condition check
		public void ProcessCardReceived(Card p_card)
		{
			onReceiveCard?.Invoke(p_card);
		}
		#endregion
		#region Pointer Input
		[JetBrains.Annotations.UsedImplicitly]
		public void OnPointerEnter(PointerEventData p_eventData)
		{
			STORE_HOVERED = this;
			onHover?.Invoke();
		}

		/// <summary>
		/// This method is called by the Unity Event System Pointer Input Module when
		/// a pointer (e.g. mouse or touch) no longer remains over this selectable component's
		/// bounding box.
		/// </summary>
		/// <param name="p_eventData">Input module associated pointer state.</param>
		[JetBrains.Annotations.UsedImplicitly]
		public void OnPointerExit(PointerEventData p_eventData)
		{
			onUnhover?.Invoke();
			// Cleared on exit only if this zone set it, so entering a second zone and
			// leaving the first keeps the second hovered.
			if (STORE_HOVERED == this)
				STORE_HOVERED = null;
		}
		#endregion
		
	}
}
