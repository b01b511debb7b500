/*
 * Tracks objects and tasks in two static lists and reports IS_RECEIVING_XP_OR_EVOLVING as true
 * while either list is non-empty. The add methods skip duplicates, so one remove call clears an
 * entry, and ResetAll empties both lists at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Utilities
{
    public static class IsReceivingXpOrEvolving
    {
        /// <summary>
        /// Evaluated on each read, so it reflects the lists immediately; a destroyed GameObject
        /// still counts until it is removed or ResetAll runs.
        /// </summary>
        public static bool IS_RECEIVING_XP_OR_EVOLVING => EVOLVING_OBJECTS.Count > 0 || EVOLVING_TASKS.Count > 0;

        private static List<GameObject> EVOLVING_OBJECTS = new List<GameObject>();
        private static List<GameObject> EVOLVING_TASKS = new List<GameObject>();

        public static void AddObject(GameObject p_object)
        {
            // Contains compares references, so adding the same object twice leaves a single entry
            // that one RemoveObject call takes out.
            if (EVOLVING_OBJECTS.Contains(p_object))
                return;

            EVOLVING_OBJECTS.Add(p_object);
        }

        public static void RemoveObject(GameObject p_object)
        {
            // Removing an object that is not in the list does nothing.
            EVOLVING_OBJECTS.Remove(p_object);
        }

        public static void ResetAll()
        {
            EVOLVING_OBJECTS.Clear();
            EVOLVING_TASKS.Clear();
        }

        public static void AddTask(GameObject p_task)
        {
            if (EVOLVING_TASKS.Contains(p_task))
                return;

            EVOLVING_TASKS.Add(p_task);
        }

        public static void RemoveTask(GameObject p_task)
        {
            EVOLVING_TASKS.Remove(p_task);
        }
    }
}
