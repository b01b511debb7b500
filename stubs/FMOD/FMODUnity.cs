// Stand-in for FMOD for Unity (FMODUnity): not FMOD's code; event references, the runtime manager and the event emitter component, on the plain audio device of FMODStudio.cs.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public Guid Guid;
        public string Path;

        public bool IsNull => Guid == Guid.Empty && string.IsNullOrEmpty(Path);

        public override string ToString() => string.IsNullOrEmpty(Path) ? Guid.ToString() : Path;
    }

    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Mixer> s_mixers = new Dictionary<string, Mixer>();

        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System();

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            // Any reference makes an instance here, even an unknown or null one. FMOD for Unity
            // throws EventNotFoundException for an event it cannot find.
            return new EventInstance(eventReference.ToString());
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            EventInstance l_instance = CreateInstance(eventReference);
            l_instance.set3DAttributes(position);
            l_instance.start();
            l_instance.release();
        }

        public static VCA GetVCA(string path) => new VCA { m_mixer = GetMixer(path) };

        public static Bus GetBus(string path) => new Bus { m_mixer = GetMixer(path) };

        private static Mixer GetMixer(string path)
        {
            if (!s_mixers.TryGetValue(path, out Mixer l_mixer))
                s_mixers[path] = l_mixer = new Mixer(path);
            return l_mixer;
        }
    }

    // The game events on which an emitter plays (those that a scene's emitters use).
    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;

        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

        public EventInstance EventInstance { get; private set; }

        public void Play()
        {
            if (EventReference.IsNull)
                return;
            if (EventInstance == null || !EventInstance.isValid())
            {
                EventInstance = RuntimeManager.CreateInstance(EventReference);
                foreach (KeyValuePair<string, float> l_pair in m_parameters)
                    EventInstance.setParameterByName(l_pair.Key, l_pair.Value);
            }
            if (transform != null)
                EventInstance.set3DAttributes(transform.position);
            EventInstance.start();
        }

        public void Stop()
        {
            if (EventInstance == null || !EventInstance.isValid())
                return;
            EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
            EventInstance.release();
        }

        public bool IsPlaying()
        {
            if (EventInstance == null || !EventInstance.isValid())
                return false;
            EventInstance.getPlaybackState(out PLAYBACK_STATE l_state);
            return l_state != PLAYBACK_STATE.STOPPED;
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            m_parameters[name] = value;
            if (EventInstance != null && EventInstance.isValid())
                EventInstance.setParameterByName(name, value, ignoreseekspeed);
        }

        private void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart)
                Play();
        }

        private void OnDestroy()
        {
            Stop();
        }
    }
}
