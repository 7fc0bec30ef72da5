// Stand-in for the Oraycn.MPlayer audio/video player library. There is no sound output here: an
// audio player queues the PCM frames it is given and drains them at its sample rate, as a sound
// card would, and keeps a count of all it was given. SetAuthorizedUser records the user and
// checks nothing.
using System;
using System.Collections.Generic;

namespace Oraycn.MPlayer
{
    public enum AudioOutType
    {
        AODirectSound,
    }

    public interface IAudioPlayer : IDisposable
    {
        void Play(byte[] data);
        void Clear();
        int FrameCountInQueue { get; }
    }

    public static class GlobalUtil
    {
        private static string authorizedUser;

        public static void SetAuthorizedUser(string user, string password)
        {
            authorizedUser = user;
        }
    }

    public static class PlayerFactory
    {
        public static IAudioPlayer CreateAudioPlayer(AudioOutType outType, int sampleRate, int channels, int bitsPerSample, int frameDuration)
        {
            return new AudioPlayer(sampleRate, channels * bitsPerSample / 8);
        }
    }

    public class AudioPlayer : IAudioPlayer
    {
        private readonly int sampleRate;
        private readonly int bytesPerFrame;
        private readonly Queue<byte[]> queue = new Queue<byte[]>();
        private DateTime drained = DateTime.Now;

        /// <summary>
        /// Bytes of audio given to all players so far.
        /// </summary>
        public static long BytesPlayed { get; private set; }

        public AudioPlayer(int sampleRate, int bytesPerFrame)
        {
            this.sampleRate = sampleRate;
            this.bytesPerFrame = bytesPerFrame;
        }

        public void Play(byte[] data)
        {
            lock (queue)
            {
                Drain();
                queue.Enqueue(data);
                BytesPlayed += data.Length;
            }
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        public int FrameCountInQueue
        {
            get
            {
                lock (queue)
                {
                    Drain();
                    return queue.Count;
                }
            }
        }

        /// <summary>
        /// Drops the blocks that would have been played by now.
        /// </summary>
        private void Drain()
        {
            double seconds = (DateTime.Now - drained).TotalSeconds;
            drained = DateTime.Now;
            long bytes = (long)(seconds * sampleRate * bytesPerFrame);
            while (queue.Count > 0 && bytes >= queue.Peek().Length)
            {
                bytes -= queue.Dequeue().Length;
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }
}

// The video part of the library; the driver imports its namespace but uses none of its types.
namespace Oraycn.MPlayer.MVideo
{
    internal static class VideoNamespace
    {
    }
}
