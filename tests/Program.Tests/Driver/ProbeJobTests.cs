using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ManagedWifi;
using Newtonsoft.Json.Linq;
using WirelessProbe;
using Xunit;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;

namespace Program.Tests.Driver
{
    /// <summary>
    /// The probe jobs as the scanning UI joins them: USManager finds the stand-in probe by its
    /// network name and the observer gets what the driver makes of its frames.
    /// </summary>
    public class ProbeJobTests
    {
        /// <summary>
        /// Records each event under a lock on Events, since the manager calls it from its own
        /// threads while the test reads it.
        /// </summary>
        class Observer : IUSManagerObserver
        {
            /// <summary>
            /// Holds probes, connection and live words, refresh indexes, command maps and images,
            /// and All&lt;T&gt; picks them out by type.
            /// </summary>
            public readonly List<object> Events = new List<object>();
            /// <summary>
            /// Found and Captured are hooks that tests set and then clear; the observer is static,
            /// so a hook left set would run in later tests.
            /// </summary>
            public Action<USProbe> Found;
            public Action<USRawImage> Captured;

            void Add(object e)
            {
                lock (Events)
                {
                    Events.Add(e);
                }
            }

            public T[] All<T>()
            {
                lock (Events)
                {
                    // Copies the matches into a new array while the lock is held, so callers can
                    // read the snapshot after the manager adds more events.
                    return Events.OfType<T>().ToArray();
                }
            }

            public void OnProbeFound(USProbe probe) { Add(probe); Found?.Invoke(probe); }
            public void OnProbeConnection(bool conn) { Add(conn ? "connected" : "disconnected"); }
            public void OnProbeLive(bool live) { Add(live ? "live" : "frozen"); }
            public void OnProbeMenu(int menuIndex) { }
            public void OnRefreshProbe(int probeindex) { Add(probeindex); }
            public void OnMiscs(Dictionary<string, string> commands) { Add(commands); }

            public void OnImageCaptured(USRawImage rawImage)
            {
                // Captured runs before Add, so an image whose hook throws is never recorded.
                Captured?.Invoke(rawImage);
                Add(rawImage);
                if (rawImage is USPWExImage pw)
                {
                    // PW images are passed on to the audio player singleton, which the PW audio
                    // test measures through the player's byte count.
                    PWAudioPlayer.GetInstance().PutPWImage(pw);
                }
            }
        }

        /// <summary>
        /// One observer serves every test; Session clears its events before registering it again.
        /// </summary>
        static readonly Observer seen = new Observer();

        static void Eventually(Func<bool> condition, string what)
        {
            // Polls every 20 ms and fails once 15 seconds have gone by without the condition
            // holding.
            for (DateTime end = DateTime.Now.AddSeconds(15); !condition(); Thread.Sleep(20))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
            }
        }

        /// <summary>
        /// Resuming a running core again leaves one loop: the ticks go on at one per 100 ms, not two.
        /// </summary>
        static void ASecondResumeTicksOnce(USDriverCore core)
        {
            // tickIndex is a private field of the core, so it is read by reflection.
            FieldInfo tickIndex = core.GetType().GetField("tickIndex", BindingFlags.NonPublic | BindingFlags.Instance);
            core.ResumeCore();
            int first = (int)tickIndex.GetValue(core);
            // Waits for at least two ticks after the second resume so the count starts from a
            // running loop.
            Eventually(() => (int)tickIndex.GetValue(core) > first + 1, "ticks after the second resume");
            first = (int)tickIndex.GetValue(core);
            Thread.Sleep(1000);
            // At one tick per 100 ms, a second gives about ten ticks; two loops would roughly
            // double that and go past 14.
            Assert.InRange((int)tickIndex.GetValue(core) - first, 1, 14);
        }

        /// <summary>
        /// A stand-in probe on a free loopback port, named by the WiFi setting, and the manager
        /// scanning for it.
        /// </summary>
        sealed class Session : IDisposable
        {
            public readonly StandInProbe Probe;
            public readonly string Ssid;

