/*
 * Serializable record pairing a named element with the element it is strong against and the one it
 * is weak against.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public class Affinity
    {
        public string name;
        public Element element;
        public Element strongAgainst;
        public Element weakAgainst;
    }
}
