using System;
using System.Collections.Generic;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Spatial compounding. The probe sends frames steered straight, to one side and to the
    /// other; each steered frame is resampled onto the straight frame's grid, and once a frame of
    /// every steer has come, each new frame gives the average of the latest frame of each steer.
    /// A steer that comes again before the others ends the set with the steers that did come.
    /// Linear arrays are handled as a face of very large radius.
    /// </summary>
    public class USCompounder
    {
        private int lineCount;
        private int sampleCount;
        private double radius;          // radius of the probe face (mm)
        private double lineAngle;       // angle between two lines (radians)
        private float[] sampleScales;   // depth of one sample per zoom (mm)
        private bool checkFrame = false;
        private bool checkSequence = false;
        private int zoomOfSet = -1;

        private readonly Dictionary<int, KeyValuePair<byte[], Resampler>> frames = new Dictionary<int, KeyValuePair<byte[], Resampler>>();
        private readonly Dictionary<long, Resampler> resamplers = new Dictionary<long, Resampler>();

        /// <summary>
        /// Linear array of lines lines, pitch mm apart, steered by angle (radians).
        /// </summary>
        public void InitWithParams(int lines, int samples, float pitch, float angle, float[] sampleScales)
        {
            Init(lines, samples, USProbe.LINEAR_PROBE_DEAD_REGION, pitch / USProbe.LINEAR_PROBE_DEAD_REGION, sampleScales);
        }

        public void initWithLine(int lines, int samples, float pitch, float angle, float[] sampleScales)
        {
            InitWithParams(lines, samples, pitch, angle, sampleScales);
        }

        /// <summary>
        /// Convex array: face radius (mm), sector angle and steer angle (radians).
        /// </summary>
        public void initWithLine(int lines, int samples, double radius, double sectorAngle, double steerAngle, float[] sampleScales)
        {
            Init(lines, samples, radius, lines > 1 ? sectorAngle / (lines - 1) : 0, sampleScales);
        }

        public void InitWithProbe(USProbe probe)
        {
            USEnhanceProbe enhance = (USEnhanceProbe)probe;
            float[] scales = new float[4];
            for (int i = 0; i < scales.Length; i++)
            {
                scales[i] = probe.SampleScale(i);
            }
            InitWithParams(probe.LineCount(), probe.SampleCount(), enhance.GetPitch(), enhance.GetCompoundAngle(), scales);
        }

        private void Init(int lines, int samples, double radius, double lineAngle, float[] sampleScales)
        {
            lock (frames)
            {
                lineCount = lines;
                sampleCount = samples;
                this.radius = radius;
                this.lineAngle = lineAngle;
                this.sampleScales = sampleScales;
                frames.Clear();
                resamplers.Clear();
            }
        }

        /// <summary>
        /// checkFrame passes frames of the wrong size through untouched; checkSequence starts the
        /// set again when a steer repeats before every steer has come.
        /// </summary>
        public void EnableCompoundCheck(bool checkFrame, bool checkSequence)
        {
            this.checkFrame = checkFrame;
            this.checkSequence = checkSequence;
        }

        /// <summary>
        /// Takes a frame steered by steerDeg degrees; returns the compound frame, or null while a
        /// steer is still missing. A new zoom starts a new set.
        /// </summary>
        public virtual byte[] FlushFrameEx(byte[] rawData, int steerDeg, int zoom)
        {
            if (rawData == null || rawData.Length != lineCount * sampleCount)
            {
                return checkFrame ? rawData : null;
            }
            lock (frames)
            {
                if (zoom != zoomOfSet)
                {
                    frames.Clear();
                    zoomOfSet = zoom;
                }
                int side = Math.Sign(steerDeg);
                bool repeated = frames.ContainsKey(side);
                if (checkSequence && repeated && frames.Count < 3)
                {
                    frames.Clear();
                }
                Resampler resampler = GetResampler(steerDeg, zoom);
                frames[side] = new KeyValuePair<byte[], Resampler>(resampler.Resample(rawData), resampler);
                if (frames.Count < 3 && (!repeated || checkSequence))
                {
                    return null;
                }
                byte[] compound = new byte[rawData.Length];
                for (int i = 0; i < compound.Length; i++)
                {
                    int sum = 0, count = 0;
                    foreach (KeyValuePair<byte[], Resampler> frame in frames.Values)
                    {
                        if (frame.Value.Covers(i))
                        {
                            sum += frame.Key[i];
                            count++;
                        }
                    }
                    compound[i] = (byte)(count > 0 ? sum / count : 0);
                }
                return compound;
            }
        }

        private Resampler GetResampler(int steerDeg, int zoom)
        {
            long key = ((long)steerDeg << 8) | (uint)zoom;
            Resampler resampler;
            if (!resamplers.TryGetValue(key, out resampler))
            {
                float scale = sampleScales != null && zoom >= 0 && zoom < sampleScales.Length ? sampleScales[zoom] : 1f;
                resampler = new Resampler(this, steerDeg * Math.PI / 180, scale);
                resamplers[key] = resampler;
            }
            return resampler;
        }

        /// <summary>
        /// For every point of the straight grid, where it lies in the steered frame. A steered line
        /// leaves the face (radius R) at angle phi and runs at psi = phi + steer; a point P is on it
        /// when Px cos(psi) - Py sin(psi) = -R sin(steer).
        /// </summary>
        private class Resampler
        {
            private readonly int[] line;        // top-left neighbour, -1 outside the steered frame
            private readonly int[] sample;
            private readonly float[] lineWeight;
            private readonly float[] sampleWeight;
            private readonly int lines, samples;

            public Resampler(USCompounder c, double steer, double scale)
            {
                lines = c.lineCount;
                samples = c.sampleCount;
                int size = lines * samples;
                line = new int[size];
                sample = new int[size];
                lineWeight = new float[size];
                sampleWeight = new float[size];
                double firstAngle = -c.lineAngle * (lines - 1) / 2;
                for (int l = 0; l < lines; l++)
                {
                    double angle = firstAngle + l * c.lineAngle;
                    for (int s = 0; s < samples; s++)
                    {
                        double r = c.radius + s * scale;
                        double px = r * Math.Sin(angle), py = r * Math.Cos(angle);
                        double cos = -c.radius * Math.Sin(steer) / r;
                        int i = l * samples + s;
                        line[i] = -1;
                        if (Math.Abs(cos) > 1)
                        {
                            continue;
                        }
                        double alpha = Math.Atan2(py, px);
                        double phi = double.NaN;
                        foreach (double root in new[] { Math.Acos(cos), -Math.Acos(cos) })
                        {
                            double candidate = Math.IEEERemainder(root - alpha - steer, 2 * Math.PI);
                            if (double.IsNaN(phi) || Math.Abs(candidate - angle) < Math.Abs(phi - angle))
                            {
                                phi = candidate;
                            }
                        }
                        double dx = px - c.radius * Math.Sin(phi), dy = py - c.radius * Math.Cos(phi);
                        double srcSample = Math.Sqrt(dx * dx + dy * dy) / scale;
                        double srcLine = c.lineAngle > 0 ? (phi - firstAngle) / c.lineAngle : l;
                        int sl = (int)Math.Floor(srcLine + 1e-9), ss = (int)Math.Floor(srcSample + 1e-9);
                        if (sl < 0 || sl >= lines || ss < 0 || ss >= samples)
                        {
                            continue;
                        }
                        line[i] = sl;
                        sample[i] = ss;
                        lineWeight[i] = (float)Math.Max(0, srcLine - sl);
                        sampleWeight[i] = (float)Math.Max(0, srcSample - ss);
                    }
                }
            }

            public bool Covers(int i)
            {
                return line[i] >= 0;
            }

            public byte[] Resample(byte[] raw)
            {
                byte[] result = new byte[raw.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    int l = line[i], s = sample[i];
                    if (l < 0)
                    {
                        continue;
                    }
                    int l1 = Math.Min(l + 1, lines - 1), s1 = Math.Min(s + 1, samples - 1);
                    float a = lineWeight[i], b = sampleWeight[i];
                    float top = raw[l * samples + s] * (1 - b) + raw[l * samples + s1] * b;
                    float bottom = raw[l1 * samples + s] * (1 - b) + raw[l1 * samples + s1] * b;
                    result[i] = (byte)(top * (1 - a) + bottom * a + 0.5f);
                }
                return result;
            }
        }
    }
}
