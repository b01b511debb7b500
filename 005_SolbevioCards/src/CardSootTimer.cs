/*
 * Holds a serialized SpriteRenderer reference and has no behaviour.
 */
using UnityEngine;

namespace Solbevio.Cards
{
    public class CardSootTimer : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private SpriteRenderer m_spriteRenderer;
    }
}
