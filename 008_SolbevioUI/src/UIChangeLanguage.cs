/*
 * Declares an empty component with no fields or behavior.
 */
using UnityEngine;

namespace Solbevio.UI
{
    public class UIChangeLanguage : MonoBehaviour
    {
    }
}
