/*
 * Reveals a TextMeshPro text one character at a time by raising maxVisibleCharacters in a
 * coroutine. It pauses after ?, ., ; and ! unless skipping, and uses a shorter per-character time
 * once SkipWriteText is called. PlayWriteText hides all text and restarts the coroutine. At the
 * end, the coroutine clears m_writing, invokes OnFinishTypewrite, then the callback, and drops the
 * handle. IsWriting drops to false during punctuation pauses while IsAnimating stays true.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Utilities
{
    public class UITypewriterEffect : MonoBehaviour
    {
        [SerializeField] private float m_durationBetweenChar = 0.03f;
        [SerializeField] private float m_interpontuationDelay = 0.1f;
        [SerializeField] private float m_durationBetweenCharWhenSkipp = 0.01f;
        [SerializeField] private TextMeshProUGUI m_text;

        [SerializeField] private UnityEvent OnFinishTypewrite;

        private int m_currentVisibleChar;
        private Coroutine m_animCoroutine;
        private bool m_writing;
        private bool m_skip;

        private int l_totalCharToWrite;
        private float l_totalCharToWriteCalc;
        private float l_durationBetweenChars;

        public bool IsAnimating => m_animCoroutine != null;
        public bool IsWriting => m_writing;

        public void PlayWriteText()
        {
            // In C#, a call with no arguments binds to this overload, which forwards null.
            PlayWriteText(null);
        }

        public void PlayWriteText(System.Action p_onFinishAction = null)
        {
            m_skip = false;
            m_currentVisibleChar = 0;
            m_text.maxVisibleCharacters = 0;

            if(m_animCoroutine != null)
            {
                // The stopped run never reaches its end, so its callbacks are not invoked.
                StopCoroutine(m_animCoroutine);
            }
            m_animCoroutine = StartCoroutine(PlayAnim(p_onFinishAction));
        }

        [NaughtyAttributes.Button]
        public void SkipWriteText()
        {
            // Skipping does not show everything at once. It only speeds up the rate and drops the
            // punctuation pauses.
            m_skip = true;
        }

        private IEnumerator PlayAnim(System.Action p_onFinishAction)
        {
            m_writing = true;

            while(m_currentVisibleChar < m_text.textInfo.characterCount)
            {
                l_durationBetweenChars = m_skip ? m_durationBetweenCharWhenSkipp : m_durationBetweenChar;

                // Fractional characters carry over. At 0.03 s per character and 0.016 s frames,
                // the first frame totals 0.53 and shows nothing; the next reaches 1.07, shows one
                // character and keeps 0.07.
                if(l_totalCharToWriteCalc > 1)
                {
                    l_totalCharToWriteCalc = Time.deltaTime / l_durationBetweenChars;
                }
                else
                {
                    l_totalCharToWriteCalc += Time.deltaTime / l_durationBetweenChars;
                }
                l_totalCharToWrite = Mathf.FloorToInt(l_totalCharToWriteCalc);
                l_totalCharToWriteCalc -= l_totalCharToWrite;

                for(int i = 0; i < l_totalCharToWrite; i++)
                {
                    m_text.maxVisibleCharacters++;
                    if(!m_skip)
                    {
                        char currentChar = m_text.textInfo.characterInfo[m_currentVisibleChar].character;
                        if(currentChar == '?' || currentChar == '.' || currentChar == ';' || currentChar == '!')
                        {
                            m_writing = false;
                            // The pause counts accumulated frame time, so it lasts at least the
                            // delay, rounded up to whole frames.
                            for(float l_time = 0f; l_time < m_interpontuationDelay; l_time += Time.deltaTime)
                            {
                                yield return null;
                            }
                            // After punctuation on the last character, m_writing stays false.
                            if(m_currentVisibleChar + 1 < m_text.textInfo.characterCount)
                            {
                                m_writing = true;
                            }
                        }
                    }
                    m_currentVisibleChar++;

                    // Stops this frame's batch at the end of the text.
                    if(m_currentVisibleChar == m_text.textInfo.characterCount)
                    {
                        break;
                    }
                }
                yield return null;
            }
            m_writing = false;
            OnFinishTypewrite?.Invoke();
            p_onFinishAction?.Invoke();
            m_animCoroutine = null;
        }
    }
}
