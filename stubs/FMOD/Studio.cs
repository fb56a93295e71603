// Stand-in for FMOD's C# API (namespaces FMOD and FMOD.Studio): event instances, VCAs and global parameters keep what is set; no sound.
using System;
using System.Collections.Generic;
using FMODUnity;

namespace FMOD
{
    public enum RESULT { OK }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING = 0, STOPPED = 2, STOPPING = 4 }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public delegate RESULT EVENT_CALLBACK(int type, IntPtr eventInstance, IntPtr parameters);

    /// <summary>
    /// A null handle still gets OK here; FMOD returns an invalid-handle error for it.
    /// </summary>
    public struct EventInstance
    {
        internal FmodInstanceRecord rec;
        internal bool IsValid => rec != null && !rec.Released;
        public RESULT start() { if (rec != null) { rec.Started = true; rec.Stopped = false; rec.StartCount++; } return RESULT.OK; }
        /// <summary>
        /// The mode is ignored and the state turns STOPPED at once, where FMOD reports STOPPING
        /// during an ALLOWFADEOUT fade.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { if (rec != null) rec.Stopped = true; return RESULT.OK; }
        public RESULT release() { if (rec != null) rec.Released = true; return RESULT.OK; }
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) { if (rec != null) rec.Parameters[name] = value; return RESULT.OK; }
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = rec != null && rec.Started && !rec.Stopped ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        internal string path;
        public RESULT setVolume(float volume) { RuntimeManager.VcaVolumes[path ?? ""] = volume; return RESULT.OK; }
    }

    /// <summary>The Studio system: only the global parameters.</summary>
    public struct System
    {
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) { RuntimeManager.GlobalParameters[name] = value; return RESULT.OK; }
        public RESULT getParameterByName(string name, out float value) { RuntimeManager.GlobalParameters.TryGetValue(name, out value); return RESULT.OK; }
    }
}
