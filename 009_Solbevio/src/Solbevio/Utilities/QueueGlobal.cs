/*
 * Holds a shared static list of Action callbacks; IsQueueRunning is true exactly while the list
 * has at least one entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Utilities
{
    public static class QueueGlobal
    {
        public static List<Action> QueueActions = new List<Action>();
        public static bool IsQueueRunning
        {
            get
            {
                // The list is public and mutable, so any code adding or removing actions changes
                // this result immediately.
                if (QueueActions.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        static void DebugQueueRunning()
        {
            for (int i = 0; i < QueueActions.Count; i++)
            {
                // Logs each queued entry's index with the name of the method it points to.
                Debug.Log($"{i} {QueueActions[i].Method.Name}");
            }
        }
    }
}
