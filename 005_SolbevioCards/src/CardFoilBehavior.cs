/*
 * Switches a card's foil look on or off by toggling shader keywords and float and vector
 * properties on the materials of its frame, back and face, for both 3D renderers and UI graphics.
 * ActiveFoil walks each assigned target, skipping nulls and unassigned arrays, gets a material for
 * each object and passes it to one of three Apply methods. Frame and back get reflective toon and
 * glitter, the face gets only reflective toon, and back and face also toggle the dirt texture. UI
 * materials are cloned once per graphic and tracked, so OnDestroy can destroy the clones this
 * component made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Cards {
    public class CardFoilBehavior: MonoBehaviour {
        [SerializeField] private Renderer m_frameRendererToActiveFoil = null;
        [SerializeField] private Renderer[] m_backcardRendererToActiveFoil = null;
        [SerializeField] private Renderer[] m_cardRendererToActiveFoil = null;
        [SerializeField] private Renderer m_cardRendererToActiveOutline = null;

        [SerializeField] private Graphic m_uiFrameToActiveFoil = null;
        [SerializeField] private Graphic[] m_uiBackcardToActiveFoil = null;
        [SerializeField] private Graphic[] m_uiCardToActiveFoil = null;

        /// <summary>
        /// Written to the shader's _GlitterMoveSetup only while foil is on; turning foil off writes
        /// zero instead.
        /// </summary>
        [SerializeField] private Vector4 m_glitterMoveSetup = new Vector4(3, 1, 2.5f, 1);

        /// <summary>
        /// Materials cloned by GetOwnUiMaterial. Membership marks a graphic's material as already
        /// this component's own, and OnDestroy releases exactly this set.
        /// </summary>
        private readonly HashSet<Material> m_uiMaterialInstances = new HashSet<Material>();

        /// <summary>
        /// On the first call for a graphic, its material is not in the set, so it is copied, the
        /// copy is recorded and assigned. Later calls find the copy in the set and return it as is,
        /// so edits never reach the shared source material.
        /// </summary>
        private Material GetOwnUiMaterial(Graphic p_graphic) {
            if(!m_uiMaterialInstances.Contains(p_graphic.material)) {
                Material l_instance = new Material(p_graphic.material);
                m_uiMaterialInstances.Add(l_instance);
                p_graphic.material = l_instance;
            }
            return p_graphic.material;
        }

        private void OnDestroy() {
            foreach(Material l_mat in m_uiMaterialInstances) {
                if(l_mat != null)
                    Destroy(l_mat);
            }
            m_uiMaterialInstances.Clear();
        }

        public void ActiveFoil(bool p_active) {
            // Shaders read the rainbow and dirt flags as floats, so the bool becomes 1 or 0.
            int l_changeShader = p_active ? 1 : 0;
            if(m_frameRendererToActiveFoil != null) {
                // Renderer.material already returns a per-renderer instance, so no manual cloning
                // is needed here, unlike the UI path.
                ApplyFrameMaterial(m_frameRendererToActiveFoil.material, p_active, l_changeShader);
            }
            if(m_uiFrameToActiveFoil != null) {
                ApplyFrameMaterial(GetOwnUiMaterial(m_uiFrameToActiveFoil), p_active, l_changeShader);
            }
            if(m_backcardRendererToActiveFoil != null) {
                for(int i = 0; i < m_backcardRendererToActiveFoil.Length; i++) {
                    if(m_backcardRendererToActiveFoil[i] != null) {
                        // Only the first back renderer's material is configured. The others are
                        // pointed at that same instance through sharedMaterial, so all back faces
                        // share one material and one set of settings.
                        if(i == 0)
                            ApplyBackcardMaterial(m_backcardRendererToActiveFoil[i].material, p_active, l_changeShader);
                        else
                            m_backcardRendererToActiveFoil[i].sharedMaterial = m_backcardRendererToActiveFoil[0].material;
                    }
                }
            }
            if(m_uiBackcardToActiveFoil != null) {
                for(int i = 0; i < m_uiBackcardToActiveFoil.Length; i++) {
                    if(m_uiBackcardToActiveFoil[i] != null) {
                        ApplyBackcardMaterial(GetOwnUiMaterial(m_uiBackcardToActiveFoil[i]), p_active, l_changeShader);
                    }
                }
            }
            if(m_cardRendererToActiveFoil != null) {
                for(int i = 0; i < m_cardRendererToActiveFoil.Length; i++) {
                    if(m_cardRendererToActiveFoil[i] != null) {
                        ApplyCardMaterial(m_cardRendererToActiveFoil[i].material, p_active, l_changeShader);
                    }
                }
            }
            if(m_uiCardToActiveFoil != null) {
                for(int i = 0; i < m_uiCardToActiveFoil.Length; i++) {
                    if(m_uiCardToActiveFoil[i] != null) {
                        ApplyCardMaterial(GetOwnUiMaterial(m_uiCardToActiveFoil[i]), p_active, l_changeShader);
                    }
                }
            }
        }

        private void ApplyFrameMaterial(Material p_material, bool p_active, int p_changeShader) {
            if(p_active) {
                p_material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
                p_material.EnableKeyword("_USE_GLITTER_VFX");
                p_material.SetVector("_GlitterMoveSetup", m_glitterMoveSetup);
            }
            else {
                p_material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
                p_material.DisableKeyword("_USE_GLITTER_VFX");
                p_material.SetVector("_GlitterMoveSetup", Vector4.zero);
            }
            p_material.SetFloat("_UseRainbowTex", p_changeShader);
        }
        private void ApplyBackcardMaterial(Material p_material, bool p_active, int p_changeShader) {
            if(p_active) {
                p_material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
                p_material.EnableKeyword("_USE_GLITTER_VFX");
                p_material.SetVector("_GlitterMoveSetup", m_glitterMoveSetup);
            }
            else {
                p_material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
                p_material.DisableKeyword("_USE_GLITTER_VFX");
                p_material.SetVector("_GlitterMoveSetup", Vector4.zero);
            }
            p_material.SetFloat("_UseRainbowTex", p_changeShader);
            p_material.SetFloat("_UseDirtTex", p_changeShader);
        }
        /// <summary>
        /// The face gets no glitter keyword or glitter vector, only the reflective toon keyword
        /// plus the rainbow and dirt flags.
        /// </summary>
        private void ApplyCardMaterial(Material p_material, bool p_active, int p_changeShader) {
            if(p_active) {
                p_material.EnableKeyword("_USE_REFLEXIVE_TOON_VFX");
            }
            else {
                p_material.DisableKeyword("_USE_REFLEXIVE_TOON_VFX");
            }
            p_material.SetFloat("_UseRainbowTex", p_changeShader);
            p_material.SetFloat("_UseDirtTex", p_changeShader);
        }
    }
}
