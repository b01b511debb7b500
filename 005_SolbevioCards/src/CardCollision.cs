/*
 * Each frame after the game has loaded, it checks a box the size of its card's collider for
 * overlapping colliders. It pushes the card's rigidbody away from other cards' stacks, walls and
 * combat arenas with impulses, using a mass taken from the stack size or the stored amount. If
 * displacement keeps building up for the configured maximum time, it moves the card straight
 * toward the current board. It also keeps a movement lock that is toggled for a whole stack at
 * once, with lock graphics refreshed through the stack's events. It resizes its box collider to
 * fit a column of stacked cards.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.SO;
using Solbevio.Utilities;

using UnityEngine;

namespace Solbevio.Cards {
	/// <summary>
	/// The BoxCollider property casts m_collider to BoxCollider2D, so the assigned collider must be
	/// a box collider or Awake fails.
	/// </summary>
	[RequireComponent(typeof(Collider2D))]
	public class CardCollision : MonoBehaviour {
		[Header("Design")]
		[SerializeField] private float m_displacementMaxTime = 4.0f;
		[SerializeField] private float m_autoDisplaceDistance = 2.5f;
		/// <summary>
		/// Grace period after the last push before the displacement counter resets.
		/// </summary>
		[SerializeField] private float delayDuration = 0.1f;
		[SerializeField] private Vector2 m_lockBorderSize;
		[SerializeField] private CardDisplacementConfig m_config;

		[Header("References")]
		[SerializeField] private Card m_card;
		[SerializeField] private Rigidbody2D m_objectToMove;
		[SerializeField] private SpriteRenderer m_lockBorder;
		[SerializeField] private LayerMask m_collisionLayer;
		[SerializeField] private Collider2D m_collider;
		[SerializeField] private DepthToScaleConverter m_depthToScaleConverter;

		/// <summary>
		/// Single-card collider size captured in Awake, used as the base for
		/// ResizeColliderToNumberOfCards.
		/// </summary>
		private Vector2 m_baseColliderSize;

		/// <summary>
		/// Set by SetRecentlyDropped and cleared in DisplaceFromCollisions; while true, a locked
		/// card can still be pushed by other locked cards.
		/// </summary>
		private bool m_recentlyDropped;
		private bool m_hadCardCollision;
		private bool m_justDropped;

		private bool m_isMovementLocked;

		private bool m_active = true;
		private bool m_displaceable = true;

		/// <summary>
		/// Makes sure the scale converter is switched on only once, on the first active frame.
		/// </summary>
		private bool l_depthOn = false;

		private bool m_displacing;
		private Collider2D[] l_colliders;
		private CardCollision l_collision;
		private float m_delayTimer;
		private float m_displacementCounter;
		private Vector3 l_autoDisplaceDirection;
		private Vector2 l_otherStackCenter;
		private float l_weight;
		private float l_intensity;
		private Vector2 l_direction;
		private List<Stackable> l_tempNewStackables = new();

		public bool MovementLocked => m_isMovementLocked;
		public Collider2D Collider => m_collider;
		public bool IsMoving => m_objectToMove.linearVelocity.x != 0 || m_objectToMove.linearVelocity.y != 0;
		
		private BoxCollider2D BoxCollider => (BoxCollider2D)m_collider;
		public bool Active { get => m_active; set => m_active = value; }
		public bool Displaceable => m_displaceable;

		#region MonoBehaviour

		private void Awake()
		{
			m_baseColliderSize = BoxCollider.size;
		}

		private void Update()
		{
			if(!IsSaveLoading.IS_GAME_LOADED)
			{
				return;
			}

			if(m_active && m_displaceable)
			{
				DisplaceFromCollisions();
				
				if(!l_depthOn)
				{
					m_depthToScaleConverter?.UseScaleConverter(true);
					l_depthOn = true;
				}
			}
		}

		private void OnEnable()
		{
			if(m_card == null)
				return;
			
			m_card.Stackable.onReceiveStackable.AddListener(UpdateLockedGraphics);
			m_card.Stackable.onReleaseStackable.AddListener(UpdateLockedGraphics);
			m_card.Stackable.onStackedToHead.AddListener(UpdateLockedGraphics);
			m_card.Stackable.OnStackUpdated += UpdateLockedGraphics;
		}

		private void OnDisable()
		{
			if(m_card == null)
				return;
			
			m_card.Stackable.onReceiveStackable.RemoveListener(UpdateLockedGraphics);
			m_card.Stackable.onReleaseStackable.RemoveListener(UpdateLockedGraphics);
			m_card.Stackable.onStackedToHead.RemoveListener(UpdateLockedGraphics);
			m_card.Stackable.OnStackUpdated -= UpdateLockedGraphics;
		}

		public void UpdateLockedGraphics()
		{
			UpdateLockedGraphics(m_card.Stackable.GetHeadOfStack());
		}

		/// <summary>
		/// Adapter for stack events that pass a Stackable and a bool; the bool is ignored.
		/// </summary>
		private void UpdateLockedGraphics(Stackable p_stackable, bool a) => UpdateLockedGraphics(p_stackable);

		private void UpdateLockedGraphics(Stackable p_stackable)
		{
			if(p_stackable == null) return;

			// Every card in the stack is first unlocked, then all are set to this card's lock
			// state, so the stack ends up showing one uniform state.
			l_tempNewStackables = p_stackable.GetAllInStack();
			
			for (int i = 0; i < l_tempNewStackables.Count; i++)
			{
				l_tempNewStackables[i].Card.Graphics.SetLocked(false, l_tempNewStackables[i]);
			}

			for (int i = 0; i < l_tempNewStackables.Count; i++)
			{
				l_tempNewStackables[i].Card.Graphics.SetLocked(m_isMovementLocked, l_tempNewStackables[i]);
			}
		}

		#endregion MonoBehaviour

		#region Colliders
		
		private void DisplaceFromCollisions()
		{
			// The box is unrotated and centred on the collider's world centre, so this card's own
			// collider can be returned; the self-check below excludes it.
			l_colliders = Physics2D.OverlapBoxAll((Vector2) transform.position + BoxCollider.offset, BoxCollider.size, 0, m_collisionLayer);
			bool hasCardCollision = false;
			
			for(int i = 0; i < l_colliders.Length; i++)
			{
				//Check for card collision
				l_collision = l_colliders[i].GetComponent<CardCollision>();
				// An unlocked card is pushed by any active card, but a locked card only by other
				// locked cards; otherwise the collider falls through to the wall and arena checks.
				if(l_collision != null && l_collision.Active && l_colliders[i] != m_collider && (!m_isMovementLocked || l_collision.MovementLocked))
				{
					hasCardCollision = true;
				
					// Two locked cards stay put unless this one was just dropped or is already
					// moving.
					if(m_isMovementLocked && l_collision.MovementLocked && !m_recentlyDropped && !IsMoving)
					{
						continue; //Avoid locked cards pushing each other
					}

					SetDisplacing(true);
				
					// Cards are pushed away from the centre of the other stack's head, not from
					// the touching card itself.
					if(l_collision.m_card != null)
					{
						DisplaceFromStack(l_collision.m_card.Stackable.GetHeadOfStack());
					}
					else
					{
						DisplaceFromObject(l_collision.transform);
					}
				}
				else if(l_colliders[i].CompareTag("Wall"))
				{
					SetDisplacing(true);
					DisplaceFromWall(l_colliders[i].transform.localPosition);
				}
				else if(l_colliders[i].CompareTag("CombatArena") && !m_isMovementLocked)
				{
					SetDisplacing(true);
					DisplaceFromObject(l_colliders[i].transform);
				}
				else
				{
					// Any other collider counts as a non-displacing call and runs down the reset
					// timer.
					SetDisplacing(false);
				}
			}

			// After a drop, m_recentlyDropped stays set while card overlaps continue, and clears
			// on the first frame without one, or immediately if the drop had no card overlaps.
			if(hasCardCollision)
			{
				m_hadCardCollision = true;
				m_justDropped = false;
			}
			else if(m_hadCardCollision) //Previously had card collision but not anymore...
			{
				m_recentlyDropped = false;
				m_hadCardCollision = false;
			}
			else if(m_justDropped) //Was just dropped but had no collisions
			{
				m_recentlyDropped = false;
				m_justDropped = false;
			}
		}

		/// <summary>
		/// Example with delayDuration 0.1: each pushing call adds deltaTime and refills the timer
		/// to 0.1, and the counter drops to zero only after about 0.1 s of non-pushing calls.
		/// </summary>
		private void SetDisplacing(bool p_state)
		{
			m_displacing = p_state;
			if(m_displacing)
			{
				m_displacementCounter += Time.deltaTime;
				m_delayTimer = delayDuration;
			}
			else
			{
				m_delayTimer -= Time.deltaTime;
				if(m_delayTimer <= 0.0f)
				{
					m_displacementCounter = 0.0f;
				}
			}
			
			if(m_displacementCounter >= m_displacementMaxTime)
			{
				m_displacementCounter = 0.0f;
				AutoDisplace();
			}
		}

		[Button]
		private void AutoDisplace()
		{
			var board = Board.Current;
			
			if(board == null || m_card == null)
				return;

			// Moves the transform directly, bypassing physics. Card (3,4), board (0,0): direction
			// (-0.6,-0.8), times 2.5 gives a new position of (1.5,2).
			l_autoDisplaceDirection = (board.transform.position - m_card.transform.position).normalized;
			m_card.transform.position += l_autoDisplaceDirection * m_autoDisplaceDistance;
		}
		
		private void DisplaceFromStack(Stackable p_otherStack)
		{
			// After ResizeColliderToNumberOfCards, the head's collider offset points at the middle
			// of the stacked column.
			l_otherStackCenter = (Vector2) p_otherStack.Card.transform.position + p_otherStack.Card.PhysicalCollision.BoxCollider.offset;
			MoveAwayFrom(l_otherStackCenter);
		}

		private void DisplaceFromObject(Transform p_otherT)
		{
			MoveAwayFrom(p_otherT.position);
		}

		private void DisplaceFromWall(Vector2 p_wallPosition)
		{
			Vector2 direction;
			// A wall with local |x| above 1 is treated as a side wall. The pull source is placed
			// far out on x at the card's own height, so the push is almost purely horizontal;
			// otherwise it is vertical.
			if(Mathf.Abs(p_wallPosition.x) > 1.0f)
			{
				direction = new Vector2(p_wallPosition.x * 10000.0f, transform.position.y);
			}
			else
			{
				direction = new Vector2(transform.position.x, p_wallPosition.y * 10000.0f);
			}
			MoveAwayFrom(direction, true);
		}

		private void MoveAwayFrom(Vector2 p_pullSource, bool p_isWall = false)
		{
			l_weight = CalculateWeight();
			// A small positive random offset keeps the direction non-zero when both centres
			// coincide, since normalizing a zero vector gives zero.
			l_direction = ((Vector2) transform.position - p_pullSource).normalized + new Vector2(Random.Range(0.01f, 0.02f), Random.Range(0.01f, 0.02f));
			l_intensity = p_isWall ? m_config.m_wallPullIntensity : m_config.m_pullIntensity;
			// Setting mass before the impulse means heavier stacks gain less velocity from the
			// same intensity.
			m_objectToMove.mass = l_weight;
			m_objectToMove.AddForce(l_direction * l_intensity, ForceMode2D.Impulse);
		}
		
		/// <summary>
		/// With an added weight of 1, a 3-card stack weighs 1 + 1*2 = 3, and a card storing 5
		/// weighs 6 regardless of its stack.
		/// </summary>
		public float CalculateWeight()
		{
			l_weight = m_config.m_cardAddedWeight;

			if(m_card != null)
			{
				if (m_card.StorageComponent != null && m_card.StorageComponent.StoredAmount > 0)
				{
					l_weight += m_config.m_cardAddedWeight * m_card.StorageComponent.StoredAmount;
					return l_weight;
				}

				var headOfStack = m_card.Stackable.GetHeadOfStack();
				l_weight += m_config.m_cardAddedWeight * (headOfStack.StackCount() - 1);
			}
			
			return l_weight;
		}

		#endregion Colliders

		#region Public Methods

		public void UpdateScale(bool p_activeScaleConverter = false)
		{
			if(p_activeScaleConverter)
			{
				m_depthToScaleConverter?.UseScaleConverter(true);
			}
			m_depthToScaleConverter?.UpdateScale();
		}
		
		private void RefreshMovementLockGraphics()
		{
			// The border is the collider size plus padding, placed at the collider offset scaled
			// by the border's own local scale.
			m_lockBorder.size = BoxCollider.size + m_lockBorderSize;
			m_lockBorder.transform.localPosition = (BoxCollider.offset * (Vector2)m_lockBorder.transform.localScale);
		}

		public void ResizeColliderToNumberOfCards(int nCards, float spacing)
		{
			// With a base size of (1,1.5), 3 cards and a spacing of 0.4, the size becomes (1,2.3)
			// and the offset (0,-0.4), so the top edge stays fixed and the box grows downward.
			BoxCollider.size = new Vector2(m_baseColliderSize.x, m_baseColliderSize.y + (nCards - 1) * spacing);
			BoxCollider.offset = new Vector2(0, -((nCards - 1) * (spacing/2)));
			
			RefreshMovementLockGraphics();
		}

		[Button]
		public void ToggleMovementLock()
		{
			if(m_card.Stackable == null)
			{
				return;
			}

			AudioManager.Instance.Play(SFX.LockCard, m_card.transform.position, false);
			
			l_tempStackables = m_card.Stackable.GetAllInStack();
			// Every card gets the inverse of this card's state, so a stack with mixed lock states
			// becomes uniform.
			bool newLockState = !m_isMovementLocked;
			for(int i = 0; i < l_tempStackables.Count; i++)
			{
				l_tempStackables[i].Card.PhysicalCollision.SetMovementLock(newLockState);
			}
		}
		private List<Stackable> l_tempStackables = new List<Stackable>();

		public void SetMovementLock(bool p_locked)
		{
			m_isMovementLocked = p_locked;
			if(m_isMovementLocked)
			{
				// Zeroing the velocity stops any push still in progress when the card is locked.
				m_objectToMove.linearVelocity = Vector2.zero;
			}

			RefreshMovementLockGraphics();
			m_card.Graphics.SetLocked(m_isMovementLocked, m_card.Stackable);
			// Reapplies the lock visuals across the whole stack, starting from the head.
			UpdateLockedGraphics();
		}

		public void SetDisplaceable(bool p_displaceable)
		{
			m_displaceable = p_displaceable;
			if(!p_displaceable)
			{
				m_objectToMove.linearVelocity = Vector2.zero;
			}
		}

		/// <summary>
		/// Returns the card to its default unlocked, displaceable state with the drop flags
		/// cleared.
		/// </summary>
		public void ResetInstance()
		{
			m_recentlyDropped = false;
			m_hadCardCollision = false;
			m_justDropped = false;
			m_displaceable = true;
			
			SetMovementLock(false);
		}

		/// <summary>
		/// Opens the post-drop window checked by DisplaceFromCollisions.
		/// </summary>
		public void SetRecentlyDropped()
		{
			m_recentlyDropped = true;
			m_hadCardCollision = false;
			m_justDropped = true;
		}
		
		
		#endregion Public Methods
	}
}
