/*
 * Holds serializable screen shake settings; the default intensity curve goes from 1 at time 0 to 0
 * at time 1.
 */
using System;
using UnityEngine;

namespace Solbevio.Core
{
    [Serializable]
    public class ScreenShakeProfile
    {
        public float duration = 0.5f;
        public float speed = 25f;
        public float intensity = 0.2f;
        public AnimationCurve intensityCurve = new(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
    }
}
