// Stand-in for the Unity engine (Animator): not Unity's code; the game only holds a reference to one.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
    }
}
