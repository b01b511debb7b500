/*
 * Holds one tutorial step's config, its displayed and done flags, a trigger card, pack and
 * transform, a completion callback and a dialog parameter.
 */
using UnityEngine;


namespace Solbevio.Core
{
    [System.Serializable]
    public class TutorialStep
    {
        public Solbevio.SO.TutorialStepConfig config;
        public bool isBeingDisplayed;
        public bool done;
        public Solbevio.Cards.Card triggerCard;
        public Solbevio.Cards.Pack triggerPack;
        public Transform triggerTransform;
        public System.Action onComplete;
        public int dialogParam;
    }

}
