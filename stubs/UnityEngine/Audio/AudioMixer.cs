// Stand-in for the Unity engine (UnityEngine.Audio.AudioMixer): not Unity's code; the game only imports its namespace.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
