/*
 * Fires inspector-assigned events when the object is enabled or disabled and, optionally, a
 * further event after a delay counted from enabling.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class OnEnableBehavior : MonoBehaviour
{
    [SerializeField] private UnityEvent m_onEnableAction;
    [SerializeField] private UnityEvent m_onDisableAction;

    [Header("Timer")]
    [SerializeField] private bool m_useTimerOnEnable = false;
    [SerializeField] private float m_waitTimeOnEnable = 1f;
    [SerializeField] private UnityEvent m_onEnableAfterTimeAction;

    private Coroutine m_onEnableCorotuine;

    private void OnEnable()
    {
        m_onEnableAction?.Invoke();

        if(m_useTimerOnEnable)
        {
            // Stops a timer that is still running, so re-enabling restarts the count instead of
            // running two.
            if(m_onEnableCorotuine != null)
                StopCoroutine(m_onEnableCorotuine);
            m_onEnableCorotuine = StartCoroutine(OnEnableCoroutine());
        }
    }

    private IEnumerator OnEnableCoroutine()
    {
        float l_time = 0f;
        // Uses scaled time, so a timeScale of zero holds the delayed event; the yield comes first,
        // so it fires no earlier than the next frame.
        while(l_time < m_waitTimeOnEnable)
        {
            yield return null;
            l_time += Time.deltaTime;
        }

        m_onEnableAfterTimeAction?.Invoke();
    }

    private void OnDisable()
    {
        if(m_onEnableCorotuine != null)
            StopCoroutine(m_onEnableCorotuine);

        m_onDisableAction?.Invoke();
    }
}
