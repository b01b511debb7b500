/*
 * Plays shader highlight animations when a UI element is selected or deselected in gamepad mode.
 * Awake first gives each image and TextMeshPro element in the entry and leave lists its own
 * material copy, so the animated shader values change only this element and not every user of the
 * shared material.
 */
using Solbevio.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using Solbevio.VFX.Animation;

namespace Solbevio.UI
{
    public class SelectableShaderHighlight : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] 
        private AnimShaderBehavior m_shaderAnimation; 

        private void Awake()
        {
            EnsureMaterialInstances(m_shaderAnimation.entryShaderAnimationsList);
            EnsureMaterialInstances(m_shaderAnimation.leaveShaderAnimationsList);
        }
        
        private void EnsureMaterialInstances(System.Collections.Generic.List<ShaderElement> p_list)
        {
            // Null elements and elements with no material are skipped.
            for (int i = 0; i < p_list.Count; i++)
            {
                var l_uiAnimation = p_list[i].imageElement;
                if (l_uiAnimation != null && l_uiAnimation.material != null)
                {
                    l_uiAnimation.material = new Material(l_uiAnimation.material); 
                }
                
                var l_tmpAnimation = p_list[i].tmpElement;
                if (l_tmpAnimation != null && l_tmpAnimation.fontSharedMaterial != null)
                {
                    // The copy is made from the shared font material and assigned as this text's
                    // own font material.
                    l_tmpAnimation.fontMaterial = new Material(l_tmpAnimation.fontSharedMaterial);
                }
            }
        }
        public void OnSelect(BaseEventData p_eventData)
        {
            // With input other than gamepad, selection changes play no animation.
            if (!InputManager.InGamepadMode)
            {
                return;
            }
            // Attiva effetto shader entry
            m_shaderAnimation.PlayEnteryAnimations();
        }

        public void OnDeselect(BaseEventData p_eventData)
        {
            if (!InputManager.InGamepadMode)
            {
                return;
            }
            // Attiva effetto shader leave
            m_shaderAnimation.PlayLeaveAnimations();
        }
    }
}
