// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal.Light2D): not Unity's code; the game only imports its namespace.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
    }
}
