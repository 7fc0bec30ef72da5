using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalteTro_CS
{
    /// <summary>
    /// Static entry points an outside host uses to configure the scanner application.
    /// </summary>
    public class WirelessUSGSetting
    {
        public static string GetVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string strVersion = version.Major + "." + version.Minor + "." + version.Build;
            return strVersion;
        }
        /// <summary>
        /// 注册实时回调
        /// </summary>
        /// <param name="callback"></param>
        public static void RegisterCallback(IWirelessUSGCallbackObserver callback)
        {
            WirelessUSGCallbackManager.GetInstance().RegisteObserver(callback);
        }

        /// <summary>
        /// 设置病人信息
        /// </summary>
        /// <param name="patientJson"></param>
        public static void SetPatientInfo(string patientJson)
        {
            // Any missing key, non-object JSON or null input throws and is silently ignored. All
            // keys are read before the first field is assigned, so such input leaves the previous
            // patient whole rather than mixed with the new one.
            try
            {
                JObject patientInfo = (JObject)JsonConvert.DeserializeObject(patientJson);
                string name = patientInfo["Patient_Name"].ToString();
                string userId = patientInfo["Patient_ID"].ToString();
                string gender = patientInfo["Patient_Gender"].ToString();
                string birthday = patientInfo["Patient_Birth"].ToString();
                Model.Patient.GetInstance().Name = name;
                Model.Patient.GetInstance().UserId = userId;
                // Gender code "0" maps to female and "1" to male; an unknown gender (empty or null)
                // is shown as none.
                Model.Patient.GetInstance().Gender = gender == "0" ? Properties.Resources.Female : gender == "1" ? Properties.Resources.Male : "";
                Model.Patient.GetInstance().Birthday = birthday;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returns early without storing when the path fails either pattern, keeping the previous
        /// default; an empty string skips both checks and is stored.
        /// </summary>
        public static void SetDefaultPath(string defaultPath)
        {
            try
            {
                if (defaultPath != "")
                {
                    // Allows an optional drive prefix such as C:\ followed by characters other
                    // than / : * ? " < > | and comma.
                    Regex re = new Regex(@"^([a-zA-Z]\:\\)?[^\/\:\*\?\""\<\>\|\,]*$");
                    if (!re.Match(defaultPath).Success)
                    {
                        return;
                    }
                    // Requires at least one character after the optional drive prefix.
                    Regex r = new Regex(@"^([a-zA-Z]\:\\)?[^\/\:\*\?\""\<\>\|\,]+$");
                    if (!r.Match(defaultPath).Success)
                    {
                        return;
                    }
                }
            }
            catch (ArgumentException)
            {
                defaultPath = "";
            }
            catch (Exception)
            {
                defaultPath = "";
            }
            Model.Preset.DefaultPath = defaultPath;
        }

        public static void SetReportTemplate(string reportTemplateJson)
        {

        }

        public static void SetReportIntitution(string institution)
        {

        }

        public static void SetReportLogo(string logo)
        {

        }

        public static void SelectReportLayout(string type)
        {

        }
        public static void DisableWifiConnection(Boolean disable)
        { }
    }
}
