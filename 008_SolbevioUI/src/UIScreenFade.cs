/*
 * Runs a full-screen fade overlay as a singleton. Show activates the overlay, sets the loading
 * text, cancels any pending fade-out and fades the canvas group's alpha to 1. FadeOut fades the
 * alpha to 0, then deactivates the overlay and stops it blocking clicks. Both run the FadeImage
 * coroutine, which keeps its elapsed time in the shared l_timer field. Separate calls swap the
 * text to a continue prompt and toggle the autosave indicator.
 */
using System;
using System.Collections;
using I2.Loc;
using Solbevio.Adaptors;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class UIScreenFade : Singleton<UIScreenFade>
    {
        [SerializeField] private CanvasGroup   m_fadeImage;
        [SerializeField] private TextMeshProUGUI       m_text;
        [SerializeField] private GameObject    m_autoSaveText;
        
        [SerializeField] private float       m_fadeDuration = 0.2f;
        [SerializeField] private Solbevio.Adaptors.LocalizedString 	m_loadingText;
        [SerializeField] private Solbevio.Adaptors.LocalizedString 	m_clickToContinueText;
        [SerializeField] private Image 	    m_loadingImage;
        
        float l_timer;
        private Coroutine m_fadeOutRoutine;
        
        // Show the fade.
        public void Show(float p_duration = -float.MaxValue, Action p_onEnd = null)
        {
            // Any negative duration, including the default -float.MaxValue, means use
            // m_fadeDuration.
            if (p_duration < 0)
            {
                p_duration = m_fadeDuration;
            }
            
            m_text.text = LocalizationManager.GetTranslation(m_loadingText.mTerm);
            m_fadeImage.blocksRaycasts = true;
            m_fadeImage.gameObject.SetActive(true);
            // Stopping a pending fade-out keeps it from hiding the overlay in the middle of a
            // fade-in.
            if (m_fadeOutRoutine != null)
            {
                StopCoroutine(m_fadeOutRoutine);
                m_fadeOutRoutine = null;
            }
            StartCoroutine(FadeImage(true, p_duration, p_onEnd));
        }
        
        public void FadeOut(float p_duration = -float.MaxValue)
        {
            // An overlay that is already inactive is not faded out again.
            if (!m_fadeImage.gameObject.activeInHierarchy)
            {
                return;
            }
            
            if (p_duration < 0)
            {
                p_duration = m_fadeDuration;
            }
            m_fadeOutRoutine = StartCoroutine(FadeImage(false, p_duration));
        }
        
        // Fade the image, true == fade in, false == fade out.
        private IEnumerator FadeImage(bool p_fadeIn, float p_duration, Action p_onEnd = null)
        {
            // The lerp factor is clamped to 1; with a 0.2 s duration, 0.05 s into a fade-in the
            // alpha is 0.25. A zero duration skips the loop, and the alpha is set directly below.
            l_timer = 0;
            
            while (l_timer < p_duration)
            {
                l_timer += Time.deltaTime;
                if (!p_fadeIn)
                {
                    m_fadeImage.alpha = Mathf.Lerp(1, 0, l_timer / p_duration); 
                }
                else
                {
                    m_fadeImage.alpha = Mathf.Lerp(0, 1, l_timer / p_duration);
                }
                yield return null;
            }
            
            m_fadeImage.alpha = p_fadeIn ? 1 : 0;
            
            // Only a fade-out releases raycasts and deactivates the overlay; a fade-in leaves
            // input blocked.
            if (!p_fadeIn)
            {
                m_fadeImage.blocksRaycasts = false;
                m_fadeImage.gameObject.SetActive(false);
            }
            // The callback runs one frame after the final alpha is set.
            yield return null;
            p_onEnd?.Invoke();
        }

        public void ChangeTextToPressAnyButton()
        {
            m_text.text = LocalizationManager.GetTranslation(m_clickToContinueText.mTerm);
        }

        public void SetActiveAutoSaveText(bool p_active)
        {
            m_autoSaveText.SetActive(p_active);
        }
    }
}