            public Session(string model, params int[] lines)
            {
                // Six hex characters from a new GUID make each session's network name different
                // from that of any earlier session.
                Ssid = model + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
                // The third argument is true only for models whose names start with K.
                Probe = new StandInProbe(lines, 32, model.StartsWith("K"), 50);
                USPreferences.GetInstance().PutString(USPreferences.KEY_PROBE_HOST, "127.0.0.1");
                USPreferences.GetInstance().PutInt(USPreferences.KEY_PROBE_PORT, Probe.Start(0));
                // An unrelated network is listed first, so the manager has to pick the probe's
                // network by its name.
                Environment.SetEnvironmentVariable(WifiAdapter.NETWORKS_SETTING, "Other 1;" + Ssid);
                USManager manager = USManager.GetInstance();
                // Only the model under test is supported, so only it can be found.
                manager.SupportProbes(new[] { model });
                lock (seen.Events)
                {
                    seen.Events.Clear();
                }
                manager.RegisteObserver(seen);
                manager.ScanProbe(true);
                // The constructor returns only after the observer has seen "connected".
                Eventually(() => seen.All<string>().Contains("connected"), "the connection");
            }

            public USColorExDriver Driver
            {
                get { return (USColorExDriver)USManager.GetInstance().GetCurrentDriver(); }
            }

            public T Next<T>(Func<T, bool> match = null) where T : USRawImage
            {
                int before = seen.All<T>().Length;
                T found = null;
                // The serial is the name from its space onward, leading space included, and it
                // tells this session's images apart from those of earlier sessions.
                string serial = Ssid.Substring(Ssid.IndexOf(' '));
                // Only images recorded after the call are searched, so an image seen before cannot
                // be returned twice.
                Eventually(() => (found = seen.All<T>().Skip(before).FirstOrDefault(i => i.probeCap.probeSSID.EndsWith(serial) && (match == null || match(i)))) != null, typeof(T).Name);
                return found;
            }

            public void Dispose()
            {
                USManager.GetInstance().ScanProbe(false);
                Probe.Dispose();
            }
        }

        [Fact]
        public void FindsTheProbeByItsNetworkAndStreamsBModeImagesOfItsSize()
        {
            using (var session = new Session("SS-5H", 160))
            {
                // Exactly one probe is found, and it is of the SS-5H class.
                Assert.IsType<USProbeSS5H>(seen.All<USProbe>().Single());
                USEnhanceImage image = session.Next<USEnhanceImage>();
                Assert.Equal(160 * 512, image.rawData.Length);
                Assert.Equal(160, image.probeCap.LineCount());
                Assert.True(USManager.GetInstance().GetCurrentDriver().IsLive());
                ASecondResumeTicksOnce(USManager.GetInstance().GetCurrentDriver().theDriverCore);
            }
            // Disposing the session leads to a "disconnected" event.
            Eventually(() => seen.All<string>().Contains("disconnected"), "the disconnection");
        }

        [Fact]
        public void OnConnectAColourProbeIsSentItsDefaultDynamicRangeFocusAndTgc()
        {
            using (var session = new Session("SL-3C", 160))
            {
                // No setting is made here, so the dynamic range of 80 seen at the probe is the one
                // sent on connection.
                Eventually(() => session.Probe.DynamicRange == 80, "the default dynamic range at the probe");
                Assert.Equal(2, session.Driver.GetFocusPos());
                Assert.Equal(0x80, session.Driver.GetVGain(7));
            }
        }

        [Fact]
        public void AnExamPresetAppliedAtDiscoveryReachesTheProbe()
        {
            // The hook runs when the probe is found and applies a preset with dynamic range 100;
            // finally clears it so later sessions do not run it.
            seen.Found = probe => USManager.GetInstance().GetCurrentDriver().ExaminationSetting(JObject.Parse("{'dr':100}"));
            try
            {
                using (var session = new Session("SS-5C", 160))
                {
                    Eventually(() => session.Probe.DynamicRange == 100, "the preset at the probe");
                }
            }
            finally
            {
                seen.Found = null;
            }
        }

