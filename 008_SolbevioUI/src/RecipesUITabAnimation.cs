/*
 * Slides its transform's local y toward m_upPosition on pointer enter and toward m_downPosition on
 * exit, keeping x and z. Each event stops the running slide and starts a new one from the current
 * y, so an exit partway through a rise reverses from where it was. ResetAnim stops everything and
 * snaps to the down position.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.UI
{
    public class RecipesUITabAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private float m_animationTime;
        [SerializeField] private float m_movementSize;
        [SerializeField] private float m_upPosition;
        [SerializeField] private float m_downPosition;

        private Coroutine m_animationRoutine;

        private float l_timer;
        private float l_initialPos;
        private float l_finalPos;
        private float l_y;

        #region Public Functions

        public void ResetAnim()
        {
            StopAllCoroutines();
			m_animationRoutine = null;
            transform.localPosition = new Vector3(transform.localPosition.x, m_downPosition, transform.localPosition.z);
        }

        #endregion

        #region Events Listeners

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (m_animationRoutine != null)
                StopCoroutine(m_animationRoutine);

            m_animationRoutine = StartCoroutine(AnimHover(true));
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (m_animationRoutine != null)
                StopCoroutine(m_animationRoutine);

            m_animationRoutine = StartCoroutine(AnimHover(false));
        }

        #endregion //Events Listeners

        /// <summary>
        /// The factor is l_timer / m_animationTime. With a time of 0.2 and 0.05-second frames, it
        /// rises by 0.25 per frame until it passes 1. Lerp clamps values above 1, so the last step
        /// lands on the target.
        /// </summary>
        private IEnumerator AnimHover(bool p_up)
        {
            l_timer = 0f;
            l_initialPos = transform.localPosition.y;
            l_finalPos = p_up ? m_upPosition : m_downPosition;

            while (l_timer <= m_animationTime)
            {
                l_timer += Time.deltaTime;

                l_y = Mathf.Lerp(l_initialPos, l_finalPos, l_timer / m_animationTime);
                transform.localPosition = new Vector3(transform.localPosition.x, l_y, transform.localPosition.z);

                yield return null;
            }

            yield return null;
        }
    }
}
