using UnityEngine;

namespace Solbevio.Save
{
    /// <summary>
    /// Saves an asset as a reference to it, so loading gives back the same asset.
    /// </summary>
    public class SaveReference
    {
        [SerializeField] private UnityEngine.Object m_reference;

        public UnityEngine.Object Reference => m_reference;

        public SaveReference(UnityEngine.Object p_reference)
        {
            m_reference = p_reference;
        }
    }
}
