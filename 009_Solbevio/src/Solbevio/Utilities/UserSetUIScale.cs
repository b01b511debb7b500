/*
 * Scales m_uiToScale in X and Y from the saved UI_SCALE_KEY preference. This happens on enable and
 * whenever any code invokes the static OnSetUiScale.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class UserSetUIScale : MonoBehaviour
    {
        public static System.Action OnSetUiScale;

        [SerializeField] private RectTransform m_uiToScale;
        [SerializeField] private Vector2 m_minMaxScale;

        private Vector3 l_tempScale;

        private void OnEnable()
        {
            OnSetUiScale += SetUIScale;
            SetUIScale();
        }

        private void OnDisable()
        {
            OnSetUiScale -= SetUIScale;
        }

        private void SetUIScale()
        {
            // A stored 1, which is also the default, gives the min and 2 gives the max, unclamped;
            // with 0.8 and 1.2, a stored 1.5 gives 1.0.
            l_tempScale.x = Mathf.LerpUnclamped(m_minMaxScale.x, m_minMaxScale.y, PlayerPrefs.GetFloat("UI_SCALE_KEY", 1) - 1);
            l_tempScale.y = Mathf.LerpUnclamped(m_minMaxScale.x, m_minMaxScale.y, PlayerPrefs.GetFloat("UI_SCALE_KEY", 1) - 1);
            l_tempScale.z = 1;
            m_uiToScale.localScale = l_tempScale;
        }
    }
}
