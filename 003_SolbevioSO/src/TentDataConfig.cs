using I2.Loc;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// This is used to configure the configurations of the environment tents
    /// </summary>

    [CreateAssetMenu(fileName = "CFG_TentData", menuName = "ScriptableObjects/Card Producers/Tent Data", order = 0)]
    public class TentDataConfig : ScriptableObject
    {
        /// <summary>
        /// Localized texts shown for a tent, in game and on hover.
        /// </summary>
        public LocalizedString inGameName;
        public LocalizedString hoverHintTitle;
        public LocalizedString hoverHintDescription;
    }
}
