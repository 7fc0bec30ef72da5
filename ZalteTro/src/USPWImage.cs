using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Pulsed-wave Doppler frame: the B frame and the spectrum with its audio.
    /// </summary>
    public class USPWImage : USEnhanceImage
    {
        public USRawPw rawPW;

        public override bool IsPWImage()
        {
            return true;
        }
    }

    /// <summary>
    /// Doppler gate and the spectrum history: pwLineCount lines of pwLineLength bins, oldest
    /// first, zero velocity in the middle bin. pwAudioData is 16-bit stereo PCM, forward flow on
    /// the left, reverse flow on the right.
    /// </summary>
    public class USRawPw
    {
        public int sampleStart;
        public int sampleEnd;
        public int sampleVolume;
        public int linePos;
        public int steerDegree;
        public int angle;
        public int gain;
        public int focusPos;
        public int audioSampleRate;
        public int pwLineCount;
        public int pwLineLength;
        public byte[] pwWaveData;
        public byte[] pwAudioData;

        /// <summary>
        /// The probe's audio block: a little-endian count of frames, then that many frames of
        /// forward and reverse 16-bit samples. Keeps the frames as PCM for the player.
        /// </summary>
        public void PrepareAudioData(byte[] audio)
        {
            int frames = Math.Min(audio[0] | (audio[1] << 8), (audio.Length - 2) / 4);
            pwAudioData = new byte[frames * 4];
            Array.Copy(audio, 2, pwAudioData, 0, pwAudioData.Length);
        }

        /// <summary>
        /// Grey image of the spectrum, one column per line. The baseline sits at baseLine quarters
        /// of the height (0..4), velocities above it are towards the probe; velocities past the
        /// top or bottom wrap round.
        /// </summary>
        public BitmapSource GetWaveBitmap(int baseLine)
        {
            int height = Math.Max(pwLineLength, 1);
            int width = Math.Max(Math.Min(pwLineCount, pwWaveData.Length / height), 1);
            byte[] pixels = new byte[width * height];
            int baseRow = height * baseLine / 4;
            for (int y = 0; y < height; y++)
            {
                int bin = ((height / 2 + baseRow - y) % height + height) % height;
                for (int x = 0; x < width && (x + 1) * height <= pwWaveData.Length; x++)
                {
                    pixels[y * width + x] = pwWaveData[x * height + bin];
                }
            }
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, pixels, width);
        }
    }
}
