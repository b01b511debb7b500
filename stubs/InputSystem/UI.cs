// Stand-in for the Unity Input System (UnityEngine.InputSystem.UI): not Unity's code; the scene's UI input module, a holder of the actions asset it is given.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public InputActionAsset actionsAsset { get; set; }
    }
}
