/*
 * Polls the cursor every frame in a coroutine started in OnEnable and tests it against the bounds
 * of a sprite. On entering, it invokes the enter event and shows the heat hint with the fill
 * material's _Progress value. While the cursor stays inside, it pushes that progress to the hint
 * each frame. On leaving, or when the sprite is missing or inactive, it invokes the exit event and
 * hides the hint.
 */
using System.Collections.Generic;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using NaughtyAttributes;
using I2.Loc;
using Solbevio.Audio;

namespace Solbevio.Cards
{
    public class HeatHoverBehaviour : MonoBehaviour
    {
        [Header("Hover")]
        [SerializeField] SpriteRenderer m_hoverTarget;
        [SerializeField] UnityEvent m_onHoverEnter;
        [SerializeField] UnityEvent m_onHoverExit;
        [Header("Percent")]
        [SerializeField] SpriteRenderer m_fillSPR;
        /// <summary>
        /// Shader property ID looked up once and shared by every instance.
        /// </summary>
        protected static readonly int s_progress = Shader.PropertyToID("_Progress");
        [field: SerializeField, ReadOnly] public bool Hovered { get; private set; }
        Coroutine m_hoverCoroutine;
        private Camera Camera => Camera.main;
        private Vector3 CursorToWorld => Camera.ScreenToWorldPoint(InputManager.CursorPosition);
        /// <summary>
        /// Hovered is cleared without calling OnHoverExit, so disabling while hovered neither fires
        /// the exit event nor hides the hint.
        /// </summary>
        protected virtual void OnDisable()
        {
            StopAllCoroutines();
            Hovered = false;
        }
        protected void OnEnable()
        {


            m_hoverCoroutine = StartCoroutine(UpdateHover());
        }
        [SerializeField] LocalizedString m_titleText;
        [SerializeField] LocalizedString m_descText;
        [SerializeField] LocalizedString m_progressText;

        protected void OnHoverEnter()
        {
            m_onHoverEnter?.Invoke();
            Singleton<UIManager>.Instance.HoverHint.ShowHeatHint(gameObject, m_fillSPR.material.GetFloat(s_progress), m_titleText, m_descText, m_progressText);
        }

        protected void OnHoverExit()
        {

            m_onHoverExit?.Invoke();

            Singleton<UIManager>.Instance.HoverHint.HideWindow(gameObject);
        }
        IEnumerator UpdateHover()
        {
            while (true)
            {


                CheckMouseHover(CursorToWorld);

                yield return null;
            }
        }
        private void CheckMouseHover(Vector3 p_mouse)
        {
            if (m_hoverTarget == null || !m_hoverTarget.gameObject.activeInHierarchy)
            {
                if (Hovered)
                {
                    Hovered = false;
                    OnHoverExit();
                }

                return;
            }
            // Sets the cursor depth to the sprite's minimum z, so the depth check in Contains
            // passes and only x and y decide the hit.
            p_mouse.z = m_hoverTarget.bounds.min.z;
            if (m_hoverTarget.bounds.Contains(p_mouse))
            {
                // Progress is sent every frame while inside, including the first frame before
                // OnHoverEnter runs.
                Singleton<UIManager>.Instance.HoverHint.SetHeatProgress(m_fillSPR.material.GetFloat(s_progress), m_progressText);
                if (!Hovered)
                {
                    Hovered = true;
                    OnHoverEnter();
                }
            }
            else
            {
                if (Hovered)
                {
                    Hovered = false;
                    OnHoverExit();
                }
            }
        }
    }
}
