/*
 * Abstract MonoBehaviour base whose single static QUITTING flag turns true once any instance
 * receives OnApplicationQuit.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public abstract class Singleton : MonoBehaviour
    {
        public static bool QUITTING { get; protected set; }

        private void OnApplicationQuit()
        {
            QUITTING = true;
        }
    }
}
