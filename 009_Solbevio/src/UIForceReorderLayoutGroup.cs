/*
 * Forces the layout groups and content size fitter on this object to recompute one frame after
 * being enabled or asked to, then reports completion through an event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIForceReorderLayoutGroup : MonoBehaviour
{
    [SerializeField] private bool m_executeReorderOnEnable = true;

    #region Refernces
    private VerticalLayoutGroup m_verticalGroup;
    private HorizontalLayoutGroup m_horizontalGroup;
    private ContentSizeFitter m_contentSizeFitter;

    [SerializeField] private UnityEvent<bool> m_OnFinishReorder;

    [SerializeField] private bool debug;
    #endregion


    private void Awake()
    {
        // Each component is optional; missing ones stay null and are skipped in the coroutine.
        TryGetComponent<VerticalLayoutGroup>(out m_verticalGroup);
        TryGetComponent<HorizontalLayoutGroup>(out m_horizontalGroup);

        TryGetComponent<ContentSizeFitter>(out m_contentSizeFitter);

    }

    private void OnEnable()
    {
        if (m_executeReorderOnEnable)
            StartCoroutine(ForceReorderCoroutine());
    }

    [ContextMenu("Force Reorder")]
    public void ForceReoder()
    {
        if (debug)
            Debug.Log("reoder " + gameObject.name);

        // Unity cannot start a coroutine on an inactive object, so the request is ignored then.
        if (!gameObject.activeInHierarchy)
            return;

        StartCoroutine(ForceReorderCoroutine());

    }

    private IEnumerator ForceReorderCoroutine()
    {
        // Waiting a frame lets children added or resized this frame take part in the pass.
        yield return null;

        if (m_verticalGroup != null)
        {
            m_verticalGroup.CalculateLayoutInputVertical();
            m_verticalGroup.SetLayoutVertical();
        }

        if (m_horizontalGroup != null)
        {
            m_horizontalGroup.CalculateLayoutInputHorizontal();
            m_horizontalGroup.SetLayoutHorizontal();
        }

        if (m_contentSizeFitter != null)
        {
            m_contentSizeFitter.SetLayoutHorizontal();
            m_contentSizeFitter.SetLayoutVertical();
        }

        m_OnFinishReorder?.Invoke(true);
    }
}
