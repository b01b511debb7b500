/*
 * Plays the end-of-game credits screen. On Start it starts the credits music and a coroutine that
 * first runs an ordered list of animations. The coroutine then slides each message panel in turn
 * into a growing stack, pushing earlier panels upward. It finishes by waiting for any key, then
 * hands off to FinishEndScreen.
 */
using System;
using System.Collections;
using Solbevio.Audio;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solbevio.UI
{
    public class EndScreenBehaviour : MonoBehaviour
    {
        [SerializeField] private ExecuteInOrderAnim m_animOrder;
        [SerializeField] private UIAnimationBehaviour m_fadeAnm;

        [Header("MSG")]
        [SerializeField] private Vector2 m_initialPosition;
        [SerializeField] private Vector2 m_offset;
        [SerializeField] private float m_msgDuration;
        [SerializeField] private float m_timeBetweenMSG;
        [SerializeField] private AnimationCurve m_msgAnimCurve;
        [SerializeField] private RectTransform[] m_msgParents;
        
        /// <summary>
        /// Start and end positions for every message during the current slide. Both arrays are
        /// rebuilt after the intro list finishes and sized to m_msgParents.
        /// </summary>
        private Vector2[] l_intialPosition;
        private Vector2[] m_finalPositions;

        private void Start()
        {
            Singleton<AudioManager>.Instance.PlayMusic(MusicID.CREDITS_END_SCREEN);
            StartCoroutine(EndScreenAnim());
        }

        IEnumerator EndScreenAnim()
        {
            // Messages only begin after the whole ordered animation list has completed.
            yield return m_animOrder.PlayListCoroutine();

            l_intialPosition = new Vector2[m_msgParents.Length];
            m_finalPositions = new Vector2[m_msgParents.Length];
            
            for (int i = 0; i < m_msgParents.Length; i++)
            {
                l_intialPosition[i] = this.m_initialPosition;
                // The newest message ends at m_offset.x plus its own width and keeps the start
                // height. For example, offset.x 20 and width 300 give x 320.
                m_finalPositions[i].x = this.m_offset.x + m_msgParents[i].sizeDelta.x;
                m_finalPositions[i].y = this.m_initialPosition.y;

                // Walks from newest to oldest so each j can read the final y already computed for
                // the message after it. For example, start y -200, message 0 height 50 and
                // offset.y 10 put message 0 at y -140 when message 1 arrives.
                for (int j = i - 1; j >= 0; j--)
                {
                    // Earlier messages start from wherever they currently sit, so each push
                    // continues from the previous step.
                    l_intialPosition[j] = m_msgParents[j].anchoredPosition;
                    m_finalPositions[j].x = l_intialPosition[j].x;
                    m_finalPositions[j].y = m_finalPositions[j + 1].y + m_msgParents[j].sizeDelta.y + this.m_offset.y;
                }

                float l_time = 0;
                while (l_time < m_msgDuration)
                {
                    // LerpUnclamped lets curve values outside 0..1 overshoot the start or end
                    // positions.
                    m_msgParents[i].anchoredPosition = Vector2.LerpUnclamped(l_intialPosition[i], m_finalPositions[i], m_msgAnimCurve.Evaluate(l_time / m_msgDuration));
                    for (int j = 0; j < i; j++)
                    {
                        m_msgParents[j].anchoredPosition =  Vector2.LerpUnclamped(l_intialPosition[j], m_finalPositions[j], m_msgAnimCurve.Evaluate(l_time / m_msgDuration));
                    }
                    yield return null;
                    l_time += Time.deltaTime;
                }

                l_time = 0;
                while (l_time < this.m_timeBetweenMSG)
                {
                    yield return null;
                    l_time += Time.deltaTime;
                }
            }
            
            // Polls once per frame and breaks after the first key press, so FinishEndScreen runs
            // once.
            while (true)
            {
                if (Input.anyKeyDown)
                {
                    FinishEndScreen();
                    break;
                }

                yield return null;
            }
        }

        public void FinishEndScreen()
        {
            // The music stops and the menu scene loads only when the fade's entry animation
            // reports completion.
            m_fadeAnm.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                Singleton<AudioManager>.Instance.Stop(MusicID.CREDITS_END_SCREEN);
                SceneManager.LoadScene("SCN_Menu", LoadSceneMode.Single);
            });
        }
        
    }
}
