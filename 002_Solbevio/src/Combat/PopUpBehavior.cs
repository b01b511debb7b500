/*
 * Keeps a pool of PopUp objects and paces how they appear. Play takes a free or mergeable popup,
 * starts it, and then either releases it at once or queues it. ManagePopUpQueue releases queued
 * popups one at a time and waits each one's DelayBeforeNextPopUp in between.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Solbevio.GameMechanics;
using UnityEngine;


namespace Solbevio.Combat
{
    /// <summary>
    /// Works as an entry point for the popup effects
    /// </summary>
    public class PopUpBehavior : MonoBehaviour
    {
        [SerializeField] private List<PopUp> m_popUps;

        [SerializeField] private float m_delayBetweenPopUps = 0.5f;

        private PopUp m_currentPopUp;
        private Queue<PopUp> m_queue = new Queue<PopUp>();
        private void OnEnable()
        {
            // Coroutines stop when the object is disabled, so the stale handle is cleared here;
            // otherwise Play would see a non-null handle and never restart the queue. Queued
            // entries are kept.
            if (m_managePopUpQueue != null) StopCoroutine(m_managePopUpQueue);
            m_managePopUpQueue = null;
        }

        PopUp l_tempPopUp;
        Coroutine m_managePopUpQueue = null;
        public void Play(PopUpData p_popUp)
        {
            l_tempPopUp = GetAvailablePopUp(p_popUp.Type);
            l_tempPopUp.gameObject.SetActive(true);
            // PopUp.Play must run before the check below, because SetupPopUp creates or reuses
            // l_damageGraphics. Priority popups, and those adding onto a running number, skip the
            // queue.
            l_tempPopUp.Play(p_popUp);

            if (p_popUp.OverridePriority || (l_tempPopUp.l_damageGraphics != null && l_tempPopUp.l_damageGraphics.Animating))
            {
                l_tempPopUp.SetCanAnimate(true);
            }
            else
            {
                m_queue.Enqueue(l_tempPopUp);
            }

            if (m_managePopUpQueue == null && m_queue.Count > 0)
            {
                m_managePopUpQueue = StartCoroutine(ManagePopUpQueue());
            }
        }

        public void Play(List<PopUpData> p_popUpQueue)
        {
            for (var i = 0; i < p_popUpQueue.Count; i++)
            {
                Play(p_popUpQueue[i]);
            }
        }

        PopUp l_tempPopUp2;
        bool l_ignoreGamTimeScale;
        private IEnumerator ManagePopUpQueue()
        {
            var l_shouldContinue = m_queue.Count > 0;
            while (l_shouldContinue)
            {
                l_tempPopUp2 = m_queue.Dequeue();
                l_tempPopUp2.SetCanAnimate(true);
                if (l_tempPopUp2.GetCurrentPopUp != null)
                {
                    l_ignoreGamTimeScale = l_tempPopUp2.GetCurrentPopUp.IgnoreGameTimeScale;
                }
                else
                {
                    l_ignoreGamTimeScale = false;
                }
                // Waits on the clock the popup's data asks for; if disabling cleared the data,
                // game time is used. At 60 frames per second a 1.3-second delay takes about 78
                // frames, plus one more below.
                for (var i = 0f; i < l_tempPopUp2.DelayBeforeNextPopUp;)
                {
                    yield return null;
                    i += l_ignoreGamTimeScale ? Time.deltaTime : GameTime.DeltaTime;
                }
                yield return null;
                l_shouldContinue = m_queue.Count > 0;
            }
            m_managePopUpQueue = null;
        }

        GameObject l_tempNewPopUpGO;
        PopUp l_tempNewPopUp;
        private PopUp GetAvailablePopUp(PopUpType p_type = PopUpType.NONE)
        {
            for (var i = 0; i < m_popUps.Count; i++)
            {
                // An inactive popup is free, because each PopUp run ends by deactivating its
                // GameObject.
                if (m_popUps[i].gameObject.activeInHierarchy == false)
                {
                    return m_popUps[i];
                }
                else
                {
                    // An active popup is reused only when its type matches, with all heal types
                    // counting as one, and its DamageGraphics is still animating with a timer
                    // under 0.05.
                    if (IsTypeEqual(m_popUps[i].m_type, p_type) && m_popUps[i].l_damageGraphics != null && m_popUps[i].l_damageGraphics.Animating &&
                        m_popUps[i].l_damageGraphics.timer < 0.05f)
                    {
                        return m_popUps[i];
                    }
                }
            }
            // When none is free, the first pool entry is cloned under this transform, so the list
            // must hold at least one PopUp.
            l_tempNewPopUpGO = Instantiate(m_popUps[0].gameObject, this.transform);
            l_tempNewPopUp = l_tempNewPopUpGO.GetComponent<PopUp>();
            m_popUps.Add(l_tempNewPopUp);
            return l_tempNewPopUp;
        }
        private bool IsTypeEqual(PopUpType p_type1, PopUpType p_type2)
        {
            // HEAL_ABILITY against HEAL_EQUIPMENT gives true; HEAL_GENERAL against TAKE_DAMAGE
            // gives false.
            if (p_type1 == PopUpType.HEAL_GENERAL || p_type1 == PopUpType.HEAL_ABILITY ||
                p_type1 == PopUpType.HEAL_EQUIPMENT || p_type1 == PopUpType.HEAL_STATUS_EFFECT)
            {
                if (p_type2 == PopUpType.HEAL_GENERAL || p_type2 == PopUpType.HEAL_ABILITY ||
                    p_type2 == PopUpType.HEAL_EQUIPMENT || p_type2 == PopUpType.HEAL_STATUS_EFFECT)
                    return true;
            }
            return p_type1 == p_type2;
        }

    }
}
