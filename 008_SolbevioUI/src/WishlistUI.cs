/*
 * Shows a wishlist window whose four buttons are wired in Awake. Keep playing resumes game time
 * and hides the window. Main menu opens a yes/no prompt whose yes loads the SCN_Menu scene and
 * whose no closes the prompt. The Steam and Discord buttons open the URLs set in the inspector.
 */
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class WishlistUI : UIWindow
    {
        [Header("Design")] 
        [SerializeField] private string m_discordUrl;
        [SerializeField] private string m_steamUrl;
        
        [Header("Buttons")]
        [SerializeField] private Button m_keepPlayingButton;
        [SerializeField] private Button m_mainMenuButton;
        [SerializeField] private Button m_discordButton;
        [SerializeField] private Button m_steamButton;

        [Header("Localized texts")]
        [SerializeField] private I2.Loc.LocalizedString m_confirmBackToMenuLocalizedText;
        
        void Awake()
        {
            // Time is resumed before hiding; Hide() resolves to Hide(true, null), so the disappear
            // sound plays with no callback.
            m_keepPlayingButton.onClick.AddListener(() => 
            {
                GameTime.Resume();
                Hide();
            });

            m_mainMenuButton.onClick.AddListener(() => 
            {
                // The prompt is a shared singleton, so its text, answers and callbacks are set
                // again on every click before Show.
                Singleton<Prompt>.Instance.SetText(m_confirmBackToMenuLocalizedText);
                Singleton<Prompt>.Instance.SetAnswerTextsToYesNo();
                Singleton<Prompt>.Instance.SetCallbacks(()=>
                {
                    SceneManager.LoadScene("SCN_Menu");   
                },()=>
                {
                    Singleton<Prompt>.Instance.Hide();
                });
                Singleton<Prompt>.Instance.Show();
            });
            
            m_steamButton.onClick.AddListener(() => 
            {
                OpenExternalURL(m_steamUrl);
            });
            
            m_discordButton.onClick.AddListener(() => 
            {
                OpenExternalURL(m_discordUrl);
            });
        }

        void OpenExternalURL(string p_urlToOpen)
        {
            // Application.OpenURL hands the string to the system's default handler, usually a
            // browser.
            Application.OpenURL(p_urlToOpen);
        }
    }
}
