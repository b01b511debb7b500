/*
 * Moves a fighter's Rigidbody2D in timed steps while it is active and out of combat. Update counts
 * down a game-time delay. When it runs out and no card is being inspected in the UI, UpdateMove
 * picks a direction toward or away from the nearest qualifying card, found with a circle overlap,
 * and MoveAnimatedTo runs a coroutine that slides the body there. m_isMoving blocks new steps
 * until that coroutine reaches CompleteStep, which for the chase pattern also asks the fighter to
 * start combat. Initialize must run before the first Update, because Update reads the movement
 * config that Initialize stores; it also ties combat start and end to turning movement off and on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using Solbevio.SO;

using Solbevio.Interfaces;
using Solbevio.UI;
using NaughtyAttributes;
using Solbevio.Utilities;
using Solbevio.GameMechanics;

namespace Solbevio.Combat
{
    public class MovementBehaviour : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Rigidbody2D m_objectToMove;
        [SerializeField] private LayerMask m_targetLayer;

        private Fighter m_fighter;

        private MovementAttributesConfig _movementAttributesConfig;

        /// <summary>
        /// Game time gathered since the last step began; it is compared with m_delayToMove and
        /// reset to zero when a step starts.
        /// </summary>
        private float m_ellapsedDelayToMove = 0;
        private float m_delayToMove = 0;

        private bool m_isMoving = false;
        private Coroutine m_movementCoroutine;

        private bool m_isActive = true;
        /// <summary>
        /// Set while the UI shows a card inspection; it holds off new steps and makes a running
        /// step coroutine quit early.
        /// </summary>
        private bool m_isInspectingCard;

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                m_isActive = value;
            }
        }

        private void OnEnable()
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.OnInspectCardBegin += HandleInspectCardBegin;
                UIManager.Instance.OnInspectCardFinished += HandleInspectCardFinished;
            }
        }

        private void OnDisable()
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.OnInspectCardBegin -= HandleInspectCardBegin;
                UIManager.Instance.OnInspectCardFinished -= HandleInspectCardFinished;
            }
        }

        private void HandleInspectCardBegin(Transform arg1, ICard arg2, List<EquipmentConfigAndLevel> arg3, List<AbilityConfig> arg4, bool arg5, AbilityConfig arg6, CardDataConfig arg7)
        {
            m_isInspectingCard = true;
        }
        private void HandleInspectCardFinished()
        {
            m_isInspectingCard = false;
        }

        public void Initialize(Fighter p_fighter, MovementAttributesConfig pMovementAttributesConfig)
        {
            m_fighter = p_fighter;
            _movementAttributesConfig = pMovementAttributesConfig;
            // The first step waits a fixed 2 seconds of game time; later waits are drawn from the
            // config's delay range.
            m_delayToMove = 2f;

            m_fighter.onStartCombat.AddListener((f) =>
            {
                m_isActive = false;
            });
            m_fighter.onEndCombat.AddListener(() =>
            {
                // When combat ends, movement resumes only for a wild fighter with health above
                // zero; any other fighter stays still.
                m_isActive = m_fighter.IsWild && m_fighter.CurrentHealth > 0;
            });
        }
        /// <summary>
        /// Ends any step where the body currently stands and turns movement off; the body is not
        /// snapped to the step target and CompleteStep is not called.
        /// </summary>
        public void Stop()
        {
            if (m_movementCoroutine != null)
            {
                StopCoroutine(m_movementCoroutine);
                m_movementCoroutine = null;
            }
            m_isActive = false;
            m_isMoving = false;
        }
        private void Update()
        {

            if (m_isActive && _movementAttributesConfig.pattern != MovementPattern.None && !m_isMoving)
            {
                UpdateMove();
            }
        }
        private void UpdateMove()
        {
            // Until the game has loaded, no step starts and the delay does not accumulate either.
            if (!IsSaveLoading.IS_GAME_LOADED)
            {
                return;
            }
            m_ellapsedDelayToMove += GameTime.DeltaTime;
            // During an inspection the delay keeps growing, so a step starts on the first frame
            // after the inspection ends.
            if (m_ellapsedDelayToMove > m_delayToMove && !m_isInspectingCard)
            {
                // Set before choosing the pattern; any pattern other than ChaseNearest or EscapeNearest leaves
                // this true with no coroutine to clear it, which stops further steps.
                m_isMoving = true;
                switch (_movementAttributesConfig.pattern)
                {
                    case MovementPattern.ChaseNearest:
                        MoveTowardsNearestTarget(); break;
                    case MovementPattern.EscapeNearest:
                        MoveAwayFromNearestTarget(); break;
                }

                m_ellapsedDelayToMove = 0;
                // Update skips UpdateMove while m_isMoving is set, so this fresh wait only starts
                // counting once the step finishes.
                m_delayToMove = _movementAttributesConfig.delayRange.Randomize();
            }
        }

        private ICard l_nearestOpponent;
        private Vector2 l_movementDirection;
        private const float COLLIDER_RADIUS = 100f;
        private void MoveTowardsNearestTarget()
        {
            l_nearestOpponent = null;
            // A Soot fighter first looks for cards doing a purification task; the plain search is
            // the fallback when none is found.
            if (m_fighter.ICard.CardBehavior.Config.Element.HasFlag(Element.Soot))
            {
                l_nearestOpponent = FindSootNearestOpponent();
            }

            if (l_nearestOpponent == null)
            {
                l_nearestOpponent = FindNearestOpponent();
            }

            // The direction is the unit vector to the opponent, or random when none qualifies.
            // Example: fighter at (0,0) and opponent at (3,4) give (0.6,0.8); with a drawn
            // distance of 2 the target is (1.2,1.6). Step length does not depend on how far away
            // the opponent is, so a step can pass it.
            l_movementDirection = l_nearestOpponent != null ? (Vector2)(l_nearestOpponent.Transform.position - transform.position).normalized : RandomDirection();

            MoveAnimatedTo(transform.position + (Vector3)(l_movementDirection * _movementAttributesConfig.distanceRange.Randomize()));
        }

        private void MoveAwayFromNearestTarget()
        {
            l_nearestOpponent = FindNearestOpponent();

            l_movementDirection = l_nearestOpponent != null ? (Vector2)(transform.position - l_nearestOpponent.Transform.position).normalized : RandomDirection();

            MoveAnimatedTo(transform.position + (Vector3)(l_movementDirection * _movementAttributesConfig.distanceRange.Randomize()));
        }

        Collider2D[] l_combatColliders;
        private float l_targetDistance;
        ICard l_opponent;
        private ICard FindNearestOpponent()
        {
            // Each collider found must sit under a parent transform, because the card is looked up
            // among that parent's children; colliders without a card are skipped.
            l_combatColliders = Physics2D.OverlapCircleAll(transform.position, COLLIDER_RADIUS, m_targetLayer);
            l_nearestOpponent = null;
            l_targetDistance = float.MaxValue;

            for (int i = 0; i < l_combatColliders.Length; i++)
            {
                l_opponent = l_combatColliders[i].transform.parent.GetComponentInChildren<ICard>();

                if (l_opponent == null)
                    continue;

                // Only player-owned cards that can fight and are on the current board count; on a
                // tie the first one found is kept, because the comparison is strict.
                if (l_opponent.OwnedByPlayer && l_opponent.CanFight && l_opponent.IsInCurrentBoard())
                {
                    var distance = Vector2.Distance(transform.position, l_opponent.Transform.position);
                    if (distance < l_targetDistance)
                    {
                        l_nearestOpponent = l_opponent;
                        l_targetDistance = distance;
                    }
                }
            }
            return l_nearestOpponent;
        }

        private ICard FindSootNearestOpponent()
        {
            l_combatColliders = Physics2D.OverlapCircleAll(transform.position, COLLIDER_RADIUS, m_targetLayer);
            l_nearestOpponent = null;
            l_targetDistance = float.MaxValue;

            for (int i = 0; i < l_combatColliders.Length; i++)
            {
                l_opponent = l_combatColliders[i].transform.parent.GetComponentInChildren<ICard>();

                if (l_opponent == null)
                    continue;
                // The purification task is the only test here; ownership, ability to fight and
                // board are not checked.
                if (l_opponent.IsPerformingPurificationTask())
                {
                    var distance = Vector2.Distance(transform.position, l_opponent.Transform.position);
                    if (distance < l_targetDistance)
                    {
                        l_nearestOpponent = l_opponent;
                        l_targetDistance = distance;
                    }
                }
            }

            if (l_nearestOpponent == null)
            {
                return FindNearestOpponent();
            }
            return l_nearestOpponent;
        }
        /// <summary>
        /// Stops any step coroutine still running before starting the new one, so two coroutines
        /// never drive the body at once.
        /// </summary>
        private void MoveAnimatedTo(Vector3 p_position)
        {
            if (m_movementCoroutine != null)
            {
                StopCoroutine(m_movementCoroutine);
            }
            float stepDuration = _movementAttributesConfig.stepDurationRange.Randomize();
            m_movementCoroutine = StartCoroutine(MoveToPositionCoroutine(p_position, stepDuration));
        }

        /// <summary>
        /// Lets Update count toward the next step. A chase step ends with a combat attempt wherever
        /// the body stopped.
        /// </summary>
        private void CompleteStep()
        {
            m_isMoving = false;

            if (_movementAttributesConfig.pattern == MovementPattern.ChaseNearest)
            {
                m_fighter.TryStartCombat();
            }
        }

        private Vector2 RandomDirection()
        {
            return (new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f))).normalized;
        }
        private IEnumerator MoveToPositionCoroutine(Vector3 p_targetPosition, float p_duration)
        {
            float l_elapsedTime = 0;
            Vector3 l_startPosition = transform.position;
            // Interpolates with real frame time, not game time. Example: a duration of 0.5 with
            // 0.2-second frames moves to fractions 0, 0.4 and 0.8, and the line after the loop
            // snaps to the target. A duration of zero or less skips the loop and snaps at once.
            while (l_elapsedTime < p_duration)
            {
                if (m_isInspectingCard)
                {
                    // Quitting here leaves the body partway and skips CompleteStep, so no combat
                    // attempt follows; clearing m_isMoving lets Update start a new step after the
                    // next delay.
                    m_isMoving = false;
                    yield break;
                }
                Vector3 t = Vector3.Lerp(l_startPosition, p_targetPosition, l_elapsedTime / p_duration);
                m_objectToMove.MovePosition(t);
                l_elapsedTime += Time.deltaTime;
                yield return null;
            }
            m_objectToMove.MovePosition(p_targetPosition);
            CompleteStep();
        }

        public void ResetInstance()
        {
            m_isInspectingCard = false;
        }
    }
}
