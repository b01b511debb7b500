/*
 * Ties a card config to two localized strings: a gamepad version and a gamepad key parameter.
 */
using System;
using I2.Loc;
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    public struct InfoCardDataReference
    {
        public CardDataConfig cardDataConfig;
        public LocalizedString gamepadVersion;
        public LocalizedString gamepadKeyParameter;
    }
}
