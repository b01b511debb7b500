/*
 * Animates one named shader property, either as a float or as selected components of a Vector4.
 * The target is either a material local to a Renderer, UI Image or TextMeshPro text, or a global
 * shader property. AnimateUIElement first writes the start value. Then, once per frame, it waits
 * out a per-channel delay, maps elapsed time through an optional AnimationCurve and interpolates
 * unclamped between start and end. When progress reaches 1, it writes the final value. The float
 * and vector channels time out independently, and the coroutine ends when both are complete. It
 * then clears animCoroutine, which is the signal that AnimShaderBehavior polls for.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using Solbevio.GameMechanics;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Solbevio.VFX.Animation
{
    [Serializable]
    public class ShaderElement
    {
        [Header("General")]
        public bool useUnscaledTime = false;
        /// <summary>
        /// With useGameTime set, time advances by the GameTime counterpart chosen by
        /// useUnscaledTime; otherwise it advances by Unity's Time.deltaTime or
        /// Time.unscaledDeltaTime.
        /// </summary>
        public bool useGameTime = false;
        public bool useCapFPS = false;
        /// <summary>
        /// With useCapFPS set, elapsed time is floored to steps of 1/fps, so the property changes
        /// in discrete steps.
        /// </summary>
        [ShowIf("useCapFPS")][AllowNesting] public float fps = 30f;
        /// <summary>
        /// When true, writes go to the assigned Renderer and UI targets; when false, they go to the
        /// global shader property named by shaderVariable.
        /// </summary>
        public bool isLocal = false;
        [ShowIf("isLocal")][AllowNesting] public Renderer element;
        [ShowIf("isLocal")][AllowNesting] public UnityEngine.UI.Image imageElement;
        [ShowIf("isLocal")][AllowNesting] public TMPro.TextMeshProUGUI tmpElement;
        /// <summary>
        /// Indexes both the Renderer's materials array and the CanvasRenderer's material slot.
        /// </summary>
        [ShowIf("isLocal")][AllowNesting] public int selectMaterial = 0;
        public string shaderVariable;

        /// <summary>
        /// True when a UI Image or TextMeshPro target is assigned. A Renderer target is handled
        /// separately, so both kinds can be driven together.
        /// </summary>
        private bool HasGraphicTarget => imageElement != null || tmpElement != null;

        /// <summary>
        /// Resolves the material to write for a UI target. The Image is preferred over the TMP
        /// text, and null is returned when neither is set.
        /// </summary>
        private Material RenderMaterial
        {
            get
            {
                if (imageElement != null)
                {
                    Material l_sharedMat = imageElement.material;
                    // Outside play mode, the assigned material is used directly, without
                    // consulting the CanvasRenderer.
                    if (!Application.isPlaying) return l_sharedMat;
                    Material l_matInstance = imageElement.canvasRenderer.GetMaterial(selectMaterial);
                    // In play mode the CanvasRenderer's material in slot selectMaterial is used,
                    // falling back to the assigned material when that slot returns null.
                    return l_matInstance != null ? l_matInstance : l_sharedMat;
                }
                if (tmpElement != null)
                {
                    Material l_sharedMat = tmpElement.fontMaterial;
                    if (!Application.isPlaying) return l_sharedMat;
                    Material l_matInstance = tmpElement.canvasRenderer.GetMaterial(selectMaterial);
                    return l_matInstance != null ? l_matInstance : l_sharedMat;
                }
                return null;
            }
        }

        [Header("Float")]
        public bool useFloat = true;
        [ShowIf("useFloat")][AllowNesting] public float startFloat = 0;
        [ShowIf("useFloat")][AllowNesting] public float endFloat;
        [ShowIf("useFloat")][AllowNesting] public float floatAnimationTime;
        [ShowIf("useFloat")][AllowNesting] public AnimationCurve floatAnimationCurve;
        /// <summary>
        /// Seconds of accumulated time before the float channel starts to change; the vector
        /// channel has its own delay.
        /// </summary>
        [ShowIf("useFloat")][AllowNesting] public float floatDelayTime = 0;

        [Header("Vector 4")]
        public bool useVector = false;

        [ShowIf("useVector")][AllowNesting] public Vector4 startVector4 = Vector4.zero;
        [ShowIf("useVector")][AllowNesting] public Vector4 endVector4;
        /// <summary>
        /// Assigned by AnimShaderBehavior when it starts this element and set to null here when the
        /// loop ends. A non-null value means the animation is still in progress.
        /// </summary>
        public UnityEngine.Coroutine animCoroutine = null;
        [ShowIf("useVector")][AllowNesting] public bool modifyVectorX = false;
        [ShowIf("useVector")][AllowNesting] public bool modifyVectorY = false;
        [ShowIf("useVector")][AllowNesting] public bool modifyVectorZ = false;
        [ShowIf("useVector")][AllowNesting] public bool modifyVectorW = false;
        [ShowIf("useVector")][AllowNesting] public float Vector4AnimationTime;
        [ShowIf("useVector")][AllowNesting] public AnimationCurve Vector4AnimationCurve;
        [ShowIf("useVector")][AllowNesting] public float Vector4DelayTime = 0;
        /// <summary>
        /// Shared between the float and vector branches. The vector branch reassigns it before its
        /// completion check reads it.
        /// </summary>
        private bool l_usesCurve = false;
        /// <summary>
        /// Accumulated time for the current run. It is an instance field, so it is reset at the
        /// start of every run.
        /// </summary>
        private float l_timeCounter = 0;
        private Vector4 l_tempCurrentVector = Vector4.zero, l_tempVector = Vector4.zero;

        /// <summary>
        /// AnimShaderBehavior passes the element itself, so here this and p_uiAnimation are the
        /// same object.
        /// </summary>
        public IEnumerator AnimateUIElement(ShaderElement p_uiAnimation)
        {
            // A local element with no Renderer and no UI target has nothing to animate, so the
            // coroutine ends at once.
            if (isLocal && p_uiAnimation.element == null && !p_uiAnimation.HasGraphicTarget)
                yield break;

            float _tempCurrentDeltaTimeFloat = 0;
            bool l_isFloatComplete = !useFloat;

            float l_tempCurrentDeltaTimeVector4 = 0;
            bool l_isVector4Complete = !useVector;
            // Resets the state left by any previous run of this element.
            l_tempCurrentVector = l_tempVector = Vector4.zero;
            l_timeCounter = 0;
            if (isLocal)
            {
                if (p_uiAnimation.element != null)
                {
                    if (useFloat)
                    {
                        element.materials[selectMaterial].SetFloat(shaderVariable, p_uiAnimation.startFloat);
                    }

                    if (useVector)
                    {
                        // Reads the current vector and replaces only the flagged components with
                        // startVector4. Unflagged components keep their value in the material.
                        l_tempVector = l_tempCurrentVector = element.materials[selectMaterial].GetVector(shaderVariable);
                        if (modifyVectorX) l_tempVector.x = p_uiAnimation.startVector4.x;
                        if (modifyVectorY) l_tempVector.y = p_uiAnimation.startVector4.y;
                        if (modifyVectorZ) l_tempVector.z = p_uiAnimation.startVector4.z;
                        if (modifyVectorW) l_tempVector.w = p_uiAnimation.startVector4.w;
                        element.materials[selectMaterial].SetVector(shaderVariable, l_tempVector);
                    }
                }

                // A Renderer and a UI target may both be set; each receives the same start values.
                if (p_uiAnimation.HasGraphicTarget)
                {
                    if (useFloat)
                    {
                        RenderMaterial.SetFloat(shaderVariable, p_uiAnimation.startFloat);
                    }

                    if (useVector)
                    {
                        l_tempVector = l_tempCurrentVector = RenderMaterial.GetVector(shaderVariable);
                        if (modifyVectorX) l_tempVector.x = p_uiAnimation.startVector4.x;
                        if (modifyVectorY) l_tempVector.y = p_uiAnimation.startVector4.y;
                        if (modifyVectorZ) l_tempVector.z = p_uiAnimation.startVector4.z;
                        if (modifyVectorW) l_tempVector.w = p_uiAnimation.startVector4.w;
                        RenderMaterial.SetVector(shaderVariable, l_tempVector);
                    }
                }
            }
            else
            {
                // Non-local mode applies the same start logic to the global shader property.
                if (useFloat)
                {
                    Shader.SetGlobalFloat(shaderVariable, p_uiAnimation.startFloat);
                }

                if (useVector)
                {
                    l_tempVector = l_tempCurrentVector = Shader.GetGlobalVector(shaderVariable);
                    if (modifyVectorX) l_tempVector.x = p_uiAnimation.startVector4.x;
                    if (modifyVectorY) l_tempVector.y = p_uiAnimation.startVector4.y;
                    if (modifyVectorZ) l_tempVector.z = p_uiAnimation.startVector4.z;
                    if (modifyVectorW) l_tempVector.w = p_uiAnimation.startVector4.w;
                    Shader.SetGlobalVector(shaderVariable, l_tempVector);
                }
            }

            // Each pass handles both channels, advances time and yields one frame. With both
            // useFloat and useVector off, the loop never runs.
            while (!l_isFloatComplete || !l_isVector4Complete)
            {

                // Example: delay 0.5 and time 2. At a counter of 1.5 the elapsed time is 1.0 and
                // progress is 0.5, so start 0 and end 10 give 5.
                if (!l_isFloatComplete && l_timeCounter >= p_uiAnimation.floatDelayTime)
                {
                    _tempCurrentDeltaTimeFloat = l_timeCounter - p_uiAnimation.floatDelayTime;
                    // Example: fps 30 and elapsed 0.05 give Floor(1.5) = 1, so the elapsed time
                    // used is 1/30, about 0.033.
                    if (useCapFPS) _tempCurrentDeltaTimeFloat = Mathf.Floor(_tempCurrentDeltaTimeFloat * fps) / fps;
                    // A curve with no keys counts as absent, and progress is then used linearly.
                    l_usesCurve = p_uiAnimation.floatAnimationCurve.length > 0;
                    if (l_usesCurve)
                    {
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                // The curve's output is not clamped, so values above 1 or below 0
                                // overshoot past endFloat or startFloat.
                                element.materials[selectMaterial].SetFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, p_uiAnimation.floatAnimationCurve.Evaluate(_tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime)));

                            }

                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, p_uiAnimation.floatAnimationCurve.Evaluate(_tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime)));
                            }
                        }
                        else
                            Shader.SetGlobalFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, p_uiAnimation.floatAnimationCurve.Evaluate(_tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime)));

                    }
                    else
                    {
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                element.materials[selectMaterial].SetFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, _tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime));

                            }

                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, _tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime));
                            }
                        }
                        else
                            Shader.SetGlobalFloat(shaderVariable, Mathf.LerpUnclamped(p_uiAnimation.startFloat, p_uiAnimation.endFloat, _tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime));

                    }

                    // At completion the float is set to exactly endFloat, even with a curve whose
                    // value at 1 differs.
                    if (_tempCurrentDeltaTimeFloat / p_uiAnimation.floatAnimationTime >= 1f)
                    {
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                element.materials[selectMaterial].SetFloat(shaderVariable, p_uiAnimation.endFloat);

                            }

                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetFloat(shaderVariable, p_uiAnimation.endFloat);
                            }
                        }
                        else
                            Shader.SetGlobalFloat(shaderVariable, p_uiAnimation.endFloat);
                        l_isFloatComplete = true;
                    }

                }

                // The vector channel has its own delay and duration, so it can finish before or
                // after the float channel.
                if (!l_isVector4Complete && l_timeCounter >= p_uiAnimation.Vector4DelayTime)
                {
                    l_tempCurrentDeltaTimeVector4 = l_timeCounter - p_uiAnimation.Vector4DelayTime;
                    if (useCapFPS) l_tempCurrentDeltaTimeVector4 = Mathf.Floor(l_tempCurrentDeltaTimeVector4 * fps) / fps;
                    l_usesCurve = p_uiAnimation.Vector4AnimationCurve.length > 0;
                    if (l_usesCurve)
                    {
                        // Reads the live vector so unflagged components are preserved. A UI target
                        // read overrides a Renderer read. With neither assigned, the value
                        // captured before the loop is kept.
                        if (p_uiAnimation.element != null)
                        {
                            l_tempCurrentVector = element.materials[selectMaterial].GetVector(shaderVariable);
                        }

                        if (p_uiAnimation.HasGraphicTarget)
                            l_tempCurrentVector = RenderMaterial.GetVector(shaderVariable);

                        // Interpolates all four components, then restores each unflagged component
                        // from the live vector, so only flagged axes move.
                        l_tempVector = Vector4.LerpUnclamped(p_uiAnimation.startVector4, p_uiAnimation.endVector4, p_uiAnimation.Vector4AnimationCurve.Evaluate(l_tempCurrentDeltaTimeVector4 / p_uiAnimation.Vector4AnimationTime));
                        if (!modifyVectorX) l_tempVector.x = l_tempCurrentVector.x;
                        if (!modifyVectorY) l_tempVector.y = l_tempCurrentVector.y;
                        if (!modifyVectorZ) l_tempVector.z = l_tempCurrentVector.z;
                        if (!modifyVectorW) l_tempVector.w = l_tempCurrentVector.w;
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                element.materials[selectMaterial].SetVector(shaderVariable, l_tempVector);

                            }
                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetVector(shaderVariable, l_tempVector);

                            }
                        }
                        else
                        {
                            Shader.SetGlobalVector(shaderVariable, l_tempVector);
                        }
                    }
                    else
                    {
                        if (p_uiAnimation.element != null)
                        {
                            l_tempCurrentVector = element.materials[selectMaterial].GetVector(shaderVariable);
                        }

                        if (p_uiAnimation.HasGraphicTarget)
                            l_tempCurrentVector = RenderMaterial.GetVector(shaderVariable);

                        l_tempVector = Vector4.LerpUnclamped(p_uiAnimation.startVector4, p_uiAnimation.endVector4, l_tempCurrentDeltaTimeVector4 / p_uiAnimation.Vector4AnimationTime);
                        if (!modifyVectorX) l_tempVector.x = l_tempCurrentVector.x;
                        if (!modifyVectorY) l_tempVector.y = l_tempCurrentVector.y;
                        if (!modifyVectorZ) l_tempVector.z = l_tempCurrentVector.z;
                        if (!modifyVectorW) l_tempVector.w = l_tempCurrentVector.w;
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                element.materials[selectMaterial].SetVector(shaderVariable, l_tempVector);

                            }
                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetVector(shaderVariable, l_tempVector);

                            }
                        }
                        else
                        {
                            Shader.SetGlobalVector(shaderVariable, l_tempVector);
                        }
                    }

                    // At completion, the no-curve case writes endVector4, while the curve case
                    // writes the lerp at Evaluate(1), so it can differ from endVector4. Unflagged
                    // components are again kept from the material.
                    if (l_tempCurrentDeltaTimeVector4 / p_uiAnimation.Vector4AnimationTime >= 1f)
                    {
                        if (p_uiAnimation.element != null)
                        {
                            l_tempCurrentVector = element.materials[selectMaterial].GetVector(shaderVariable);
                        }

                        if (p_uiAnimation.HasGraphicTarget)
                            l_tempCurrentVector = RenderMaterial.GetVector(shaderVariable);

                        if (!l_usesCurve)
                        {
                            l_tempVector = p_uiAnimation.endVector4;
                        }
                        else
                        {
                            l_tempVector = Vector4.LerpUnclamped(p_uiAnimation.startVector4, p_uiAnimation.endVector4, p_uiAnimation.Vector4AnimationCurve.Evaluate(1));

                        }
                        if (!modifyVectorX) l_tempVector.x = l_tempCurrentVector.x;
                        if (!modifyVectorY) l_tempVector.y = l_tempCurrentVector.y;
                        if (!modifyVectorZ) l_tempVector.z = l_tempCurrentVector.z;
                        if (!modifyVectorW) l_tempVector.w = l_tempCurrentVector.w;
                        if (isLocal)
                        {
                            if (p_uiAnimation.element != null)
                            {
                                element.materials[selectMaterial].SetVector(shaderVariable, l_tempVector);

                            }
                            if (p_uiAnimation.HasGraphicTarget)
                            {
                                RenderMaterial.SetVector(shaderVariable, l_tempVector);

                            }
                        }
                        else
                        {
                            Shader.SetGlobalVector(shaderVariable, l_tempVector);
                        }
                        l_isVector4Complete = true;
                    }
                }

                // Time advances only after both channels are processed, so the first pass
                // evaluates at time 0.
                if (!useGameTime)
                {
                    if (!useUnscaledTime)
                        l_timeCounter += Time.deltaTime;
                    else
                        l_timeCounter += Time.unscaledDeltaTime;
                }
                else
                {
                    l_timeCounter += (useUnscaledTime ? GameTime.UnscaledDeltaTime : GameTime.DeltaTime);
                }

                yield return null;
            }
            // Signals completion to the waiter polling animCoroutine. This line is only reached
            // when the loop exits normally, not when the coroutine is stopped from outside.
            animCoroutine = null;
        }
    }
}
