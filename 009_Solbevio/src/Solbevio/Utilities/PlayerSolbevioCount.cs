/*
 * Holds a static count; writing COUNT stores the value first and then invokes
 * OnChangeSolbevioCount, so subscribers read the new value. Assigning m_count directly would skip
 * the event.
 */
using System;
using UnityEngine;

namespace Solbevio.Utilities
{
    public static class PlayerSolbevioCount
    {
        public static Action OnChangeSolbevioCount;
        public static Action OnRequestChangeSolbevioCount;

        private static int m_count;

        public static int COUNT
        {
            get
            {
                return m_count;
            }

            // Fires OnChangeSolbevioCount on every set, even when the value doesn't change.
            set
            {
                m_count = value;
                // With no subscribers, a write just stores the value.
                OnChangeSolbevioCount?.Invoke();
            }
        }
    }
}
