/*
 * Runs actions one after another from the shared QueueGlobal list: adding to an empty list invokes
 * the head at once, and each action must call RemoveCurrentQueueAction when finished to start the
 * next. While actions are pending, the save button is disabled under the "QUEUE" key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solbevio.Utilities;
using System;
using Solbevio.UI;
using NaughtyAttributes;

namespace Solbevio
{
	public class QueueManager : Singleton<QueueManager>
	{
		protected override IEnumerator Start()
		{
			yield return base.Start();
			ClearQueue();
		}

		/// <summary>
		/// Add to queue action system, allowing to add triggerable actions chained within each other
		/// </summary>
		/// <param name="p_action"></param>
		public void AddToQueue(Action p_action)
		{
			bool triggerActivator = false;
			// Only adding to an empty list starts execution; later actions wait for earlier ones
			// to remove themselves.
			if (QueueGlobal.QueueActions.Count == 0)
			{
				triggerActivator = true;
			}

			QueueGlobal.QueueActions.Add(p_action);

			if (triggerActivator)
			{
				UIManager.Instance.SetSaveButtonState(false, "QUEUE");
				QueueGlobal.QueueActions[0]?.Invoke();
			}
		}

		/// <summary>
		/// Remove current queue action.
		/// </summary>
		public void RemoveCurrentQueueAction()
		{
			if (QueueGlobal.QueueActions.Count > 0)
			{
				// On an empty list nothing is removed and the button is simply re-enabled.
				QueueGlobal.QueueActions.RemoveAt(0);
			}

			if (QueueGlobal.QueueActions.Count > 0)
			{
				QueueGlobal.QueueActions[0]?.Invoke();
			}
			else
			{
				UIManager.Instance.SetSaveButtonState(true, "QUEUE");
			}
		}

		protected override void OnDestroy()
		{
			ClearQueue();
		}

		private static void ClearQueue()
		{
			// The list is cleared even when no UIManager instance exists.
			if (UIManager.Instance != null)
			{
				UIManager.Instance.SetSaveButtonState(true, "QUEUE");
			}
			QueueGlobal.QueueActions.Clear();
		}

		[Button]
		private void DebugShowQueue()
		{
			if (QueueGlobal.QueueActions.Count == 0)
			{
				Debug.Log("Queue is empty");
			}

			for (int i = 0; i < QueueGlobal.QueueActions.Count; i++)
			{
				Debug.Log(i + " " + QueueGlobal.QueueActions[i].Method.Name);
			}
		}
	}
}
