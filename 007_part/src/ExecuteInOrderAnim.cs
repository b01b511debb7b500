/*
 * Runs a configured sequence of steps in order. Each step waits about delayToplay seconds of
 * scaled time, then invokes every event in its list with true, optionally one frame apart. When
 * all steps finish, it clears Animating, fires OnFinishAction and runs the optional callback.
 * PlayList restarts the stored coroutine, while PlayListCoroutine starts an untracked run whose
 * handle the caller can yield on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ExecuteInOrderAnim : MonoBehaviour
{
	public bool Animating { get; private set; }

    [System.Serializable]
	private class WaitAndExecute
    {
		public float delayToplay;
		public bool waitOneFrameToExecuteNext = false;
		public List<UnityEvent<bool>> doActionList; //Bool para no tener que enmascararlo con lambda
	}

	[SerializeField]
	private bool m_startOnEnable = false;

	[SerializeField]
    private WaitAndExecute[] m_executeArray;
    private Coroutine m_animCoroutine;

    [SerializeField]
    private UnityEvent<bool> OnFinishAction;

	public Coroutine GetAnimCoroutine
	{
		get
		{
			return m_animCoroutine;
		}
	}

	private void OnEnable()
	{
		if (m_startOnEnable)
		{
			PlayList();
        }
	}

	public void PlayList()
	{
		if (!gameObject.activeInHierarchy)
        {
			return;
        }

		if (m_animCoroutine != null)
		{
			StopCoroutine(m_animCoroutine);
		}

		m_animCoroutine = StartCoroutine(PlayAnimCoroutine());
	}

    /// <summary>
    /// A call with no argument binds to the parameterless overload above, so this one is reached
    /// only when an argument is passed.
    /// </summary>
    public void PlayList(System.Action p_action = null)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (m_animCoroutine != null)
        {
            StopCoroutine(m_animCoroutine);
        }
        m_animCoroutine = StartCoroutine(PlayAnimCoroutine(p_action));
    }

    public Coroutine PlayListCoroutine(System.Action p_action = null)
    {
        if (!gameObject.activeInHierarchy)
        {
            // Coroutines cannot start on an inactive object, so the callback runs immediately and
            // null is returned.
            p_action?.Invoke();
            return null;
        }

        return StartCoroutine(PlayAnimCoroutine(p_action));
    }

    private IEnumerator PlayAnimCoroutine(System.Action p_action = null)
    {
        int l_current = 0;

		Animating = true;

        while (l_current < m_executeArray.Length)
        {
            // Because the test is <=, even a zero delay waits one frame: with delay 0, the loop
            // yields once, and then l_time is above 0.
            for (float l_time = 0; l_time <= m_executeArray[l_current].delayToplay; l_time += Time.deltaTime)
            {
                yield return null;
            }

            for (int i = 0; i < m_executeArray[l_current].doActionList.Count; i++)
            {
                m_executeArray[l_current].doActionList[i]?.Invoke(true);

				if (m_executeArray[l_current].waitOneFrameToExecuteNext)
				{
					yield return null;
                }
            }

            ++l_current;
        }

        yield return null;

		Animating = false;
		OnFinishAction?.Invoke(true);
        p_action?.Invoke();
    }
}
