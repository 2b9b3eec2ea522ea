// Stand-in for the FMOD Ex sound system's managed API (namespace FMOD), whose native
// library cannot be had. It plays through MonoGame's SoundEffect / SoundEffectInstance.
// Written from the game's own calls: it holds only the members the game uses, next to
// src/FMOD/FMOD.cs (VERSION, TAG, Factory), which it compiles with.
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

        /// <summary>Loads a WAV file.</summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            if (!File.Exists(name))
            {
                return RESULT.ERR_FILE_NOTFOUND;
            }
            try
            {
                using (FileStream stream = File.OpenRead(name))
                {
                    // Only formats that SoundEffect.FromStream accepts can be loaded, unlike FMOD,
                    // which also opens MP3 or Ogg.
                    sound = new Sound { Effect = SoundEffect.FromStream(stream) };
                }
                return RESULT.OK;
            }
            catch (Exception)
            {
                // Not a readable PCM WAV, or no audio device.
                return RESULT.ERR_FILE_BAD;
            }
        }

        /// <summary>Starts the sound on a new channel.</summary>
        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            if (sound == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            // The paused argument is ignored and playback always starts at once, unlike FMOD,
            // which leaves the channel paused when it is true.
            channel = new Channel(sound.Effect);
            return RESULT.OK;
        }
    }

    /// <summary>A loaded sound: holds the SoundEffect.</summary>
    public class Sound
    {
        internal SoundEffect Effect;
    }

    /// <summary>One playing of a sound, through a SoundEffectInstance.</summary>
    public class Channel
    {
        private readonly SoundEffectInstance instance;
        private readonly TimeSpan duration;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private bool stopped;

        internal Channel(SoundEffect effect)
        {
            duration = effect.Duration;
            instance = effect.CreateInstance();
            instance.Play();
        }

        public RESULT setVolume(float volume)
        {
            instance.Volume = Math.Clamp(volume, 0f, 1f);
            return RESULT.OK;
        }

        /// <summary>True until the sound has played its length or was stopped; goes by the elapsed
        /// time as well as the instance's state, so that it also ends where audio is not rendered.</summary>
        public RESULT isPlaying(ref bool isplaying)
        {
            isplaying = !stopped && instance.State == SoundState.Playing && clock.Elapsed < duration;
            return RESULT.OK;
        }

        public RESULT stop()
        {
            stopped = true;
            instance.Stop(true);
            return RESULT.OK;
        }
    }
}
