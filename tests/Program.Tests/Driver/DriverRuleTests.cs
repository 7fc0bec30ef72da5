/*
 * Unit checks of the probe drivers, compounder, packagers, colour-box parameters and colour
 * parser, each built straight from a probe class with no connection. The driver checks feed the
 * drivers' state handlers by hand and read the packets that the control ticks return, so a
 * driver's state handler must run before its control packets carry anything. The packager and the
 * NT package read frames made by Frame, whose lines are 525 bytes each. The last check stores
 * Doppler defaults under a probe's name and reads them back through new probe objects of that
 * name.
 */
using System;
using System.Linq;
using Xunit;
using ZalteTro.ZalteTro;

namespace Program.Tests.Driver
{
    /// <summary>
    /// Rules the probe jobs rest on, through the probe classes and their drivers.
    /// </summary>
    public class DriverRuleTests
    {
        /// <summary>
        /// Builds a frame of the given number of 525-byte lines with every byte set to fill, then
        /// sets byte 8 to 0xFF and writes angleCode into byte 56, which USPackager reads back
        /// through CompoundAngleIndex.
        /// </summary>
        static byte[] Frame(int lines, byte angleCode = 0, byte fill = 9)
        {
            byte[] frame = new byte[lines * 525];
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = fill;
            }
            frame[8] = 0xFF;
            frame[56] = angleCode;
            return frame;
        }

        [Fact]
        public void GainAndDepthChangesBecomeControlPacketsOnceTheProbeHasReported()
        {
            var df = (USColorExDriver)new USProbeSS5C("SS-5C 1").MakeDriver();
            df.SetGain(90);
            df.SetZoom(2);
            // Gain 90 and zoom 2 are set before any state has come from the probe, and tick 1
            // returns no packet.
            Assert.Null(df.OnCoreControl(1));
            df.OnCoreState(new byte[] { 0x5A, 0xA5, 0x81, 60 });
            // Once the probe has reported, the packet's third byte is 0x80 | 0x10 | 2, carrying
            // zoom 2, and its fourth is 0x80 | 90, carrying gain 90.
            Assert.Equal(new byte[] { 0x5A, 0xA5, 0x80 | 0x10 | 2, 0x80 | 90 }, df.OnCoreControl(2).Take(4));
            for (int tick = 3; tick < 12; tick++)
            {
                df.OnCoreControl(tick);
            }
            // After ticks 3 to 11, the packet at tick 12 gives back the four bytes the probe
            // reported.
            Assert.Equal(new byte[] { 0x5A, 0xA5, 0x81, 60 }, df.OnCoreControl(12).Take(4));

            var nt = (USColorExDriver)new USProbeSX1CSSB("SX-1CSSB 1").MakeDriver();
            byte[] stat = new byte[512];
            stat[9] = 1;
            // A 512-byte NT state with byte 9 set to 1 has to reach the NT driver before
            // onNTCoreControl returns a packet.
            nt.onNTCoreState(stat);
            nt.SetGain(77);
            nt.SetZoom(3);
            byte[] packet = nt.onNTCoreControl(1).Take(20).ToArray();
            Assert.Equal(new byte[] { 0x55, 0xAA, 0xFF, 0x00, 20 }, packet.Take(5));
            // The NT packet is 20 bytes: a header ending in its own length 20, state byte 1 at
            // byte 8, gain 77 at byte 17 and zoom 3 at byte 19.
            Assert.Equal(new byte[] { 1, 77, 3 }, new[] { packet[8], packet[17], packet[19] });
            // The low byte of the sum of all 20 bytes must be 0, so one byte of the packet
            // balances the others.
            Assert.Equal(0, packet.Sum(b => b) & 0xFF);

            // PA of a dual NT probe goes in byte 10; the header stays and the packet still sums to 0.
            var pa = (USDTPAColorExDriver)new USProbeSX1CTS("SX-1CTS 1").MakeDriver();
            pa.onNTCoreState(stat);
            foreach (bool on in new[] { true, false })
            {
                pa.enablePA(on);
                packet = pa.onNTCoreControl(1).Take(20).ToArray();
                Assert.Equal(new byte[] { 0x55, 0xAA, 0xFF, (byte)(on ? 1 : 0) }, new[] { packet[0], packet[1], packet[2], packet[10] });
                Assert.Equal(0, packet.Sum(b => b) & 0xFF);
            }
        }

        [Fact]
        public void ASteeredSetIsCompoundedOnceEverySteerHasCome()
        {
            var probe = new USProbeSS5H("SS-5H 1");
            USCompounder compounder = probe.MakeCompounder();
            int size = probe.LineCount() * probe.SampleCount();
            Func<byte, byte[]> flat = v => Enumerable.Repeat(v, size).ToArray();
            // Flat frames at steer 0, 7 and -7 all carry set 1, and nothing is returned until the
            // third of them arrives.
            Assert.Null(compounder.FlushFrameEx(flat(90), 0, 1));
            Assert.Null(compounder.FlushFrameEx(flat(120), 7, 1));
            byte[] compound = compounder.FlushFrameEx(flat(150), -7, 1);
            int middle = probe.LineCount() / 2 * probe.SampleCount() + 200;
            // The middle line is read at sample 200, away from the frame's edges, and holds 120,
            // the mean of 90, 120 and 150.
            Assert.Equal(120, compound[middle]);
            // A frame of set 2 starts a new set, so one frame alone gives no image.
            Assert.Null(compounder.FlushFrameEx(flat(150), -7, 2));
            // A second set-2 frame at the same steer gives an image whose middle sample is 60, the
            // value of that latest frame.
            Assert.Equal(60, compounder.FlushFrameEx(flat(60), -7, 2)[middle]);
        }

