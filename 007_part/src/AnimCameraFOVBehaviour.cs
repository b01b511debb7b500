/*
 * Animates a camera's field of view over m_duration seconds by sampling m_animCurve and lerping
 * between m_minMaxFOV.x and .y; calling Play again stops the running animation and restarts it.
 */
using System.Collections;
using UnityEngine;

public class AnimCameraFOVBehaviour : MonoBehaviour
{
	[SerializeField]
	private float m_duration = 2;
	[SerializeField]
	private Camera m_camera;

	[SerializeField]
	private Vector2 m_minMaxFOV;
	[SerializeField]
	private AnimationCurve m_animCurve;

	private Coroutine m_animCoroutine;

	public void Play()
	{
		if (m_animCoroutine != null)
		{
			StopCoroutine(m_animCoroutine);
		}

		m_animCoroutine = StartCoroutine(PlayAnim());
    }

	private IEnumerator PlayAnim()
	{
		for (float l_time = 0; l_time < m_duration; l_time += Time.deltaTime)
		{
			yield return null;
			m_camera.fieldOfView = Mathf.LerpUnclamped(m_minMaxFOV.x, m_minMaxFOV.y, m_animCurve.Evaluate(l_time / m_duration));
        }

		// Sets the curve's end value, because the loop exits before l_time reaches m_duration.
		m_camera.fieldOfView = Mathf.LerpUnclamped(m_minMaxFOV.x, m_minMaxFOV.y, m_animCurve.Evaluate(1));
    }
}
