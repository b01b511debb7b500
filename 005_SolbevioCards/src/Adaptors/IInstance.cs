using UnityEngine;

namespace Solbevio.Adaptors
{
    /// <summary>
    /// A pooled object: <see cref="InstantiatorManager"/> resets it when it goes back to the pool.
    /// </summary>
    public interface IInstance
    {
        void ResetInstance();
        GameObject GetPrefab();
    }
}
