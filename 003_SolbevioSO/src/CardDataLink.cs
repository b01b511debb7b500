/*
 * Pairs a card config with an effect GameObject; FormerlySerializedAs keeps data saved under
 * cardData loading.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [Serializable]
    public struct CardDataLink
    {
        [FormerlySerializedAs("cardData")] public CardDataConfig m_cardDataConfig;
        public GameObject effectGO;
    }
}
