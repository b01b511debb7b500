// Stand-in for the Unity Input System (UnityEngine.InputSystem.Utilities): not Unity's code; a read-only view of an array.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] m_array;

        public ReadOnlyArray(TValue[] p_array)
        {
            m_array = p_array;
        }

        public int Count => m_array?.Length ?? 0;

        public TValue this[int p_index] => m_array[p_index];

        public IEnumerator<TValue> GetEnumerator()
        {
            for (int l_i = 0; l_i < Count; l_i++)
            {
                yield return m_array[l_i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