        [Fact]
        public void ThePackagerTakesOnlyFramesOfTheProbesSize()
        {
            var packager = new USPackager(4, 2);
            // USPackager(4, 2) returns 0 for a 4-line frame and 2 for a 5-line frame, and reads
            // the angle code 0x81 from that frame's byte 56.
            Assert.Equal(0, packager.Package(Frame(4)));
            Assert.Equal(2, packager.Package(Frame(5, 0x81)));
            Assert.Equal(0x81, packager.CompoundAngleIndex());
            Assert.Null(packager.SuffixData());
            // A 7-line frame returns 3, and only then are the suffix data (2 lines of 512 bytes)
            // and the raw data (4 lines of 512 bytes) filled.
            Assert.Equal(3, packager.Package(Frame(7)));
            Assert.Equal(2 * 512, packager.SuffixData().Length);
            Assert.Equal(4 * 512, packager.RawData().Length);
        }

        [Fact]
        public void NtLineMeanKeepsTheFlip()
        {
            var package = new USNTPackage(2, 0);
            byte[] frame = Frame(3);
            for (int s = 0; s < 512; s++)
            {
                frame[525 + 12 + s] = 10;
                frame[2 * 525 + 12 + s] = 30;
            }
            package.EnableFlipOver(true);
            package.EnableLineMean(true);
            package.Package(frame);
            byte[] raw = package.RawData();
            // With flip and line mean both on, the first output line is 20, the mean of 10 and 30,
            // and the second line is 10.
            Assert.Equal(new byte[] { 20, 10 }, new[] { raw[0], raw[512] });
        }

        [Fact]
        public void ColourBoxOfA256LineFlippedProbeIsMirrored()
        {
            var bc = new BCParameters();
            bc.setUcLineStart(10);
            bc.setUcLineEnd(50);
            bc.CorrectFlipOver(true, 256);
            byte[] df = bc.MakeCommand();
            Assert.Equal(new byte[] { 205, 245 }, df.Skip(12).Take(2));
            bc.setUcGain(1);
            // The NT command carries the same flipped bounds, at bytes 16 and 17.
            Assert.Equal(new byte[] { 205, 245 }, bc.makeCommand_NT().Skip(16).Take(2));
        }

        [Fact]
        public void ColourLinesSentSideBySideKeepEverySampleAfterTheFirstFrame()
        {
            var parser = new BCParser();
            byte[] suffix = Enumerable.Repeat((byte)20, 16 * 512).ToArray();
            for (int frame = 0; frame < 2; frame++)
            {
                // Sixteen lines, 40 to 55, of 512 samples, all set to 20, are parsed twice, and
                // both passes are checked.
                var color = parser.ParseRawColor(new USRawColor { sampleEnd = 511, lines = Enumerable.Range(40, 16).ToArray() }, suffix);
                var power = parser.ParseRawPower(new USRawPower { sampleEnd = 511, lines = Enumerable.Range(40, 16).ToArray() }, suffix);
                // Samples 600 and 601 of the interpolated data must still be 20 in colour and in
                // power.
                Assert.Equal(new sbyte[] { 20, 20 }, color.interpolatedColorData.Skip(600).Take(2));
                Assert.Equal(new byte[] { 20, 20 }, power.interpolatedPowerData.Skip(600).Take(2));
            }
        }

        [Fact]
        public void EachModelBuildsItsOwnHeadsAndModes()
        {
            Assert.Equal(7, new USProbeSL1("SL-1 1").supportedExaminations.Count);

            var dual = (USColorExDriver)new USProbeSX5C("SX-5C 1").MakeDriver();
            // The SX-5C driver's reverter has colorDoubled set.
            Assert.True(dual.theReverter.colorDoubled);

            var kx = new USProbeKX1C("KX-1C 1");
            var pa = (USPAColorExDriver)kx.MakeDriver();
            pa.enablePA(true);
            Assert.True(pa.IsPAEnabled());
            // On the KX-1C, zoom 1 keeps the probe's own sector angle.
            Assert.Equal(kx.imagingParameter.sectorAngle, kx.getImagingParameterWithZoom(1).sectorAngle);
        }

        [Fact]
        public void DopplerSettingsComeBackOnTheNextConnection()
        {
            var probe = new USProbeSS3C("SS-3C 7");
            ((USColorDriver)probe.MakeDriver()).SetBDDynamicRange(45);
            // A dynamic range set through the driver becomes the probe's default.
            Assert.Equal(45, probe.GetBDDefaultDynamicRange());

            // Two values in turn, so one stored by an earlier run cannot pass for the one set here.
            foreach (int value in new[] { 1, 2 })
            {
                new USProbeSS5C("SS-5C 7").SetBdDefaultPRFIndex(value);
                // The PRF index is read back through a new probe object of the same name, so it
                // has to be stored under that name and not only in the first object.
                Assert.Equal(value, new USProbeSS5C("SS-5C 7").BdDefaultPRFIndex());
            }
        }
    }
}
