/*
 * Letterboxes or pillarboxes the attached camera so the picture keeps a fixed target aspect (16:9,
 * or 16:10 on a Steam Deck) centred in the window. LateUpdate compares the chosen resolution, the
 * window aspect and the fullscreen mode with their last values. On a change it starts a coroutine
 * that computes the pixel rectangle one frame later. The rectangle lives in static fields, so a
 * camera created later reapplies it in Awake.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class AspectRatioEnforcer : MonoBehaviour
{

    [Header("Target Aspect Ratio")]
    public float targetWidth = 16f; // Default target width 
    public float targetHeight = 9f; // Default target height

    private Camera m_cam;
    //Rendering properties
    private float m_lastAspect = 0f;
    private float m_lastScreenAspect = 0f;
    private FullScreenMode m_lastScreemMode;
    /// <summary>
    /// Static, so the last computed rectangle is shared by every instance and outlives scene loads.
    /// </summary>
    private static float renderWidth, renderHeight;
    private static float offsetX = 0, offsetY = 0;

    public bool IsRunningOnSteamDeck()
    {
        return SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck();
    }

    private void Awake()
    {
        if (IsRunningOnSteamDeck())
        {
            targetHeight = 10f;
        }

        m_cam = GetComponent<Camera>();
        // A zero width means no rectangle has been computed yet, so the camera keeps its default
        // rect.
        if (renderWidth != 0)
            m_cam.pixelRect = new Rect(offsetX, offsetY, renderWidth, renderHeight);
    }

    void Start()
    {
        // Seeds the shared resolution from the monitor only when nothing has set it yet.
        if (Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width == 0)
        {
            Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION = Screen.currentResolution;
        }

        StartCoroutine(UpdateAspectRatio());
    }

    private void LateUpdate()
    {
        float l_currentAspect = (float)Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width / (float)Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.height;
        float l_currentScreenAspect = (float)Screen.width / (float)Screen.height;
        // The last values start at zero, so the first LateUpdate always recalculates; the 0.01
        // tolerance keeps float noise from restarting the coroutine every frame.
        if (
        Mathf.Abs(l_currentAspect - m_lastAspect) > 0.01f 
        || Mathf.Abs(l_currentScreenAspect - m_lastScreenAspect) > 0.01f
        || m_lastScreemMode != Screen.fullScreenMode
        )
        {
            // Aspect ratio has changed, update the camera's rect
            StartCoroutine(UpdateAspectRatio());

            m_lastAspect = l_currentAspect;
            m_lastScreenAspect = l_currentScreenAspect;
            m_lastScreemMode = Screen.fullScreenMode;
        }
    }

    float l_targetAspect, l_choiceAspect, l_screenAspect;
    IEnumerator UpdateAspectRatio()
    {
        // Waits a frame so Screen.width and Screen.height report the window size after the change.
        yield return null; // wait for one frame
        if (m_cam == null)
        {
            m_cam = GetComponent<Camera>();
        }

        // Calculate the target aspect ratio
        l_targetAspect = targetWidth / targetHeight;

        // Calculate the screen's aspect ratio
        float l_screenWidth = Screen.width;
        float l_screenHeight = Screen.height;

        l_screenAspect = l_screenWidth / l_screenHeight;


        l_choiceAspect = (float)Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width / (float)Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.height;
        renderWidth = Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width;
        renderHeight = Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.height;

        float division = 1;
        // Example: window 3840x2400 (1.6), chosen 1920x1080, target 16:9. The window is narrower
        // than the target, so height becomes 1920/1.778 = 1080. Division is 3840/1920 = 2, giving
        // 3840x2160 with offsetY (2400-2160)/2 = 120.
        if (l_choiceAspect < l_screenAspect)
        {
            if (l_screenAspect < l_targetAspect)
            {
                renderHeight = Mathf.RoundToInt(Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width / l_targetAspect);
                division = l_screenWidth / renderWidth;
            }
            else
            {
                renderWidth = Mathf.RoundToInt(Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.height * l_targetAspect);
                division = l_screenHeight / renderHeight;
            }
        }
        else if (l_choiceAspect >= l_screenAspect)
        {
            if (l_screenAspect < l_targetAspect)
            {
                renderHeight = Mathf.RoundToInt(Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.width / l_targetAspect);
                division = l_screenWidth / renderWidth;
            }
            else
            {
                // Example: window and chosen resolution both 2560x1080, target 16:9. The window is
                // not narrower, so width becomes 1080*1.778 = 1920 and division is 1, leaving
                // offsetX (2560-1920)/2 = 320.
                renderWidth = Mathf.RoundToInt(Solbevio.Utilities.CurrentResolution.CURRENT_RESOLUTION.height * l_targetAspect);
                division = l_screenHeight / renderHeight;
            }
        }

        renderHeight *= division;
        renderWidth *= division;

        offsetX = (l_screenWidth - renderWidth) / 2.0f;
        offsetY = (l_screenHeight - renderHeight) / 2.0f;

        m_cam.pixelRect = new Rect(offsetX, offsetY, renderWidth, renderHeight);
    }
}
