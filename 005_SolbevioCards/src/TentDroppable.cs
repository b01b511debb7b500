using Solbevio.Interfaces;
using UnityEngine;

namespace Solbevio.Cards
{
    /// <summary>
    /// Class that adds the tent to the droppables list and provides it with stack
    /// </summary>
    public class TentDroppable : MonoBehaviour, IDroppable
    {
        /// <summary>
        /// Exposes the tent to code that looks up droppables through IDroppable.
        /// </summary>
        [SerializeField] private Tent m_tent;
        public Tent Tent => m_tent;
    }
}
