// Stand-in for FMOD Studio's C# API (FMOD, FMOD.Studio): not FMOD's code; a plain audio device that keeps each event's state (playing, parameters, volume), VCA and bus volumes and global parameters, and writes what plays to the log.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    public class EventInstance
    {
        // Instances that have been started and not yet released, for buses to find.
        internal static readonly List<EventInstance> Live = new List<EventInstance>();

        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();
        private bool m_released;

        public string Path { get; }
        public PLAYBACK_STATE State { get; private set; } = PLAYBACK_STATE.STOPPED;
        public float Volume { get; private set; } = 1f;
        public bool Paused { get; private set; }
        public Vector3 Position { get; private set; }

        internal EventInstance(string path) { Path = path; }

        public bool isValid() => !m_released;

        public RESULT start()
        {
            if (m_released)
                return RESULT.ERR_INVALID_HANDLE;
            State = PLAYBACK_STATE.PLAYING;
            if (!Live.Contains(this))
                Live.Add(this);
            Debug.Log($"[FMOD] play {Path}{ParametersText()}");
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (m_released)
                return RESULT.ERR_INVALID_HANDLE;
            if (State != PLAYBACK_STATE.STOPPED)
                Debug.Log($"[FMOD] stop {Path} ({mode})");
            // Both stop modes end the event at once here. In FMOD, ALLOWFADEOUT first passes
            // through STOPPING while fades and releases play out.
            State = PLAYBACK_STATE.STOPPED;
            Live.Remove(this);
            return RESULT.OK;
        }

        // A released instance that is still playing plays to its end; here it ends at once.
        public RESULT release()
        {
            m_released = true;
            State = PLAYBACK_STATE.STOPPED;
            Live.Remove(this);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = State;
            return m_released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (m_released)
                return RESULT.ERR_INVALID_HANDLE;
            m_parameters[name] = value;
            if (State == PLAYBACK_STATE.PLAYING)
                Debug.Log($"[FMOD] {Path}: {name} = {value}");
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            // Only a parameter set on this instance is found here. FMOD also returns the default
            // value of any parameter the event defines.
            return m_parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT setVolume(float volume)
        {
            // Unlike FMOD, this returns OK even for a released instance.
            Volume = volume;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            Paused = paused;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(Vector3 position)
        {
            Position = position;
            return RESULT.OK;
        }

        // Without banks, an event is routed to the bus named by the first folder of its path (event:/Music/... -> bus:/Music); bus:/ is the master bus.
        internal bool IsOnBus(string busPath)
        {
            string l_folder = busPath.StartsWith("bus:/") ? busPath.Substring(5).TrimEnd('/') : busPath;
            return l_folder.Length == 0 || (Path != null && Path.StartsWith("event:/" + l_folder + "/"));
        }

        private string ParametersText()
        {
            if (m_parameters.Count == 0)
                return string.Empty;
            List<string> l_parts = new List<string>();
            foreach (KeyValuePair<string, float> l_pair in m_parameters)
                l_parts.Add($"{l_pair.Key}={l_pair.Value}");
            return " (" + string.Join(", ", l_parts) + ")";
        }
    }

    internal class Mixer
    {
        public readonly string Path;
        public float Volume = 1f;
        public bool Paused;
        public Mixer(string path) { Path = path; }
    }

    public struct VCA
    {
        internal Mixer m_mixer;

        public bool isValid() => m_mixer != null;

        public RESULT setVolume(float volume)
        {
            if (m_mixer == null)
                return RESULT.ERR_INVALID_HANDLE;
            m_mixer.Volume = volume;
            Debug.Log($"[FMOD] {m_mixer.Path} volume = {volume}");
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = m_mixer != null ? m_mixer.Volume : 0f;
            return m_mixer != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    public struct Bus
    {
        internal Mixer m_mixer;

        public bool isValid() => m_mixer != null;

        public RESULT setVolume(float volume)
        {
            if (m_mixer == null)
                return RESULT.ERR_INVALID_HANDLE;
            m_mixer.Volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = finalvolume = m_mixer != null ? m_mixer.Volume : 0f;
            return m_mixer != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (m_mixer == null)
                return RESULT.ERR_INVALID_HANDLE;
            m_mixer.Paused = paused;
            return RESULT.OK;
        }

        public RESULT stopAllEvents(STOP_MODE stopmode)
        {
            if (m_mixer == null)
                return RESULT.ERR_INVALID_HANDLE;
            foreach (EventInstance l_instance in EventInstance.Live.ToArray())
            {
                if (l_instance.IsOnBus(m_mixer.Path))
                    l_instance.stop(stopmode);
            }
            return RESULT.OK;
        }
    }

    public class System
    {
        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            m_parameters[name] = value;
            Debug.Log($"[FMOD] global {name} = {value}");
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            return m_parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}
