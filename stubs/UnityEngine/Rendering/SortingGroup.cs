// Stand-in for the Unity engine (UnityEngine.Rendering.SortingGroup): not Unity's code; a holder of its sorting settings.
namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }
}
