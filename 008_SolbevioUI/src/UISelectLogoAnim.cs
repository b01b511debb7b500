/*
 * Plays the title-logo animation that matches the current localization language and falls back to
 * a default set. ResetAnims returns each set's six animations to their entry starting state and
 * hides each set's parent object; RunLogoAnim does not restore those states itself. RunLogoAnim
 * hides the default parent, plays every set whose language is the current one and hides the rest.
 * When no set matches, it plays the default set.
 */
using System;
using I2.Loc;
using UnityEngine;

namespace Solbevio.UI
{

    public class UISelectLogoAnim : MonoBehaviour
    {
        /// <summary>
        /// One animation set per language, holding its parent object, its ordered player and its
        /// six logo and button animations.
        /// </summary>
        [Serializable]
        struct AnimPerLanguage
        {
            public string        language;
            public GameObject    parentObject;
            public ExecuteInOrderAnim anim;
            public UIAnimationBehaviour logoBgAnimation;
            public UIAnimationBehaviour logoStackWordAnimation;
            public UIAnimationBehaviour logoMonWordAnimation;
            public UIAnimationBehaviour logoShadowAnimation;
            public UIAnimationBehaviour logoPathAnimation;
            public UIAnimationBehaviour showButtonsAnimation;
        }
        
        /// <summary>
        /// Used only when no listed language matches the current one.
        /// </summary>
        [SerializeField] private AnimPerLanguage m_defaultAnim;
        [SerializeField] private AnimPerLanguage[] m_animList;

        public void ResetAnims()
        {
            m_defaultAnim.logoBgAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.logoStackWordAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.logoMonWordAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.logoShadowAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.logoPathAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.showButtonsAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
            m_defaultAnim.parentObject.SetActive(false);
            
            for (int i = 0; i < m_animList.Length; i++)
            {
                m_animList[i].logoBgAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].logoStackWordAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].logoMonWordAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].logoShadowAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].logoPathAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].showButtonsAnimation.SetAnimationsToInitial(UIAnimationType.ENTRY);
                m_animList[i].parentObject.SetActive(false);
            }
        }
        
        public void RunLogoAnim()
        {
            bool l_anyLanguageEnabled = false;
            m_defaultAnim.parentObject.SetActive(false);
            for (int i = 0; i < m_animList.Length; i++)
            {
                // A set plays only when its language is available and is the current language; if
                // two entries share that language, both play.
                if (LocalizationManager.HasLanguage(m_animList[i].language, true, true, true) &&
                    LocalizationManager.CurrentLanguage == m_animList[i].language)
                {
                    l_anyLanguageEnabled = true;
                    m_animList[i].anim.PlayList();
                }
                else
                {
                    m_animList[i].parentObject.SetActive(false);
                }
            }

            // The default plays only when no listed set matched.
            if (!l_anyLanguageEnabled)
            {
                m_defaultAnim.anim.PlayList();
            }
        }
    }
}
