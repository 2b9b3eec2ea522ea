// Stand-in for the FMOD Ex sound system's managed API (namespace FMOD), whose native
// library cannot be had. It plays through MonoGame's SoundEffect / SoundEffectInstance.
// Written from the game's own calls: it holds only the members the game uses, next to
// src/Streamstep/FMODWrapper/FMOD.cs (VERSION, TAG, Factory), which it compiles with.
#nullable disable

using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_BAD,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE
    }

    // Only named by the TAG struct in FMOD.cs.
    public enum TAGTYPE
    {
        UNKNOWN
    }

    public enum TAGDATATYPE
    {
        BINARY
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0
    }

    public enum CHANNELINDEX
    {
        FREE = -1
    }

    public enum INITFLAGS
    {
        NORMAL = 0
    }

    /// <summary>The sound system: loads sounds and starts them on channels.</summary>
    public class System
    {
        private IntPtr rawHandle;

        /// <summary>Called by Factory.System_Create with the native handle; kept, never used.</summary>
        public void setRaw(IntPtr raw)
        {
            rawHandle = raw;
        }

        public RESULT init(int maxchannels, INITFLAGS flags, IntPtr extradriverdata)
        {
            return RESULT.OK;
        }

        /// <summary>Loads a WAV file. A relative name is looked up in the working directory,
        /// then beside the game's executable.</summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            string path = FindFile(name);
            if (path == null)
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    sound = new Sound(SoundEffect.FromStream(stream));
                }
                return RESULT.OK;
            }
            catch (Exception)
            {
                // Not a readable PCM WAV, or the file could not be opened.
                return RESULT.ERR_FILE_BAD;
            }
        }

        /// <summary>Starts the sound on a new channel (unless paused).</summary>
        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (sound == null || sound.Effect == null || sound.Effect.IsDisposed)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            channel = new Channel(sound, paused);
            return RESULT.OK;
        }

        private static string FindFile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (File.Exists(name))
            {
                return name;
            }
            if (!Path.IsPathRooted(name))
            {
                string besideExe = Path.Combine(AppContext.BaseDirectory, name);
                if (File.Exists(besideExe))
                {
                    return besideExe;
                }
            }
            return null;
        }
    }

    /// <summary>A loaded sound: holds the SoundEffect.</summary>
    public class Sound
    {
        internal Sound(SoundEffect effect)
        {
            Effect = effect;
        }

        internal SoundEffect Effect { get; }
    }

    /// <summary>One playing of a sound, through a SoundEffectInstance.</summary>
    public class Channel
    {
        private readonly Sound sound;
        private SoundEffectInstance instance;
        private readonly Stopwatch clock = new Stopwatch();
        private readonly bool paused;
        private bool stopped;

        internal Channel(Sound sound, bool paused)
        {
            this.sound = sound;
            this.paused = paused;
            try
            {
                instance = sound.Effect.CreateInstance();
                if (!paused)
                {
                    instance.Play();
                }
            }
            catch (Exception)
            {
                // No voice to be had: the channel still keeps the sound's time,
                // so whatever waits for it (subtitles) lasts as long as the sound.
                instance = null;
            }
            if (!paused)
            {
                clock.Start();
            }
        }

        public RESULT setVolume(float volume)
        {
            if (instance != null && !stopped)
            {
                try
                {
                    instance.Volume = Math.Clamp(volume, 0f, 1f);
                }
                catch (ObjectDisposedException)
                {
                }
            }
            return RESULT.OK;
        }

        /// <summary>True from playSound until the sound has played its length or was stopped.
        /// Goes by the elapsed time as well as the instance's state, so that it also ends
        /// where audio is not really rendered.</summary>
        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = CheckPlaying();
            return RESULT.OK;
        }

        public RESULT stop()
        {
            Finish();
            return RESULT.OK;
        }

        private bool CheckPlaying()
        {
            if (stopped)
            {
                return false;
            }
            if (paused)
            {
                // Never started (the game has no call that unpauses); FMOD reports
                // a paused channel as playing.
                return true;
            }
            bool instanceDone = false;
            if (instance != null)
            {
                try
                {
                    instanceDone = instance.State == SoundState.Stopped;
                }
                catch (ObjectDisposedException)
                {
                    instanceDone = true;
                }
            }
            if (instanceDone || clock.Elapsed >= sound.Effect.Duration)
            {
                Finish();
                return false;
            }
            return true;
        }

        private void Finish()
        {
            if (stopped)
            {
                return;
            }
            stopped = true;
            clock.Stop();
            if (instance != null)
            {
                try
                {
                    instance.Stop(true);
                    instance.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
                instance = null;
            }
        }
    }
}
