/*
 * Holds the tuning values EvolutionUI copies in Start: pass count, total time, speed divisor, the
 * curve shaping each pass's length, and the large and small image scales.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    [CreateAssetMenu(fileName = "EvolutionUIConfig", menuName = "ScriptableObjects/UI/EvolutionUIConfig", order = 1)]
    public class EvolutionUIConfig : ScriptableObject
    {
        public AnimationCurve speedCurve;
        public int amountOfAnimRepetitions = 40;
        public float totalEvolutionTime = 20f;
        public float smallSize = 1f;
        public float bigSize = 4f;
        public float speed = 1f; 
    }
}