        [Fact]
        public void TheNetworkChosenGivesTheProbeUsed()
        {
            using (var session = new Session("SS-5C", 160))
            {
                // The chosen network is the session's name with "2" added, and the settings list
                // both names.
                string chosen = session.Ssid + "2";
                Environment.SetEnvironmentVariable(WifiAdapter.NETWORKS_SETTING, session.Ssid + ";" + chosen);
                Assert.True(USManager.GetInstance().ConnectNetwork(chosen));
                // Images from the chosen probe have to arrive, and the manager then reports it as
                // the current probe.
                Eventually(() => seen.All<USEnhanceImage>().Any(i => i.probeCap.probeSSID == chosen), "an image of the chosen probe");
                Assert.Equal(chosen, USManager.GetInstance().GetCurrentProbe().probeSSID);
            }
        }

        [Fact]
        public void FreezeStopsTheImagesAndLiveStartsThem()
        {
            using (var session = new Session("SS-5C", 160))
            {
                session.Next<USEnhanceImage>();
                session.Driver.ToggleLive();
                Eventually(() => seen.All<string>().Contains("frozen") && !session.Probe.Live, "the freeze");
                int images = seen.All<USRawImage>().Length;
                Thread.Sleep(300);
                // The image count must not change during 300 ms of freeze.
                Assert.Equal(images, seen.All<USRawImage>().Length);
                session.Driver.ToggleLive();
                Eventually(() => seen.All<string>().Count(e => e == "live") > 0 && session.Probe.Live, "live again");
                session.Next<USEnhanceImage>();
            }
        }

        [Fact]
        public void GainAndDepthReachTheProbeAndComeBackInItsStatus()
        {
            using (var session = new Session("SS-5C", 160))
            {
                session.Driver.SetGain(97);
                session.Driver.SetZoom(3);
                Eventually(() => session.Probe.Gain == 97 && session.Probe.Zoom == 3, "the probe's new gain and depth");
                // The first wait checks that the values reached the probe, the second that they
                // came back in its status.
                Eventually(() => session.Driver.GetGain() == 97 && session.Driver.GetZoom() == 3, "the reported gain and depth");
                Assert.Equal(3, session.Next<USEnhanceImage>(i => i.zoom == 3).zoom);
                session.Driver.IncZoom();
                Thread.Sleep(400);
                // One zoom step up from 3 leaves the probe at zoom 3.
                Assert.Equal(3, session.Probe.Zoom);
            }
        }

        [Fact]
        public void ColourPowerAndPwFramesGiveTheirImages()
        {
            using (var session = new Session("SS-5H", 160))
            {
                session.Driver.SetMode(ProbeMode.PM_COLOR);
                USColorExImage colour = session.Next<USColorExImage>();
                // The colour image has to carry some nonzero processed colour data.
                Assert.Contains(colour.rawColor.procedColorData, v => v != 0);
                session.Driver.SetMode(ProbeMode.PM_PDI);
                Assert.NotNull(session.Next<USPowerExImage>().rawPower.procedPowerData);
                session.Driver.SetMode(ProbeMode.PM_PW);
                USRawExPw pw = session.Next<USPWExImage>().rawPW;
                // A PW image holds PRF / 2 lines of 128 wave samples each.
                Assert.Equal(pw.PRF / 2 * 128, pw.pwWaveData.Length);
                Assert.Equal(pw.PRF / 2, pw.pwLineCount);
            }
        }

        [Fact]
        public void PwAudioReachesThePlayer()
        {
            using (var session = new Session("SS-5H", 160))
            {
                long played = Oraycn.MPlayer.AudioPlayer.BytesPlayed;
                session.Driver.SetMode(ProbeMode.PM_PW);
                USRawExPw pw = session.Next<USPWExImage>().rawPW;
                // The PW audio data is 100 * 4 bytes long.
                Assert.Equal(100 * 4, pw.pwAudioData.Length);
                Eventually(() => Oraycn.MPlayer.AudioPlayer.BytesPlayed > played, "audio at the player");
                session.Driver.SetMode(ProbeMode.PM_B);
                // The exact type check skips images of subclasses, so one plain B-mode image
                // arrives after the switch back.
                session.Next<USEnhanceImage>(i => i.GetType() == typeof(USEnhanceImage));
                long silent = Oraycn.MPlayer.AudioPlayer.BytesPlayed;
                PWAudioPlayer.GetInstance().PutPWImage(new USPWExImage { rawPW = pw });
                // Once B mode is back, a PW image handed to the player by hand adds no played
                // bytes.
                Assert.Equal(silent, Oraycn.MPlayer.AudioPlayer.BytesPlayed);
            }
        }

