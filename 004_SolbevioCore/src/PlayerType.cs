/*
 * Lists the two player types, with explicit values 0 and 1.
 */
using UnityEngine;

namespace Solbevio.Core
{
    public enum PlayerType
    {
        Female = 0,
        Male = 1
    }
}
