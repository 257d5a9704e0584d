// Stand-in for FMOD for Unity (FMOD, FMOD.Studio, FMODUnity): a sound device. It plays nothing; every event instance
// records the volume, 3D position and starts it was given, for the host to read through RuntimeManager.Instances.
using System;
using System.Collections.Generic;
using UnityEngine;

[assembly: EngineAssembly]

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
    public struct VECTOR { public float x, y, z; }
    public struct ATTRIBUTES_3D { public VECTOR position, velocity, forward, up; }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    /// <summary>What one event instance was asked to do.</summary>
    public sealed class EventRecord
    {
        public string path;
        public float volume = 1f;
        public Vector3 position;
        public int starts;
        public bool playing;
        public bool released;
    }

    public struct EventInstance
    {
        internal EventRecord m_record;
        public EventRecord record => m_record;
        public bool isValid() => m_record != null && !m_record.released;
        RESULT Do(Action<EventRecord> a) { if (!isValid()) return RESULT.ERR_INVALID_HANDLE; a(m_record); return RESULT.OK; }
        public RESULT start() => Do(r => { r.starts++; r.playing = true; });
        /// <summary>
        /// The stop mode is ignored and playback ends at once, where FMOD with ALLOWFADEOUT lets
        /// the event fade out first.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(r => r.playing = false);
        public RESULT release() => Do(r => r.released = true);
        public RESULT setVolume(float volume) => Do(r => r.volume = volume);
        public RESULT getVolume(out float volume) { volume = isValid() ? m_record.volume : 0; return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) =>
            Do(r => r.position = new Vector3(attributes.position.x, attributes.position.y, attributes.position.z));
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            // Only PLAYING or STOPPED is reported here; FMOD also reports STARTING, STOPPING and
            // SUSTAINING.
            state = isValid() && m_record.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [Serializable]
    public struct EventReference
    {
        public string Path;
        public bool IsNull => string.IsNullOrEmpty(Path);
        public override string ToString() => Path;
    }

    public static class RuntimeManager
    {
        /// <summary>Every instance created, in order.</summary>
        public static readonly List<EventRecord> Instances = new List<EventRecord>();
        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Path);
        /// <summary>
        /// Any path gives a usable instance here, whereas FMOD for Unity throws when no loaded bank
        /// defines the event.
        /// </summary>
        public static EventInstance CreateInstance(string path)
        {
            var record = new EventRecord { path = path };
            Instances.Add(record);
            return new EventInstance { m_record = record };
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 pos) =>
            new FMOD.ATTRIBUTES_3D { position = new FMOD.VECTOR { x = pos.x, y = pos.y, z = pos.z }, forward = new FMOD.VECTOR { z = 1 }, up = new FMOD.VECTOR { y = 1 } };
        public static FMOD.ATTRIBUTES_3D To3DAttributes(GameObject go) => To3DAttributes(go.transform.position);
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform t) => To3DAttributes(t.position);
    }

    public enum EmitterGameEvent { None, ObjectStart, ObjectDestroy, ObjectEnable, ObjectDisable }

    /// <summary>Holds one instance of its event, made when first asked for; plays on its game event.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        [NonSerialized] EventInstance m_instance;
        public EventInstance EventInstance => m_instance.isValid() ? m_instance : m_instance = RuntimeManager.CreateInstance(EventReference);
        public void Play() => EventInstance.start();
        public void Stop() { if (m_instance.isValid()) m_instance.stop(STOP_MODE.ALLOWFADEOUT); }
        public bool IsPlaying() => m_instance.isValid() && m_instance.record.playing;
        void Start() => On(EmitterGameEvent.ObjectStart);
        void OnEnable() => On(EmitterGameEvent.ObjectEnable);
        void OnDisable() => On(EmitterGameEvent.ObjectDisable);
        void OnDestroy() => On(EmitterGameEvent.ObjectDestroy);
        void On(EmitterGameEvent e) { if (PlayEvent == e) Play(); if (StopEvent == e) Stop(); }
    }
}
