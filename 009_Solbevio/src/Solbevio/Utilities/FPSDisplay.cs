/*
 * Shows frames per second in a TextMeshPro label, eased toward 1 / Time.smoothDeltaTime each frame
 * and truncated to a whole number.
 */
using TMPro;
using UnityEngine;

namespace Solbevio.Utilities
{
    public class FPSDisplay : MonoBehaviour
    {
        [SerializeField] private float m_smoothSpeed = 1f;
        [SerializeField] private TextMeshProUGUI m_fpsText;

        private float l_fps;
        private float l_smoothFps;

        private void Update()
        {
            l_fps = 1f / Time.smoothDeltaTime;
            // During the first 0.1 s after load it starts from the raw reading rather than easing
            // up from zero.
            if(Time.timeSinceLevelLoad < 0.1f)
            {
                l_smoothFps = l_fps;
            }
            l_smoothFps += (l_fps - l_smoothFps) * Mathf.Clamp(Time.unscaledDeltaTime * m_smoothSpeed, 0, 1);
            m_fpsText.text = ((int)(l_smoothFps) + " FPS");
        }
    }
}
