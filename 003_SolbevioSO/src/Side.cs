/*
 * The four sides in order: Left is 0, then Right, Top, and Bottom at 3.
 */
using UnityEngine;

namespace Solbevio.SO
{
    public enum Side
    {
        Left, Right, Top, Bottom
    }
}
