using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Digital scan converter: draws a frame's lines and samples as the picture on screen. Every
    /// probe is a sector (a linear array one of a very large radius): line i points at
    /// (i / (lineCount - 1) - 0.5) * sectorAngle from the axis, sample j lies deadRegion +
    /// j * SampleScale(zoom) mm from the centre. The picture of the displayed depth is fitted into
    /// the destination size; M_dbScalePixel is its millimetres per pixel. Named instances, one per
    /// viewer area ("GeneralViewerDSCor", "BM_DSC").
    /// </summary>
    public class USDSCor
    {
        public class USPoint
        {
            public double X;
            public double Y;

            public USPoint()
            {
            }

            public USPoint(double x, double y)
            {
                X = x;
                Y = y;
            }
        }

        private static readonly Dictionary<string, USDSCor> instances = new Dictionary<string, USDSCor>();

        public double M_dbScalePixel = 1;

        private int destWidth = 1;
        private int destHeight = 1;
        private int lineCount = 1;
        private int sampleCount = 1;
        private int shownSamples = 1;
        private double radius;
        private double sectorAngle;
        private double sampleScale = 1;
        private double top;
        // The (line, sample) each destination pixel shows, or a negative line outside the picture;
        // kept per probe, zoom and size, so going back to a zoom needs no new table.
        private float[] pixelLines;
        private float[] pixelSamples;
        private readonly Dictionary<string, float[][]> tables = new Dictionary<string, float[][]>();
        private readonly object tableLock = new object();

        public static USDSCor GetInstance(string name)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(name, out USDSCor instance))
                {
                    instance = new USDSCor();
                    instances[name] = instance;
                }
                return instance;
            }
        }

        public void SetDestSize(int width, int height)
        {
            destWidth = Math.Max(1, width);
            destHeight = Math.Max(1, height);
        }

        public int GetDscWidth()
        {
            return destWidth;
        }

        public int GetDscHeight()
        {
            return destHeight;
        }

        /// <summary>
        /// Screen pixels per millimetre.
        /// </summary>
        public double GetScaleExpand()
        {
            return 1 / M_dbScalePixel;
        }

        public void ResetCurrentDSConverter(USRawImage rawImage)
        {
            ResetCurrentDSConverter(rawImage.probeCap, rawImage.zoom);
        }

        /// <summary>
        /// Takes the probe's geometry at the zoom and makes (or finds) the pixel table.
        /// </summary>
        public void ResetCurrentDSConverter(USProbe probe, int zoom)
        {
            lock (tableLock)
            {
                USProbe.IMAGING_PARAMETER param = probe.getImagingParameterWithZoom(zoom);
                lineCount = Math.Max(2, param.lineCount);
                sampleCount = Math.Max(2, param.sampleCount);
                radius = param.deadRegion;
                sectorAngle = param.sectorAngle;
                sampleScale = probe.SampleScale(zoom);
                shownSamples = param.usingSample[zoom] > 0 ? Math.Min(sampleCount, param.usingSample[zoom]) : sampleCount;
                double half = sectorAngle / 2;
                double far = radius + (shownSamples - 1) * sampleScale;
                top = radius * Math.Cos(half);
                double width = 2 * far * Math.Sin(half);
                double height = far - top;
                M_dbScalePixel = Math.Max(width / destWidth, height / destHeight);

                string key = probe.probeType + "/" + zoom + "/" + destWidth + "x" + destHeight;
                if (!tables.TryGetValue(key, out float[][] table))
                {
                    table = new float[][] { new float[destWidth * destHeight], new float[destWidth * destHeight] };
                    for (int y = 0; y < destHeight; y++)
                    {
                        for (int x = 0; x < destWidth; x++)
                        {
                            USPoint point = ReDSCMap(new USPoint(x, y));
                            bool inside = point.X >= 0 && point.X <= lineCount - 1 && point.Y >= 0 && point.Y <= shownSamples - 1;
                            table[0][y * destWidth + x] = inside ? (float)point.X : -1;
                            table[1][y * destWidth + x] = (float)point.Y;
                        }
                    }
                    tables[key] = table;
                }
                pixelLines = table[0];
                pixelSamples = table[1];
            }
        }

        /// <summary>
        /// The centre of the probe's arc on screen (above the picture).
        /// </summary>
        public USPoint GetCenterPoint()
        {
            return new USPoint(destWidth / 2.0, -top / M_dbScalePixel);
        }

        public USPoint DscMap(USPoint point)
        {
            return SteerDscMap(point, 0);
        }

        public USPoint ReDSCMap(USPoint point)
        {
            return SteerReDSCMap(point, 0);
        }

        /// <summary>
        /// (line, sample) to screen, for beams steered by steer degrees off their line.
        /// </summary>
        public USPoint SteerDscMap(USPoint point, double steer)
        {
            double angle = LineAngle(point.X);
            double beam = angle + steer * Math.PI / 180;
            double depth = point.Y * sampleScale;
            double x = radius * Math.Sin(angle) + depth * Math.Sin(beam);
            double y = radius * Math.Cos(angle) + depth * Math.Cos(beam);
            return new USPoint(destWidth / 2.0 + x / M_dbScalePixel, (y - top) / M_dbScalePixel);
        }

        /// <summary>
        /// Screen to (line, sample), for beams steered by steer degrees off their line.
        /// </summary>
        public USPoint SteerReDSCMap(USPoint point, double steer)
        {
            double x = (point.X - destWidth / 2.0) * M_dbScalePixel;
            double y = point.Y * M_dbScalePixel + top;
            if (steer == 0)
            {
                return new USPoint((Math.Atan2(x, y) / AngleOrOne() + 0.5) * (lineCount - 1), (Math.Sqrt(x * x + y * y) - radius) / sampleScale);
            }
            // A steered beam from the arc point at angle a: find a by bisection so that the point
            // lies on that beam.
            double s = steer * Math.PI / 180;
            double low = -Math.PI / 2, high = Math.PI / 2;
            for (int i = 0; i < 60; i++)
            {
                double a = (low + high) / 2;
                double side = (x - radius * Math.Sin(a)) * Math.Cos(a + s) - (y - radius * Math.Cos(a)) * Math.Sin(a + s);
                if (side > 0) low = a; else high = a;
            }
            double found = (low + high) / 2;
            double dx = x - radius * Math.Sin(found), dy = y - radius * Math.Cos(found);
            return new USPoint((found / AngleOrOne() + 0.5) * (lineCount - 1), Math.Sqrt(dx * dx + dy * dy) / sampleScale);
        }

        private double AngleOrOne()
        {
            return sectorAngle == 0 ? 1 : sectorAngle;
        }

        private double LineAngle(double line)
        {
            return (line / (lineCount - 1) - 0.5) * sectorAngle;
        }

        /// <summary>
        /// The B image in grey, each pixel interpolated between its two nearest lines and samples.
        /// </summary>
        public ImageSource DscImage(USRawImage rawImage)
        {
            ResetCurrentDSConverter(rawImage);
            byte[] raw = rawImage.rawData ?? new byte[0];
            byte[] pixels = new byte[destWidth * destHeight];
            for (int i = 0; i < pixels.Length; i++)
            {
                float line = pixelLines[i];
                if (line < 0)
                {
                    continue;
                }
                int l = (int)line, s = (int)pixelSamples[i];
                double fl = line - l, fs = pixelSamples[i] - s;
                int l1 = Math.Min(l + 1, lineCount - 1), s1 = Math.Min(s + 1, sampleCount - 1);
                double value = Sample(raw, l, s) * (1 - fl) * (1 - fs) + Sample(raw, l1, s) * fl * (1 - fs)
                             + Sample(raw, l, s1) * (1 - fl) * fs + Sample(raw, l1, s1) * fl * fs;
                pixels[i] = (byte)value;
            }
            return Bitmap(PixelFormats.Gray8, pixels, destWidth);
        }

        private byte Sample(byte[] raw, int line, int sample)
        {
            int index = line * sampleCount + sample;
            return index < raw.Length ? raw[index] : (byte)0;
        }

        private BitmapSource Bitmap(PixelFormat format, Array pixels, int stride)
        {
            BitmapSource bitmap = BitmapSource.Create(destWidth, destHeight, 96, 96, format, null, pixels, stride);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// The colour overlay over the box: each pixel of lines lineStart..lineEnd and samples
        /// sampleStart..sampleEnd takes the value of its line and sample in data, whose rows hold
        /// one line each; the rest is transparent.
        /// </summary>
        private ImageSource Overlay(USRawImage image, Array data, int lineStart, int lineEnd, int sampleStart, int sampleEnd, Func<int, uint> color)
        {
            ResetCurrentDSConverter(image);
            uint[] pixels = new uint[destWidth * destHeight];
            int lines = Math.Max(1, lineEnd - lineStart + 1);
            int perLine = data == null ? 0 : data.Length / lines;
            int offset = perLine >= sampleCount ? 0 : sampleStart;
            for (int i = 0; i < pixels.Length && perLine > 0; i++)
            {
                float line = pixelLines[i];
                int l = (int)(line + 0.5f), s = (int)(pixelSamples[i] + 0.5f);
                if (line < 0 || l < lineStart || l > lineEnd || s < sampleStart || s > sampleEnd || s - offset >= perLine)
                {
                    continue;
                }
                int value = Convert.ToInt32(data.GetValue((l - lineStart) * perLine + s - offset));
                pixels[i] = value == 0 ? 0 : color(value);
            }
            return Bitmap(PixelFormats.Bgra32, pixels, destWidth * 4);
        }

        // Flow towards the probe in red, away in blue, brighter with speed.
        private static uint ColorOf(int velocity)
        {
            uint level = (uint)Math.Min(255, Math.Abs(velocity) * 2);
            return velocity > 0 ? 0xFF000000 | (level << 16) : 0xFF000000 | level;
        }

        // Power in orange, brighter with power.
        private static uint PowerOf(int power)
        {
            uint level = (uint)Math.Min(255, power);
            return 0xFF000000 | (level << 16) | ((level / 2) << 8);
        }

        public ImageSource DscColorImage(USColorImage image)
        {
            USRawColor raw = image.rawColor;
            return Overlay(image, raw.interpolatedColorData ?? raw.colorData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd, ColorOf);
        }

        public ImageSource DscColorExImage(USColorExImage image)
        {
            USRawExColor raw = image.rawColor;
            return Overlay(image, raw.procedColorData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd, ColorOf);
        }

        public ImageSource DscPowerImage(USPowerImage image)
        {
            USRawPower raw = image.rawPower;
            return Overlay(image, raw.interpolatedPowerData ?? raw.powerData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd, PowerOf);
        }

        public ImageSource DscPowerExImage(USPowerExImage image)
        {
            USRawExPower raw = image.rawPower;
            return Overlay(image, raw.procedPowerData, raw.lineStart, raw.lineEnd, raw.sampleStart, raw.sampleEnd, PowerOf);
        }

        private static ImageSource Bar(Func<int, uint> color)
        {
            uint[] pixels = new uint[256];
            for (int i = 0; i < 256; i++)
            {
                pixels[i] = color(i);
            }
            BitmapSource bitmap = BitmapSource.Create(1, 256, 96, 96, PixelFormats.Bgra32, null, pixels, 4);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// Grey levels from white (top) to black.
        /// </summary>
        public ImageSource GetGrayBar(USProbe probe)
        {
            return Bar(i => 0xFF000000 | (uint)(255 - i) * 0x010101);
        }

        /// <summary>
        /// Velocities from fastest towards the probe (top) to fastest away.
        /// </summary>
        public ImageSource PseudoColorBar()
        {
            return Bar(i => ColorOf(127 - i));
        }

        public ImageSource PseudoPowerBar()
        {
            return Bar(i => PowerOf(255 - i));
        }
    }
}
