/*
 * Lists the shapes a reverse mask can take: none, circle or square.
 */
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public enum ReverseMaskShape
    {
        NONE,
        CIRCLE,
        SQUARE
    }
}
