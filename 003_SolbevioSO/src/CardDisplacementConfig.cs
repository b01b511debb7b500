/*
 * Holds designer tuning values for card displacement: a general pull intensity, a pull intensity
 * near walls, and the extra weight each card in a stack adds.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "DisplacementConfig", menuName = "ScriptableObjects/Cards/DisplacementConfig",
        order = 1)]
    public class CardDisplacementConfig : ScriptableObject
    {
        [Header("Card Displacement Design")]
        public float m_pullIntensity;
        public float m_wallPullIntensity;
        [Tooltip("Weight added by each card in a stack")] public float m_cardAddedWeight;
    }
}
