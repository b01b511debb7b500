// Stand-in for the Unity engine (UnityEngine.Rendering.GraphicsSettings, RenderPipelineAsset): not Unity's code; the project's
// render pipeline is the Universal one, so the current pipeline is a URP asset that holds its settings. Nothing is drawn.
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        private static RenderPipelineAsset s_pipeline;

        public static RenderPipelineAsset currentRenderPipeline
        {
            get
            {
                if (s_pipeline == null)
                {
                    s_pipeline = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
                    s_pipeline.name = "UniversalRP";
                }
                return s_pipeline;
            }
        }
    }
}
