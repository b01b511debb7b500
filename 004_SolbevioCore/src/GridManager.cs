/*
 * Shows a grid sprite only while the grid input is toggled on and a card is held. A grid key press
 * flips the toggle, and a card-hold event re-checks; both paths go through ActiveGrid. When
 * showing, a coroutine waits until Draggable.beforeClickTime is true before it enables the sprite
 * and the static IsGridEnable flag. Hiding stops any pending wait and clears both.
 */
using System.Collections;
using Solbevio.Cards;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Core
{
    public class GridManager : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer m_gridSPR;
        [SerializeField] private float m_gridSize = .5f;

        bool m_holdingGridInput;
        Coroutine l_waitCoroutine;

        public bool GetHoldingGridInput
        {
            get { return m_holdingGridInput; }
        }

        void OnEnable()
        {
            InputManager.ON_GRID_INPUT.AddListener(PressedGridInput);
            Singleton<UIManager>.Instance.onHoldCard += VerifyHoldCard;
            IsGridEnable.GRID_SIZE = m_gridSize;
            // The material receives the reciprocal of the size, so a size of 0.5 becomes 2.
            m_gridSPR.material.SetFloat("_GridSize", 1 / m_gridSize);
        }

        void OnDisable()
        {
            InputManager.ON_GRID_INPUT.RemoveListener(PressedGridInput);
            // The UIManager singleton can be null during teardown, so it is checked before
            // unsubscribing.
            if (Singleton<UIManager>.Instance != null)
            {
                Singleton<UIManager>.Instance.onHoldCard -= VerifyHoldCard;
            }
        }

        void PressedGridInput()
        {
            // Each press flips the state, so the grid input works as a toggle rather than a hold.
            m_holdingGridInput = !m_holdingGridInput;

            ActiveGrid();
        }

        void VerifyHoldCard(CardBehavior p_behavior)
        {
            ActiveGrid();
        }

        void ActiveGrid()
        {
            if (m_holdingGridInput && Singleton<DraggableManager>.Instance.HeldCard != null)
            {
                // Stopping any pending wait first keeps at most one WaitToAppear running.
                if (l_waitCoroutine != null)
                {
                    StopCoroutine(l_waitCoroutine);
                }
                l_waitCoroutine = StartCoroutine(WaitToAppear());
            }
            else
            {
                if (l_waitCoroutine != null)
                {
                    StopCoroutine(l_waitCoroutine);
                }
                // Hiding also writes the serialized size back to the shared static and the
                // material.
                IsGridEnable.GRID_SIZE = m_gridSize;
                m_gridSPR.material.SetFloat("_GridSize", 1 / m_gridSize);
                IsGridEnable.IS_GRID_ENABLE = false;
                m_gridSPR.enabled = false;
            }
        }

        IEnumerator WaitToAppear()
        {
            // Polled once per frame until the flag turns true; a hide in the meantime stops this
            // coroutine.
            while (!Draggable.beforeClickTime)
            {
                yield return null;
            }

            IsGridEnable.GRID_SIZE = m_gridSize;
            m_gridSPR.material.SetFloat("_GridSize", 1 / m_gridSize);
            IsGridEnable.IS_GRID_ENABLE = true;
            m_gridSPR.enabled = true;

            // Cleared so later calls do not try to stop a coroutine that has already finished.
            l_waitCoroutine = null;
        }
    }
}
