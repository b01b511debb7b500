/*
 * Holds one process-wide static Resolution, CURRENT_RESOLUTION, left at its default until
 * assigned.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class CurrentResolution
    {
        public static Resolution CURRENT_RESOLUTION;
    }
}
