// Stand-in for the WiFi ultrasound probe, a device that cannot be had here. It listens on
// loopback and streams frames in the probe's line format: every line is 525 bytes (the sync
// 5A A5 FF 00 5A A5 FF 00, a type byte, 3 more head bytes, 512 samples, a spare byte); a frame is
// a status line (type 0xFF) and, while live, the image lines of the selected head and, in colour
// and PW modes, the colour or Doppler suffix lines. It changes its state (live, gain, depth,
// mode, transducer, PA, harmonic, dynamic range, focus, compounding) from the host's
// control packets, in the DF and the NT form, and reports it in its status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WirelessProbe
{
    public class StandInProbe : IDisposable
    {
        private const int LINE = 525;
        private const int SAMPLES = 512;

        private readonly int[] lineCounts;      // image lines of each head
        private readonly int suffixLines;
        private readonly bool keyProbe;         // reports in the AB BA form and takes gain steps
        private readonly int frameMs;
        private TcpListener listener;
        private volatile bool running;

        // State, as the status reports it.
        public bool Live { get; private set; } = true;
        public int Gain { get; private set; } = 60;
        public int Zoom { get; private set; }
        public int Mode { get; private set; }           // 0 B, 1 colour, 2 power, 3 PW
        public int Transducer { get; private set; }
        public bool PA { get; private set; }
        public int DynamicRange { get; private set; } = 60;
        private int harmonic, focus, compound;
        private int frame;
        private bool buttonPressed;
        private readonly object state = new object();

        public StandInProbe(int[] lineCounts, int suffixLines, bool keyProbe, int frameMs = 100)
        {
            this.lineCounts = lineCounts;
            this.suffixLines = suffixLines;
            this.keyProbe = keyProbe;
            this.frameMs = frameMs;
        }

        /// <summary>
        /// Listens on 127.0.0.1:port (0 for a free port) and returns the port.
        /// </summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "stand-in probe" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// The probe's save button.
        /// </summary>
        public void PressButton()
        {
            lock (state)
            {
                buttonPressed = true;
            }
        }

        public void Dispose()
        {
            running = false;
            listener?.Stop();
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
                try
                {
                    using (NetworkStream stream = client.GetStream())
                    {
                        while (running && client.Connected)
                        {
                            byte[] frameBytes = MakeFrame();
                            stream.Write(frameBytes, 0, frameBytes.Length);
                            Thread.Sleep(frameMs);
                        }
                    }
                }
                catch (IOException)
                {
                }
                client.Close();
            }
        }

        private void ReadLoop(TcpClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < n; i++)
                    {
                        pending.Add(buffer[i]);
                    }
                    lock (state)
                    {
                        ParseControl(pending);
                    }
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        private static int Sum(List<byte> b, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += b[i];
            }
            return sum & 0xff;
        }

        /// <summary>
        /// Takes every complete packet from the front of the bytes received; bytes that start no
        /// known packet are skipped.
        /// </summary>
        private void ParseControl(List<byte> b)
        {
            while (b.Count >= 4)
            {
                int used = 1;
                if (b[0] == 0x55 && b[1] == 0xAA && b[2] == 0xFF && b[3] == 0x00)
                {
                    if (b.Count < 8 || b.Count < b[4])
                    {
                        return;
                    }
                    used = Math.Max((int)b[4], 8);
                    if (Sum(b, b[4]) == 0)
                    {
                        ApplyNT(b);
                    }
                }
                else if (b[0] == 0x5A && b[1] == 0xA5)
                {
                    used = 4;
                    ApplyGeneral(b[2], b[3]);
                }
                else if (b[0] == 0x57 && b[1] == 0x75)
                {
                    used = 4;
                    Transducer = b[2] & 1;
                }
                else if ((b[0] == 0x58 && b[1] == 0x85) || (b[0] == 0x59 && b[1] == 0x95) || (b[0] == 0x56 && b[1] == 0x65))
                {
                    int length = b[0] == 0x56 ? 24 : 16;
                    if (b.Count < length)
                    {
                        return;
                    }
                    if (Sum(b, length) == 0)
                    {
                        used = length;
                        if (b[0] == 0x56)
                        {
                            ApplyEnhance(b, 4);
                        }
                    }
                }
                b.RemoveRange(0, used);
            }
        }

        private void ApplyGeneral(byte b2, byte b3)
        {
            Live = (b2 & 0x80) != 0;
            if (keyProbe)
            {
                Zoom = b2 & 0x03;
                Gain = Math.Max(30, Math.Min(105, Gain + (b3 == 90 ? 1 : b3 == 85 ? -1 : 0)));
                return;
            }
            PA = (b2 & 0x40) != 0;
            int mode = (b2 >> 2) & 0x03;
            Mode = mode == 2 ? 1 : mode;
            if ((b2 & 0x10) != 0)
            {
                Zoom = b2 & 0x03;
            }
            if ((b3 & 0x80) != 0)
            {
                Gain = b3 & 0x7f;
            }
        }

        private void ApplyNT(List<byte> b)
        {
            switch (b[6])
            {
                case 0x10:
                    Live = b[8] != 0;
                    PA = b[10] != 0;
                    Mode = b[12] == 1 ? b[13] : 0;
                    if (b[16] > 0)
                    {
                        Gain = b[17] & 0x7f;
                    }
                    if (b[18] > 0)
                    {
                        Zoom = b[19] & 0x03;
                    }
                    break;
                case 0x40:
                    ApplyEnhance(b, 8);
                    break;
                case 0x01:
                    if (b[8] == 1)
                    {
                        Transducer = b[9] & 1;
                    }
                    break;
            }
        }

        private void ApplyEnhance(List<byte> b, int offset)
        {
            harmonic = b[offset];
            DynamicRange = b[offset + 1];
            focus = b[offset + 2];
            compound = b[offset + 3];
        }

        private byte[] MakeFrame()
        {
            lock (state)
            {
                int lines = Live ? lineCounts[Math.Min(Transducer, lineCounts.Length - 1)] : 0;
                int suffix = Live && (Mode == 1 || Mode == 2 || Mode == 3) ? suffixLines : 0;
                byte[] data = new byte[(1 + lines + suffix) * LINE];
                for (int i = 0; i < 1 + lines + suffix; i++)
                {
                    byte[] sync = { 0x5A, 0xA5, 0xFF, 0x00, 0x5A, 0xA5, 0xFF, 0x00 };
                    sync.CopyTo(data, i * LINE);
                    data[i * LINE + 8] = (byte)(i == 0 ? 0xFF : 0x00);
                    data[i * LINE + 9] = (byte)(i >> 8);
                    data[i * LINE + 10] = (byte)i;
                }
                WriteStatus(data, 12);
                for (int l = 0; l < lines; l++)
                {
                    WriteImageLine(data, (1 + l) * LINE + 12, l, lines);
                }
                byte[] audio = Mode == 3 && suffix > 0 ? AudioBlock() : null;
                for (int s = 0; s < suffix; s++)
                {
                    WriteSuffixLine(data, (1 + lines + s) * LINE + 12, s, audio);
                }
                frame++;
                return data;
            }
        }

        private void WriteStatus(byte[] data, int at)
        {
            int zoom = Zoom & 0x03;
            // DF form
            data[at] = 0x5A;
            data[at + 1] = 0xA5;
            data[at + 2] = (byte)((Live ? 0x80 : 0) | (Transducer << 6) | zoom);
            data[at + 3] = (byte)(Gain & 0x7f);
            // NT form
            data[at + 8] = (byte)Transducer;
            data[at + 9] = (byte)(Live ? 1 : 0);
            data[at + 10] = (byte)zoom;
            data[at + 11] = (byte)(Gain & 0x7f);
            // key probe form: gain 30..105 as 0..63
            data[at + 16] = 0xAB;
            data[at + 17] = 0xBA;
            data[at + 18] = (byte)(Live ? 0x80 : 0);
            data[at + 20] = (byte)Math.Round((Gain - 30) * 63 / 75.0);
            data[at + 21] = (byte)zoom;
            data[at + 22] = (byte)harmonic;
            data[at + 23] = (byte)DynamicRange;
            data[at + 24] = (byte)focus;
            // compound angle code: steers 0, 1, 2 in turn while compounding in B mode
            data[at + 44] = (byte)(compound != 0 && Mode == 0 ? 0x80 | (frame % 3) : 0);
            // misc block: byte 6 = 0xA1 once after the button was pressed; 8 bytes summing to 0
            int misc = at + 256;
            new byte[] { 0x55, 0xAA, 0xFF, 0x00, 0x08, 0x00, (byte)(buttonPressed ? 0xA1 : 0x00), 0x00 }.CopyTo(data, misc);
            int sum = 0;
            for (int i = 0; i < 8; i++)
            {
                sum += data[misc + i];
            }
            data[misc + 5] = (byte)(-sum & 0xff);
            buttonPressed = false;
        }

        /// <summary>
        /// Speckle brightened by the gain, with a bright reflector whose depth in samples shrinks
        /// as the depth setting grows.
        /// </summary>
        private void WriteImageLine(byte[] data, int at, int line, int lines)
        {
            int reflector = 360 / (Zoom + 1);
            for (int s = 0; s < SAMPLES; s++)
            {
                int speckle = (int)((uint)((line * 7919 + s * 104729 + frame * 31) * 2654435761u) >> 26);
                int echo = Math.Abs(s - reflector) < 4 && line > lines / 3 && line < 2 * lines / 3 ? 160 : 0;
                data[at + s] = (byte)Math.Min(255, (speckle + 20 + echo) * Gain / 60);
            }
        }

        /// <summary>
        /// Colour: two half lines of 256 velocities of a flow that pulses with the frame.
        /// PW: 8 lines of the frame's audio block, then spectrum lines of 128 bins with a peak that
        /// follows the pulse.
        /// </summary>
        private void WriteSuffixLine(byte[] data, int at, int index, byte[] audio)
        {
            double pulse = Math.Sin(frame * 0.7);
            if (Mode == 3 && index < 8)
            {
                Array.Copy(audio, index * SAMPLES, data, at, SAMPLES);
                return;
            }
            for (int s = 0; s < SAMPLES; s++)
            {
                int bin = s % 128, sample = s % 256;
                data[at + s] = Mode == 3
                    ? (byte)Math.Max(0, 220 - 12 * Math.Abs(bin - 64 + (int)(30 * pulse)))
                    : (byte)(sbyte)(int)(30 + 50 * pulse * Math.Cos(sample / 40.0));
            }
        }

        /// <summary>
        /// 4096 bytes: a count of frames, then forward and reverse 16-bit samples of a 300 Hz
        /// tone at 2000 samples a second, one frame time of it.
        /// </summary>
        private byte[] AudioBlock()
        {
            int frames = 2000 * frameMs / 1000;
            byte[] block = new byte[4096];
            block[0] = (byte)frames;
            block[1] = (byte)(frames >> 8);
            for (int i = 0; i < frames; i++)
            {
                short forward = (short)(8000 * Math.Sin(2 * Math.PI * 300 * (frame * frames + i) / 2000.0));
                short reverse = (short)(forward / 4);
                block[2 + 4 * i] = (byte)forward;
                block[3 + 4 * i] = (byte)(forward >> 8);
                block[4 + 4 * i] = (byte)reverse;
                block[5 + 4 * i] = (byte)(reverse >> 8);
            }
            return block;
        }

        /// <summary>
        /// WirelessProbe.exe --port N --lines 128[,160] --suffix 32 [--key]: serves until it reads
        /// "q" or is stopped; "s" presses the save button. Without a console it just serves.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = 0, suffix = 32;
            int[] lines = { 128 };
            bool key = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--lines": lines = Array.ConvertAll(args[++i].Split(','), int.Parse); break;
                    case "--suffix": suffix = int.Parse(args[++i]); break;
                    case "--key": key = true; break;
                }
            }
            using (StandInProbe probe = new StandInProbe(lines, suffix, key))
            {
                Console.WriteLine("stand-in probe listening on 127.0.0.1:" + probe.Start(port));
                string command;
                while ((command = Console.ReadLine()) != "q")
                {
                    if (command == null)
                    {
                        Thread.Sleep(Timeout.Infinite);
                    }
                    if (command == "s")
                    {
                        probe.PressButton();
                    }
                    Console.WriteLine("live {0} gain {1} depth {2} mode {3} transducer {4}", probe.Live, probe.Gain, probe.Zoom, probe.Mode, probe.Transducer);
                }
            }
        }
    }
}
