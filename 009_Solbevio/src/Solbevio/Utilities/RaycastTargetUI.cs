using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Utilities
{
    /// <summary>
    /// This class is used to have a Widget without the graphical part.
    /// In the case here we will use it, to have a faster Widget that can block
    /// the UI. It's useful to avoid to use image that need to be able to
    /// be see (I need to have an image enabled to be "hitable")
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class RaycastTargetUI : Graphic
    {
        public override void SetMaterialDirty() { }
        public override void SetVerticesDirty() { }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // An empty mesh keeps it invisible while raycasts still hit its rect.
            vh.Clear();
        }
    }
}
