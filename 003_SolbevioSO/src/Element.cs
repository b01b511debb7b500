/*
 * Element bit flags. None is 256 rather than zero, so default(Element) matches no named member.
 */
using System;

namespace Solbevio.SO
{
    [Flags]
    public enum Element
    {
        Neutral = 1 << 0,
        Fire = 1 << 1,
        Plant = 1 << 2,
        Water = 1 << 3,
        Rock = 1 << 4,
        Thunder = 1 << 5,
        Aether = 1 << 6,
        Soot = 1 << 7,
        None = 1 << 8
    }
}
