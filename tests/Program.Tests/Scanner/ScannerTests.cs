/*
 * Tests the scanning page's patient and preset handling with no window. Patient data passes from a
 * JSON string through WirelessUSGSetting into the Patient singleton, which shows the values with
 * resource prefixes and gives them back as JSON. Preset checks read the built-in defaults and
 * customexamination.json from the working directory, and each test deletes that file so later
 * tests start from the defaults.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalteTro.ZalteTro;
using ZalteTro_CS;
using ZalteTro_CS.Examinations;
using ZalteTro_CS.Model;
using ZalteTro_CS.Properties;

namespace Program.Tests.Scanner
{
    /// <summary>
    /// The scanning page's work that runs without WPF. The preset files are read from the working
    /// directory (the build folder, where examination.json is copied).
    /// </summary>
    public class ScannerTests
    {
        [Fact]
        public void HostPatientIsShownAndHandedBack()
        {
            WirelessUSGSetting.SetPatientInfo("{\"Patient_Name\":\"Li\",\"Patient_ID\":\"A17\",\"Patient_Gender\":1,\"Patient_Birth\":\"1990/05/02\"}");
            Patient patient = Patient.GetInstance();
            Assert.Equal(Resources.Name + "Li", patient.Name);
            // Gender 1 shows as male, after the resource prefix for sex.
            Assert.Equal(Resources.Sex + Resources.Male, patient.Gender);
            JObject json = JObject.Parse(patient.GetPatientJson());
            Assert.Equal("A17", (string)json["Patient_ID"]);
            Assert.Equal(1, (int)json["Patient_Gender"]);

            WirelessUSGSetting.SetPatientInfo("{\"Patient_Name\":\"Wang\",\"Patient_ID\":\"B2\",\"Patient_Gender\":null,\"Patient_Birth\":null}");
            // A null gender leaves only the prefix.
            Assert.Equal(Resources.Sex, patient.Gender);

            // A patient missing a key is ignored whole: the shown patient is not half replaced.
            WirelessUSGSetting.SetPatientInfo("{\"Patient_Name\":\"Zhao\",\"Patient_ID\":\"C3\",\"Patient_Gender\":0}");
            Assert.Equal(Resources.Name + "Wang", patient.Name);
        }

        [Fact]
        public void FirstRunPresetsComeFromTheDefaultsAndLandInTheSharedTree()
        {
            // Deleting the custom file makes the load below start from the defaults alone.
            File.Delete("customexamination.json");
            USExamUSManager manager = USExamUSManager.GetInstance();
            manager.LoadDefaultParameters();
            JObject custom = manager.LoadCustomParameters(SaveMode.EXAM_TYPE_USERS);
            USProbe probe = new USProbeSX1C("SX-1C 1234");

            var examinations = manager.MakeExaminationSettings(probe, probe.TransducerMark());

            Assert.Equal(new[] { "abdomen", "gynecology", "obstetric", "cardiac", "urology", "kidney" }, examinations.Select(e => e.examinationName));
            // The abdomen gain of 80 lands under the probe's mark and key "3" in the shared custom
            // tree.
            Assert.Equal("80", (string)custom[probe.TransducerMark()]["3"]["abdomen"]["gain"]);

            // A probe saved only in another mode gets this mode's presets from the defaults too.
            File.WriteAllText("customexamination.json", "{\"" + probe.TransducerMark() + "\":{\"4\":{}}}");
            custom = manager.LoadCustomParameters(SaveMode.EXAM_TYPE_USERS);
            // A file holding only key "4" for this probe still yields all six examinations.
            Assert.Equal(6, manager.MakeExaminationSettings(probe, probe.TransducerMark()).Count);
            Assert.Equal("80", (string)custom[probe.TransducerMark()]["3"]["abdomen"]["gain"]);
            File.Delete("customexamination.json");
        }

        [Fact]
        public void SavedPresetsAreReadOnlyInSavingModes()
        {
            File.WriteAllText("customexamination.json", "{\"SX-1C\":{\"3\":{}}}");
            try
            {
                Assert.True(ExaminationModeParams.LoadCustomParameters((int)SaveMode.EXAM_TYPE_USERS).ContainsKey("SX-1C"));
                // The users mode returns the saved probe, and the MAN mode returns nothing from
                // the same file.
                Assert.Empty(ExaminationModeParams.LoadCustomParameters((int)SaveMode.EXAM_TYPE_MAN));
            }
            finally
            {
                // The file is deleted even when an assertion fails, so it cannot leak into other
                // tests.
                File.Delete("customexamination.json");
            }
        }
    }
}