        [Fact]
        public void MModeGivesBmImagesWithTheLineHistory()
        {
            using (var session = new Session("SS-5C", 160))
            {
                // The BM generator is a singleton and is reset so no lines from earlier tests
                // carry over.
                BMGenerator.GetInstance().Reset();
                session.Driver.SetMode(ProbeMode.PM_MMODE);
                session.Next<USBMImage>();
                // The first BM image is skipped so the second has at least two lines of history.
                USBMImage bm = session.Next<USBMImage>();
                Assert.True(bm.rawBM.GetbmRawLines() >= 2);
                // A time read at index 100 must not be earlier than the one at index 1.
                Assert.True(bm.rawBM.GetTime(100) >= bm.rawBM.GetTime(1));
            }
        }

        [Fact]
        public void TheProbeButtonGivesTheSaveEvent()
        {
            using (var session = new Session("SS-5C", 160))
            {
                session.Probe.PressButton();
                Eventually(() => seen.All<Dictionary<string, string>>().Any(m => m["SAVE_BUTTON"] == "CLICKED"), "SAVE_BUTTON");
            }
        }

        [Fact]
        public void AnExamPresetChangesWhatIsSentToTheProbe()
        {
            using (var session = new Session("SS-5C", 160))
            {
                session.Driver.ExaminationSetting(JObject.Parse("{'gain':70,'zoom':2,'dr':90,'harmonic':0}"));
                Eventually(() => session.Probe.Gain == 70 && session.Probe.Zoom == 2 && session.Probe.DynamicRange == 90, "the preset at the probe");
            }
        }

        [Fact]
        public void TheDualProbeSwitchesToItsOtherHead()
        {
            // Head A has 160 lines and head B has 128, so the line count of an image tells which
            // head sent it.
            using (var session = new Session("SX-1C", 160, 128))
            {
                USDTColorExDriver driver = (USDTColorExDriver)session.Driver;
                Assert.Equal(160 * 512, session.Next<USEnhanceImage>().rawData.Length);
                driver.setTransducerIndex(1);
                // Switching to head B shows up as a refresh event carrying index 1.
                Eventually(() => seen.All<int>().Contains(1), "the refresh of head B");
                Assert.IsType<USProbeSX1CB>(((USDTColorExProbe)driver.theProbe).currentProbe);
                Assert.Equal(128 * 512, session.Next<USEnhanceImage>(i => i.rawData.Length == 128 * 512).rawData.Length);
            }
        }

        [Fact]
        public void AnNtProbeStreamsOverItsOwnCore()
        {
            using (var session = new Session("SX-1CSSB", 128))
            {
                Assert.True(session.Driver.isNTDriver());
                Assert.Equal(128 * 512, session.Next<USEnhanceImage>().rawData.Length);
                session.Driver.SetGain(88);
                Eventually(() => session.Probe.Gain == 88 && session.Driver.GetGain() == 88, "the NT gain");

                // A frame that fails on its way in does not stop the frames after it.
                seen.Captured = image => { seen.Captured = null; throw new InvalidOperationException(); };
                Eventually(() => seen.Captured == null, "the failing frame");
                // A later image still arrives after the failing one.
                session.Next<USEnhanceImage>();
                ASecondResumeTicksOnce(session.Driver.theDriverCore);
                session.Next<USEnhanceImage>();
            }
        }

        [Fact]
        public void AKeyProbeStepsItsGain()
        {
            using (var session = new Session("KL-1", 160))
            {
                USDriver driver = USManager.GetInstance().GetCurrentDriver();
                // A K model gets a key driver.
                Assert.IsType<USKeyDriver>(driver);
                session.Next<USEnhanceImage>();
                int gain = session.Probe.Gain;
                driver.IncGain();
                // One IncGain raises the probe's gain by one step.
                Eventually(() => session.Probe.Gain == gain + 1, "a gain step");
            }
        }

        [Fact]
        public void ALostProbeIsReported()
        {
            var session = new Session("SS-5C", 160);
            session.Probe.Dispose();
            Eventually(() => seen.All<string>().Contains("disconnected"), "the disconnection");
            USManager.GetInstance().ScanProbe(false);
        }
    }
}
