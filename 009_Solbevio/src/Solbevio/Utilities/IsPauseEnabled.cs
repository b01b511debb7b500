/*
 * Holds four process-wide static flags, all starting false; being static, they are shared across
 * the program rather than per component.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public class IsPauseEnabled : MonoBehaviour
    {
        public static bool PAUSE_ENABLED = false;
        public static bool FORCE_RETURN_TO_HUB = false;
        public static bool PROMPT_ENABLED = false;
        public static bool IS_ANIMATING_PREPARATION_UI = false;
    }
}
