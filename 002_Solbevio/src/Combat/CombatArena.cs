using System;
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.InputSystem;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using Solbevio.Boards;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Solbevio.Combat
{
    /// <summary>
    /// Class that manages a combat arena and the fighters inteacting inside it.
    /// </summary>  
    public class CombatArena : MonoBehaviour, IDroppable, IPointerExitHandler, IInstance, IPointerMoveHandler
    {
        [Header("Settings")]
        [SerializeField]
        float m_moveToCombatArenaTime = 0.3f;
        [SerializeField]
        AnimationCurve m_moveToCombatArenaCurve;

        [Header("References")]
        [SerializeField]
        SpriteRenderer m_arenaBordersSR;
        [SerializeField]
        Transform m_enemyPosition;
        [SerializeField]
        List<Transform> m_allyPosition = new List<Transform>();
        [SerializeField]
        ObjectAnimationBehaviour m_appearDisappearAnimations;
        [SerializeField]
        ObjectAnimationBehaviour m_shakeCritical;
        [SerializeField]
        CircleCollider2D m_circleCollider2D;
        [SerializeField]
        CircleCollider2D m_dragCollider2D;

        [SerializeField]
        List<CombatArenaSlotDroppable> m_slotDroppables = new();

        [HideInInspector]
        public List<Fighter> allies = new List<Fighter>();
        [HideInInspector]
        public Fighter enemy;

        List<int> m_allySlots = new();

        #region Element VFX
        /// <summary>
        /// Manages the VFX associated with each element type.
        /// </summary>
        [System.Serializable]
        struct ElementVFX
        {
            public Element element;
            public Transform vfxParent;
            public Transform normalVFXParent;
            public UnityEvent onNormalAttack;
            public UnityEvent onEffectiveAttack;
        }
        [Header("Element VFX")]
        [SerializeField]
        ElementVFX[] m_vfxList = default;
        [SerializeField]
        Vector3 m_leftVFXPosition = new Vector3(-0.5f, 0.35f, 0f);
        [SerializeField]
        Vector3 m_rightVFXPosition = new Vector3(0.5f, 0.35f, 0f);
        [SerializeField]
        Vector3 m_normalLeftVFXRotation = new Vector3(0f, 0f, 180f);
        [SerializeField]
        Vector3 m_normalRightVFXRotation = new Vector3(0f, 0f, 0f);
        #endregion


        #region Mono Behaviour & Setters
        /// <value>
        /// Property <c>MoveToCombatArenaTime</c> represents the duration of the movement animations.
        /// </value>
        public float MoveToCombatArenaTime { get => m_moveToCombatArenaTime; }

        /// <value>
        /// Property <c>EnemyPosition</c> represents the transform reference of where the enemy solbevio will be positioned in terms of the arena.
        /// </value>
        public Transform EnemyPosition { get => m_enemyPosition; }

        /// <value>
        /// Property <c>Bounds</c> represents the limits of the arena in terms of world position.
        /// </value>
        public Bounds Bounds => m_arenaBordersSR != null ? m_arenaBordersSR.bounds : default;

        /// <value>
        /// Property <c>MoveToArenaCurve</c> represents a reference to the transition curve to animate cards going to it.
        /// </value>
        public AnimationCurve MoveToArenaCurve { get => m_moveToCombatArenaCurve; }

        /// <value>
        /// Property <c>AppearDisappearAnimation</c> represents a reference to the animations that will happen when the arena appears or disappears.
        /// </value>
        public ObjectAnimationBehaviour AppearDisappearAnimation { get => m_appearDisappearAnimations; }

        /// <summary>
        /// Function that adds an ally and a rival at the first slot available.
        /// </summary>
        /// <param name="p_ally">Your solbevio.</param>
        /// <param name="p_enemy">Rival solbevio.</param>
        public void Setup(Fighter p_ally, Fighter p_enemy)
        {
            Setup(p_ally, p_enemy, GetFirstEmptySlotIndex());
        }

        /// <summary>
        /// Function that set the ally and rival in the appropriated combat arena slot. <br/> Plays the appear animation when the first ally is added.
        /// </summary>
        /// <param name="p_ally">Your solbevio.</param>
        /// <param name="p_enemy">Rival solbevio.</param>
        public void Setup(Fighter p_ally, Fighter p_enemy, int p_slotIndex)
        {
            // Seats are refused when the arena is full, when the index is out of range, or when
            // the slot is already taken; in each case the call silently does nothing.
            if (!AcceptMoreAllies()) return;

            if (p_slotIndex < 0 || p_slotIndex >= m_allyPosition.Count) return;

            if (m_allySlots.Contains(p_slotIndex)) return;

            // allies and m_allySlots are parallel lists: index i in one always matches index i in
            // the other, and removals must keep them aligned.
            allies.Add(p_ally);
            m_allySlots.Add(p_slotIndex);
            
            // The enemy reference is overwritten on every successful setup, so the most recent
            // rival is the one kept.
            enemy = p_enemy;

            // The appear animation plays only when the first ally is seated, not for later
            // joiners.
            if (allies.Count == 1)
            {
                ResetSlotIndicators();
                m_appearDisappearAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            }
        }

        /// <summary>
        /// Checks if the current arena can accept a new ally.
        /// </summary>
        public bool AcceptMoreAllies() => m_allyPosition.Count > allies.Count;

        /// <summary>
        /// Gets the first available slot index. Returns -1 if no slot is available.
        /// </summary>
        public int GetFirstEmptySlotIndex()
        {
            for (int i = 0; i < m_allyPosition.Count; i++)
            {
                if (!m_allySlots.Contains(i))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks if the slot is occupied by a fighter.
        /// </summary>
        public bool IsSlotOccupied(int p_slotIndex)
        {
            return m_allySlots.Contains(p_slotIndex);
        }

        /// <summary>
        /// Gets the fighter in the specified slot.
        /// </summary>
        public Fighter GetFighterInSlot(int p_slotIndex)
        {
            int l_listIndex = m_allySlots.IndexOf(p_slotIndex);
            return l_listIndex >= 0 ? allies[l_listIndex] : null;
        }

        /// <summary>
        /// Tries to swap fighters in a specified slot.
        /// </summary>
        public bool TrySwapFighterInSlot(Fighter p_newFighter, int p_slotIndex)
        {
            // enemy must be non-null here, or this line throws.
            if (!enemy.IsFighting) return false;

            Fighter oldFighter = GetFighterInSlot(p_slotIndex);
            if (oldFighter == null || oldFighter.IsAnimatingDefeat) return false;

            // The list position is looked up so the new fighter takes the old fighter's index,
            // keeping its slot number in m_allySlots unchanged.
            int slotListIndex = allies.IndexOf(oldFighter);

            p_newFighter.ReplaceAlly(oldFighter);
            allies[slotListIndex] = p_newFighter;

            return true;
        }
        #endregion

        #region Arena Limits Management

        List<Vector2> l_possiblePositions = new List<Vector2>();
        float l_bestDistance = float.MaxValue;

        Vector2 l_originalPosition;
        Vector2 l_boardPosition;
        Vector2 l_lowerLimits;
        Vector2 l_upperLimits;
        Vector2 l_arenaSize;

        float l_radius;

        float l_spacingX;
        float l_spacingY;

        Vector2? l_bestPosition;
        Collider2D[] l_hits;

        [Button]
        public void AdjustToBoardLimits()
        {
            // Repositioning is skipped once more than one ally is seated.
            if (allies.Count > 1) return;

            l_originalPosition = transform.position;
            l_boardPosition = (Vector2)Solbevio.Boards.Board.Current.transform.position;

            l_radius = m_circleCollider2D.radius;
            // Limits are inset by 1.1 times 40% of the border sprite's size, so a candidate centre
            // keeps the arena visibly inside the board.
            l_arenaSize = m_arenaBordersSR.size * 0.4f;

            l_lowerLimits = l_boardPosition - Solbevio.Boards.Board.Current.Limits + (l_arenaSize * 1.1f);
            l_upperLimits = l_boardPosition + Solbevio.Boards.Board.Current.Limits - (l_arenaSize * 1.1f);

            // Grid steps larger than the collider diameter (2.5r across and 2.25r down) keep
            // neighbouring candidates from overlapping each other.
            l_spacingX = l_radius * 2.5f;
            l_spacingY = l_radius * 2.25f;

            l_possiblePositions.Clear();

            for (float x = l_lowerLimits.x; x <= l_upperLimits.x; x += l_spacingX)
            {
                for (float y = l_lowerLimits.y; y <= l_upperLimits.y; y += l_spacingY)
                {
                    l_possiblePositions.Add(new Vector2(x, y));
                }
            }
            

            l_bestPosition = null;
            l_bestDistance = float.MaxValue;

            for (int i = 0; i < l_possiblePositions.Count; i++)
            {
                if (IsArenaPositionFree(l_possiblePositions[i], l_radius))
                {
                    // Squared distance is enough to compare candidates and avoids a square root
                    // per cell.
                    float distance = (l_possiblePositions[i] - l_originalPosition).sqrMagnitude;
                    if (distance < l_bestDistance)
                    {
                        l_bestDistance = distance;
                        l_bestPosition = l_possiblePositions[i];
                    }
                }
            }
            
            if (l_bestPosition != null)
            {
                MoveTo(l_bestPosition.Value);
            }
            else
            {
                // When no free cell exists, the arena stays as near as possible to where it was
                // while still inside the inset limits.
                l_originalPosition.x = Mathf.Clamp(l_originalPosition.x, l_lowerLimits.x, l_upperLimits.x);
                l_originalPosition.y = Mathf.Clamp(l_originalPosition.y, l_lowerLimits.y, l_upperLimits.y);

                MoveTo(l_originalPosition);
            }
        }

        bool IsArenaPositionFree(Vector2 position, float radius)
        {
            l_hits = Physics2D.OverlapCircleAll(position, radius);

            for (int i = 0; i < l_hits.Length; i++)
            {
                // The arena's own two colliders are excluded, so it never blocks its own candidate
                // position.
                if (l_hits[i].CompareTag("CombatArena") && l_hits[i] != m_circleCollider2D && l_hits[i] != m_dragCollider2D)
                    return false;
            }

            return true;
        }

        #endregion

        #region Public Functions

        Fighter l_fighterToReplace;
        int l_index;
        Vector2 l_mousePos;

        /// <summary>
        /// Tries to swap fighters.
        /// </summary>
        public bool TrySwapFighter(Fighter p_newFighter)
        {
            // l_index is a field that is reset to allies.Count before the search, so if the hovered
            // ally is not found the bounds check below rejects the swap.
            if (enemy.IsFighting)
            {
                l_fighterToReplace = GetHoveredAlly();
                l_index = allies.Count;

                for (int i = 0; i < allies.Count; i++)
                {
                    if (allies[i] == l_fighterToReplace)
                    {
                        l_index = i;
                    }
                }

                if (l_index >= allies.Count || allies[l_index] == null || allies[l_index].IsAnimatingDefeat)
                    return false;

                p_newFighter.ReplaceAlly(allies[l_index]);

                allies[l_index] = p_newFighter;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Retrives the current hovered ally.
        /// </summary>
        public Fighter GetHoveredAlly()
        {
            if (allies.Count == 0)
            {
                return null;
            }
            else if (allies.Count == 1)
            {
                return allies[0];
            }

            // The mouse is tested only when two or more allies are seated; with a single ally,
            // that ally is returned without any hit test.
            l_mousePos = InputManager.CursorPosition;

            for (int i = 0; i < allies.Count; i++)
            {
                if (allies[i].ICard.IsInPosition(MainCamera.CAMERA.ScreenToWorldPoint(l_mousePos)))
                {
                    return allies[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Remvoes the reference to an ally.
        /// </summary>
        public void RemoveAlly(Fighter p_ally)
        {
            int allyListIndex = this.allies.IndexOf(p_ally);
            if(allyListIndex < 0)
                return;

            this.allies.RemoveAt(allyListIndex);
            // Removing at the same index from both lists keeps the parallel allies/slots pairing
            // intact.
            this.m_allySlots.RemoveAt(allyListIndex);
        }

        /// <summary>
        /// Retrives the transform position used in the arena for the specified fighter.
        /// </summary>
        public Transform GetAllyPositionTransform(Fighter p_fighter)
        {
            // With no fighter or an empty arena, slot 0's transform is used as the default
            // position.
            if (p_fighter == null || allies.Count == 0) return m_allyPosition[0];

            for (int i = 0; i < allies.Count; i++)
            {
                if (allies[i] == p_fighter)
                    return m_allyPosition[m_allySlots[i]];
            }

            return null;
        }

        /// <summary>
        /// Returns a normalized vector that points to the opponent (ally/enemy) from the passed fighter.
        /// </summary>
        public Vector3 GetOpponentDirection(Fighter p_fighter)
        {
            if (p_fighter.OwnedByPlayer)
            {
                return (m_enemyPosition.transform.position - p_fighter.transform.position).normalized;
            }
            else
            {
                // Non-player fighters always aim at slot 0, whichever ally they are actually
                // fighting.
                return (m_allyPosition[0].transform.position - p_fighter.transform.position).normalized;
            }
        }

        /// <summary>
        /// Set the arena position (center).
        /// </summary>
        public void MoveTo(Vector3 p_position)
        {
            transform.position = p_position;

            for (int i = 0; i < allies.Count; i++)
            {
                if(allies[i] == null) continue;
                allies[i].MoveToCombatPosition(m_allyPosition[m_allySlots[i]].position, m_moveToCombatArenaTime);
            }

            // The enemy is moved only while a single ally is seated, so it is not pulled again as
            // more allies join.
            if(enemy != null && allies.Count == 1)
            {
                enemy.MoveToCombatPosition(m_enemyPosition.position, m_moveToCombatArenaTime);
            }
        }
        #endregion

        #region IPointerHandlers

        Vector3 l_mouseWorldPos;
        bool l_isMouseOnLeft;
        bool l_isAllyOnLeft;
        Fighter l_ally;

        /// <summary>
        /// Internal function called from the IPointerMoveHandler.
        /// </summary>
        public void OnPointerMove(PointerEventData eventData)
        {
            if (IsMapOpen.MAP_OPEN) return;

            if (allies.Count == 0)
            {
                return;
            }

            // Check if i'm hovering an ally or an enemy
            if (UIManager.Instance != null && UIManager.Instance.HoverHint != null)
            { 
                l_mouseWorldPos = MainCamera.CAMERA.ScreenToWorldPoint(eventData.position);

                l_isMouseOnLeft = l_mouseWorldPos.x < transform.position.x;
                // Comparing which side each card sits on lets the hint pick ally or enemy by
                // screen half, even when the arena is mirrored.
                l_isAllyOnLeft = allies[0].CardTPosition.x < enemy.CardTPosition.x;

                if(l_isMouseOnLeft == l_isAllyOnLeft)
                {
                    l_ally = GetHoveredAlly();
                    
                    if (l_ally != null)
                    {
                        UIManager.Instance.HoverHint.ShowBattleCardHint(l_ally.GetFighterData(), true, l_ally.ICard.Element, gameObject);
                    }
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowBattleCardHint(enemy.GetFighterData(), false, enemy.ICard.Element, gameObject);
                }
            }
        }

        /// <summary>
        /// Internal function called from the IPointerExitHandler.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (UIManager.Instance != null && UIManager.Instance.HoverHint != null)
            {
                UIManager.Instance.HoverHint.HideWindow(this.gameObject);
            }            
        }

        void OnDestroy()
        {
            // Hides any hint this arena opened, so none is left pointing at a destroyed object.
            OnPointerExit(null);
        }
        #endregion

        #region Slot management
        public void ResetInstance()
        {
            ResetSlotIndicators();
            allies.Clear();
            m_allySlots.Clear();
            enemy = null;
        }

        public void ResetSlotIndicators()
        {
            for(int i = 0; i < m_slotDroppables.Count; i++)
            {
                if (m_slotDroppables[i] != null)
                {
                    m_slotDroppables[i].ResetIndicator();
                }
            }
        }
        #endregion

        #region IInstance
        /// <summary>
        /// Returns the game object that instanced.
        /// </summary>
        public GameObject GetPrefab()
        {
            return gameObject;
        }

        /// <summary>
        /// Returns true if the solbevio are animating some sort of movement.
        /// </summary>
        public bool IsAnySolbevioAnimating()
        {
            bool isAnyAllyAnimating = false;
            for (int i = 0; i < allies.Count; i++)
            {
                if(allies[i] == null) continue;

                if (allies[i].IsAnimatingAttack || allies[i].IsAnimatingDefeat || allies[i].IsReceivingDamage || allies[i].CombatGraphics.IsAnimatingNegativeStatusEffect || allies[i].CombatGraphics.IsAnimatingPositiveStatusEffect)
                {
                    isAnyAllyAnimating = true;
                    break;
                }
            }

            bool isEnemyAnimating = enemy != null && (enemy.IsAnimatingAttack || enemy.IsAnimatingDefeat || enemy.IsReceivingDamage || enemy.CombatGraphics.IsAnimatingNegativeStatusEffect || enemy.CombatGraphics.IsAnimatingPositiveStatusEffect);

            return isAnyAllyAnimating || isEnemyAnimating;
        }
        #endregion

        public void PlayNormalElementVFX(Element p_element, bool p_rival)
        {
            for (int i = 0; i < m_vfxList.Length; i++)
            {
                if (m_vfxList[i].element == p_element)
                {                    
                    m_vfxList[i].vfxParent.transform.localPosition = p_rival? m_rightVFXPosition : m_leftVFXPosition;
                    m_vfxList[i].normalVFXParent.transform.localEulerAngles= p_rival? m_normalRightVFXRotation : m_normalLeftVFXRotation;

                    m_vfxList[i].onNormalAttack?.Invoke();
                    break;
                }
            }
        }

        public void PlayEffectiveElementVFX(Element p_element, bool p_rival)
        {
            for (int i = 0; i < m_vfxList.Length; i++)
            {
                if (m_vfxList[i].element == p_element)
                {
                    // The normal effect is positioned and played first; the effective effect is
                    // then layered on top of it.
                    PlayNormalElementVFX(p_element, p_rival);
                    
                    m_vfxList[i].onEffectiveAttack?.Invoke();
                    break;
                }
            }
        }

        public void PlayShakeCritical()
        {
            m_shakeCritical.PlayEnteryAnimations();
        }
    }
}
