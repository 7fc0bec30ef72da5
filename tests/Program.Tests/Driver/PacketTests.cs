/*
 * Exercises the driver's BCParameters command builders and the NTPackager stream cutter. Line
 * builds a 525-byte line of one fill value behind a fixed sync header, with a status flag at index
 * 8. The packager gathers lines from a status line on and passes them as one array to its delegate
 * when the next status line arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalteTro.ZalteTro;

namespace Program.Tests.Driver
{
    public class PacketTests
    {
        class Frames : NTPackager.NTPackagerDelegate
        {
            public readonly List<byte[]> Done = new List<byte[]>();
            public void onPackDone(byte[] data) { Done.Add(data); }
        }

        static byte[] Line(bool status, byte fill)
        {
            var line = Enumerable.Repeat(fill, 525).ToArray();
            new byte[] { 0x5A, 0xA5, 0xFF, 0x00, 0x5A, 0xA5, 0xFF, 0x00 }.CopyTo(line, 0);
            line[8] = status ? (byte)0xFF : (byte)0x00;
            return line;
        }

        [Fact]
        public void BcCommandCarriesTheColourBoxAndSumsToZero()
        {
            var bc = new BCParameters();
            bc.setUcStartPoint(12);
            bc.setUcGain(40);
            bc.setUcLineStart(10);
            bc.setUcLineEnd(100);
            bc.CorrectFlipOver(true, 128);
            var df = bc.MakeCommand();
            Assert.Equal(new byte[] { 0x58, 0x85 }, df.Take(2));
            Assert.Equal(12, df[4]);
            Assert.Equal(40, df[9]);
            Assert.Equal(new byte[] { 27, 117 }, df.Skip(12).Take(2));
            // All the bytes add up to a multiple of 256.
            Assert.Equal(0, df.Sum(b => b) & 0xFF);
            // With no setter called since the last command, a second MakeCommand returns null.
            Assert.Null(bc.MakeCommand());

            bc.setUcGain(41);
            var nt = bc.makeCommand_NT();
            Assert.Equal(new byte[] { 0x55, 0xAA, 0xFF, 0x00, 24 }, nt.Take(5));
            Assert.Equal(0x20, nt[6]);
            Assert.Equal(41, nt[13]);
            Assert.Equal(0, nt.Sum(b => b) & 0xFF);
        }

        [Fact]
        public void NtPackagerCutsTheStreamIntoFramesAtStatusLines()
        {
            var frames = new Frames();
            var packager = new NTPackager { theDelegate = frames };
            var stream = new List<byte>();
            stream.AddRange(new byte[] { 1, 2, 3 });               // noise before the first sync
            stream.AddRange(Line(true, 7));
            stream.AddRange(Line(false, 8));
            stream.AddRange(Line(false, 9));
            stream.AddRange(Line(true, 7));
            stream.AddRange(Line(false, 8));
            var bytes = stream.ToArray();
            // The cut at 1000 falls inside the second line, which starts at 528, so a partial line
            // must carry over between pushes.
            packager.push(bytes.Take(1000).ToArray());
            packager.push(bytes.Skip(1000).ToArray());

            // There is only one frame because the last two lines wait for a following status line.
            var frame = Assert.Single(frames.Done);
            Assert.Equal(3 * 525, frame.Length);
            Assert.Equal(0xFF, frame[8]);
            Assert.Equal(9, frame[2 * 525 + 100]);

            // A reset (the core's reconnect) drops the lines gathered so far: the next frame holds only new ones.
            packager.reset();
            packager.push(new[] { Line(true, 5), Line(false, 6), Line(true, 7), Line(false, 8) }.SelectMany(l => l).ToArray());
            Assert.Equal(2, frames.Done.Count);
            Assert.Equal(2 * 525, frames.Done[1].Length);
            // Fill 5 shows that the lines of fills 7 and 8 from before the reset were dropped; the
            // new status line of fill 7 closes the frame of 5 and 6.
            Assert.Equal(5, frames.Done[1][100]);
        }
    }
}
