// Stand-in for Oraycn.MFile's silent video maker (a commercial native encoder): the frames are
// handed to ffmpeg (found on PATH) through FFMpegCore and written as a video file without sound.
using FFMpegCore;
using FFMpegCore.Pipes;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Oraycn.MFile
{
    public enum VideoCodecType
    {
        MPEG4,
        H264
    }

    public enum VideoQuality
    {
        Low,
        Middle,
        High,
        Highest
    }

    public class SilenceVideoFileMaker
    {
        private BlockingCollection<IVideoFrame> frames;
        private Task writing;

        /// <summary>
        /// Frames that may wait for the encoder; AddVideoFrame blocks while the queue is full.
        /// </summary>
        public int VideoQueueSize { get; set; } = 100;

        public void Initialize(string path, VideoCodecType codec, int width, int height, int frameRate, VideoQuality quality)
        {
            frames = new BlockingCollection<IVideoFrame>();
            var source = new RawVideoPipeSource(frames.GetConsumingEnumerable()) { FrameRate = frameRate };
            // ffmpeg's quantiser: 1 best .. 31 worst.
            int quantiser = 31 - 10 * (int)quality;
            writing = Task.Run(() => FFMpegArguments.FromPipeInput(source)
                .OutputToFile(path, true, options => options
                    .WithVideoCodec(codec == VideoCodecType.MPEG4 ? "mpeg4" : "libx264")
                    .WithCustomArgument("-q:v " + quantiser + " -pix_fmt yuv420p"))
                .ProcessSynchronously());
            // A failed encoder takes no more frames: AddVideoFrame fails instead of waiting.
            writing.ContinueWith(task => frames.CompleteAdding(), TaskContinuationOptions.OnlyOnFaulted);
        }

        public void AddVideoFrame(Bitmap frame)
        {
            SpinWait.SpinUntil(() => frames.Count < VideoQueueSize || frames.IsAddingCompleted);
            frames.Add(new BitmapFrame(frame));
        }

        /// <summary>
        /// Ends the video; with waitFinished, returns when the file is written.
        /// </summary>
        public void Close(bool waitFinished)
        {
            frames.CompleteAdding();
            if (waitFinished)
            {
                writing.Wait();
            }
        }

        /// <summary>
        /// A frame as 32-bit BGRA rows, copied when it is queued.
        /// </summary>
        private class BitmapFrame : IVideoFrame
        {
            private readonly byte[] data;

            public BitmapFrame(Bitmap bitmap)
            {
                Width = bitmap.Width;
                Height = bitmap.Height;
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                data = new byte[Width * 4 * Height];
                for (int y = 0; y < Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(bits.Scan0 + y * bits.Stride, data, y * Width * 4, Width * 4);
                }
                bitmap.UnlockBits(bits);
            }

            public int Width { get; }
            public int Height { get; }
            public string PixelFormat => "bgra";

            public void Serialize(Stream pipe)
            {
                pipe.Write(data, 0, data.Length);
            }

            public Task SerializeAsync(Stream pipe, CancellationToken token)
            {
                return pipe.WriteAsync(data, 0, data.Length, token);
            }
        }
    }
}
