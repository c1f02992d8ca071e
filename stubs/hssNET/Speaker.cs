// Stand-in for the hssNET sound library. There is no audio device here: it plays
// nothing, but it reads the sound data and keeps time, so channels report playing
// for as long as the real sound would last.
using System;
using System.Diagnostics;

namespace hssNET
{
    public class Speaker
    {
        /// <summary>The value the real library returns when a sound cannot be played.</summary>
        public const int Failed = -1000;

        private Channel[] channels = new Channel[0];
        private int musicChannels = 0;
        private bool opened = false;

        /// <summary>Opens the (silent) device. Returns 0 on success.</summary>
        public int open(int rate, int bits, bool stereo, int musicChannels, int soundChannels)
        {
            if (rate <= 0 || bits <= 0 || musicChannels < 0 || soundChannels < 0)
            {
                return -1;
            }

            close();

            // Music channels come first, then sound channels.
            this.musicChannels = musicChannels;
            channels = new Channel[musicChannels + soundChannels];
            for (int i = 0; i < channels.Length; ++i)
            {
                channels[i] = new Channel();
            }

            opened = true;
            return 0;
        }

        public void close()
        {
            foreach (Channel c in channels)
            {
                c.stop();
            }

            channels = new Channel[0];
            musicChannels = 0;
            opened = false;
        }

        public int playSound(Sound sound)
        {
            return play(sound, musicChannels, channels.Length);
        }

        public int playMusic(Music music)
        {
            return play(music, 0, musicChannels);
        }

        /// <summary>
        /// Returns the channel with the given id. An unknown id gets a detached channel
        /// that is never playing, so calls on it do nothing.
        /// </summary>
        public Channel channel(int id)
        {
            if (id < 0 || id >= channels.Length)
            {
                return new Channel();
            }

            return channels[id];
        }

        private int play(Playable item, int first, int end)
        {
            if (!opened || item == null || !item.Loaded)
            {
                return Failed;
            }

            for (int i = first; i < end; ++i)
            {
                if (!channels[i].playing())
                {
                    channels[i].start(item);
                    return i;
                }
            }

            return Failed;
        }
    }

    public class Channel
    {
        private Playable item = null;
        private Stopwatch clock = new Stopwatch();
        private ushort vol = 64;

        internal Channel()
        {
        }

        internal void start(Playable item)
        {
            this.item = item;
            vol = 64;
            clock.Reset();
            clock.Start();
        }

        public void stop()
        {
            item = null;
            clock.Reset();
        }

        /// <summary>True until the sound's length has passed, unless it loops or was stopped.</summary>
        public bool playing()
        {
            if (item == null || !item.Loaded)
            {
                return false;
            }

            if (item.loop())
            {
                return true;
            }

            return clock.Elapsed.TotalSeconds < item.Seconds;
        }

        /// <summary>Sets the channel volume, 0..64. Larger values are clamped to 64.</summary>
        public void volume(ushort v)
        {
            vol = Math.Min(v, (ushort)64);
        }
    }
}
