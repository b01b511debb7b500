// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset): not Unity's code; a holder of its render scale.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        private float m_renderScale = 1f;

        // Unity keeps the render scale within 0.1 to 2.
        public float renderScale { get => m_renderScale; set => m_renderScale = Mathf.Clamp(value, 0.1f, 2f); }
    }
}
