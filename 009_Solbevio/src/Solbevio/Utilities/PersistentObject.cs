/*
 * Calls DontDestroyOnLoad in Awake so its GameObject stays alive across scene loads.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class PersistentObject : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
