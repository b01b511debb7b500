/*
 * Conscious and Unconscious flags. No member is zero, so default(SolbevioState) has no name.
 */
using System;

namespace Solbevio.SO
{
    [Flags]
    public enum SolbevioState
    {
        Conscious = 1 << 0,
        Unconscious = 1 << 1
    }
}
