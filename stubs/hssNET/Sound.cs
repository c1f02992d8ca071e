// Stand-in for the hssNET sound library. There is no audio device here: it plays
// nothing, but it reads the sound data and keeps time, so channels report playing
// for as long as the real sound would last.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace hssNET
{
    /// <summary>What a channel plays: the copied data, its length and whether it loops.</summary>
    public abstract class Playable : IDisposable
    {
        protected byte[] data = null;
        protected double seconds = 0;
        private bool looping = false;

        internal bool Loaded { get { return data != null; } }
        internal double Seconds { get { return seconds; } }

        public void loop(bool on)
        {
            looping = on;
        }

        public bool loop()
        {
            return looping;
        }

        public void Dispose()
        {
            data = null;
        }
    }

    /// <summary>A RIFF/WAVE sound effect.</summary>
    public class Sound : Playable
    {
        /// <summary>Reads a WAV file from memory and copies it. Returns 0 if it is valid.</summary>
        public int load(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero || Tag(ptr, 0) != "RIFF" || Tag(ptr, 8) != "WAVE")
            {
                return -1;
            }

            // The RIFF size covers everything after the first 8 bytes.
            int total = Marshal.ReadInt32(ptr, 4) + 8;
            if (total < 12)
            {
                return -1;
            }

            int rate = 0, channels = 0, bits = 0, dataBytes = -1;
            int pos = 12;
            while (pos + 8 <= total)
            {
                string id = Tag(ptr, pos);
                int size = Marshal.ReadInt32(ptr, pos + 4);
                if (size < 0 || pos + 8 + size > total)
                {
                    return -1;
                }

                if (id == "fmt " && size >= 16)
                {
                    channels = Marshal.ReadInt16(ptr, pos + 10);
                    rate = Marshal.ReadInt32(ptr, pos + 12);
                    bits = Marshal.ReadInt16(ptr, pos + 22);
                }
                else if (id == "data")
                {
                    dataBytes = size;
                }

                // Chunks are padded to an even length.
                pos += 8 + size + (size & 1);
            }

            int bytesPerSecond = rate * channels * bits / 8;
            if (bytesPerSecond <= 0 || dataBytes < 0)
            {
                return -1;
            }

            data = new byte[total];
            Marshal.Copy(ptr, data, 0, total);
            seconds = (double)dataBytes / bytesPerSecond;
            return 0;
        }

        internal static string Tag(IntPtr ptr, int offset)
        {
            byte[] b = new byte[4];
            Marshal.Copy(IntPtr.Add(ptr, offset), b, 0, 4);
            return Encoding.ASCII.GetString(b);
        }
    }

    /// <summary>A ProTracker MOD song.</summary>
    public class Music : Playable
    {
        private static readonly string[] Signatures =
            { "M.K.", "M!K!", "4CHN", "6CHN", "8CHN", "FLT4", "FLT8" };

        /// <summary>Reads a MOD file from memory and copies it. Returns 0 if it is valid.</summary>
        public int load(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return -1;
            }

            string sig = Sound.Tag(ptr, 1080);
            int channels = 4;
            if (Array.IndexOf(Signatures, sig) < 0)
            {
                channels = 0;
            }
            else if (sig == "6CHN")
            {
                channels = 6;
            }
            else if (sig == "8CHN" || sig == "FLT8")
            {
                channels = 8;
            }

            int songLength = Marshal.ReadByte(ptr, 950);
            if (channels == 0 || songLength < 1 || songLength > 128)
            {
                return -1;
            }

            // The pattern count is one more than the highest entry in the order table.
            int patterns = 0;
            for (int i = 0; i < 128; ++i)
            {
                patterns = Math.Max(patterns, Marshal.ReadByte(ptr, 952 + i) + 1);
            }

            // Keep the header and the pattern data. Sample data is left out: nothing is played,
            // and some files are cut short there, so reading it could run past the buffer.
            int total = 1084 + patterns * 64 * channels * 4;
            data = new byte[total];
            Marshal.Copy(ptr, data, 0, total);

            // Default speed 6 ticks per row at 125 BPM (0.02 s per tick), 64 rows per pattern.
            seconds = songLength * 64 * 6 * 0.02;
            return 0;
        }
    }
}
