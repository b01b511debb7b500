/*
 * Route unlock requirements as bit flags. None is zero, so Cut | Surf is 3.
 */
using System;

namespace Solbevio.SO
{
    [Flags]
    public enum RouteUnlocker
    {
        None = 0,
        Cut = 1 << 0,
        Surf = 1 << 1,
        Fly = 1 << 2,
        RockSmash = 1 << 3,
        Challenge = 1 << 4,
        End = 1 << 5,
    }
}
