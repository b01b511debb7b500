/*
 * Moves a pooled UI marker from one RectTransform to another while scaling it, then notifies
 * listeners and hands itself back to the instantiator.
 */
namespace Solbevio.UI
{
	using LZTween;
	using Solbevio.Adaptors;
	using Solbevio.Utilities;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.Serialization;

	public class AdventurePoint : MonoBehaviour, IInstance
	{
		[Header("Animation")]
		[FormerlySerializedAs("_finalScale")]
		[SerializeField] private Vector3 m_finalScale = default;
		[FormerlySerializedAs("_easing")]
		[SerializeField] private EaseType m_easing = default;
		[FormerlySerializedAs("_travelDuration")]
		[SerializeField] private float m_travelDuration = default;
		[Header("Components")]
		[SerializeField] private RectTransform m_rectTransform = default;

		RectTransform m_originRT = null;
		RectTransform m_targetRT = null;

		private Vector3 m_initialScale;

		[HideInInspector] public UnityEvent onReachTarget;

		/// <summary>
		/// Snaps to the origin and records the current scale as the start scale. It then runs an
		/// eased 0-to-1 tween over m_travelDuration seconds, calling MovementStep on each update
		/// and OnComplete at the end.
		/// </summary>
		public void Initialize(RectTransform p_originRT, RectTransform p_targetRT)
		{
			m_rectTransform.position = p_originRT.position;
			m_initialScale = transform.localScale;

			m_originRT = p_originRT;
			m_targetRT = p_targetRT;

			TweenManager.TweenPercentage0to1(this.gameObject, m_travelDuration, MovementStep).SetEase(m_easing).SetOnCompleted(OnComplete);
		}

		private void MovementStep(float step)
		{
			// Both endpoints are read on every step, so the marker follows a target that moves
			// during travel; at step 0.5 it sits midway, at half the scale change.
			m_rectTransform.position = Vector3.Lerp(m_originRT.position, m_targetRT.position, step);
			transform.localScale = Vector3.Lerp(m_initialScale, m_finalScale, step);
		}

		private void OnComplete()
		{
			onReachTarget?.Invoke();
			Singleton<InstantiatorManager>.Instance.Destroy(this, gameObject);
		}

		#region IInstance

		public void ResetInstance()
		{
			// Clears callbacks from the previous use so a reused instance does not fire them.
			onReachTarget.RemoveAllListeners();
		}

		public GameObject GetPrefab()
		{
			return this.gameObject;
		}

		#endregion IInstance
	}
}
