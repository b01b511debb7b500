using System;
using Solbevio.Adaptors;

namespace Solbevio.SO
{
    /// <summary>
    /// LocalizedString is resolved from Solbevio.Adaptors here rather than I2.Loc.
    /// </summary>
    [Serializable]
    public struct SolbevioElementReference
    {
        public LocalizedString localizedString;
        public Element element;
    }
}
