/*
 * Plays the Soot Rift sound and fires an inspector-assigned event each time the SootManager raises
 * its rift-penalty event. It subscribes on enable and unsubscribes on disable, and both steps are
 * skipped when no SootManager instance exists.
 */
using Solbevio.Audio;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Cards
{
    public class ActiveSooRiftPenaltyVFX : MonoBehaviour
    {
        [SerializeField] private UnityEvent m_onActiveVFX = null;
    
        private void OnEnable() 
        {
            if(Singleton<SootManager>.Instance != null)
            {
                Singleton<SootManager>.Instance.OnApplySootRiftPenalty += ApplySootRiftPenaltyVFX;
            }
        }

        private void OnDisable() 
        {
            if(Singleton<SootManager>.Instance != null)
            {
                Singleton<SootManager>.Instance.OnApplySootRiftPenalty -= ApplySootRiftPenaltyVFX;
            }
        }

        public void ApplySootRiftPenaltyVFX()
        {
            // The penalty event may fire while the player is elsewhere, so effects play only while
            // exploring the Soot Rift.
            if (!IsExploring.SOOT_RIFT)
                return;

            Singleton<AudioManager>.Instance.Play(Audio.SFX.SootRiftEffect);

            m_onActiveVFX?.Invoke();
        }
    }
}
