/*
 * Runs on a patient search: when the plugin is enabled, it fetches one patient record by ESCloudID
 * from the configured URL and stores it in the local patient service. The remote ReferenceCode
 * becomes the ESCloudID, and a name held only in FirstName is split into last and first name. A
 * local patient with the same ESCloudID is updated; otherwise a new one is created. The callback
 * receives the stored patient, null when nothing is found, or an error string or response error.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ESCloudPlugin
{
    /// <summary>
    /// Plugin to Retrieve Patient information from ES Cloud , Insert or update patient name in local database.
    /// </summary>
    public class ESCloudGetPatientInfo : IPlugin, IPluginMetaDataProvider
    {
        /// <summary>
        /// Returns meta data of this plugin
        /// </summary>
        public static PluginMetaData Meta
        {
            get
            {
                return new PluginMetaData
                {
                    ID = "ESCloudGetPatientInfo",
                    Description = "Get Patient Info from ES Cloud",
                    Enabled = true,
                    EventType = PluginEventType.PatientSearch
                };
            }
        }

        /// <summary>
        /// Returns meta data of this plugin
        /// </summary>
        public PluginMetaData Get()
        {
            return Meta;
        }

        /// <summary>
        /// Start function when the plugin executes
        /// Get the patient from ES Cloud, then create or update it in the local database
        /// </summary>
        /// <param name="context">Interface that hold data and services for a specific execution of the plugin</param>
        /// <param name="callback">Action listener called when the plugin's execution is done</param>        
        public async Task OnExecute(PluginContext context, Action<object> callback)
        {
            var scope = context.Container;
            var enabled = context.Configuration.GetValue<bool>("Plugin.ESCloud.Enabled");
            var url = context.Configuration.GetStringValue("Plugin.ESCloud.UrlPatientInfo");
            context.Log.Info($"ESCloudGetPatientInfo, Enabled = {enabled},Url ={url}");
            // When disabled, the method returns without invoking the callback, so the caller gets
            // no result at all.
            if (!enabled)
            {
                return;
            }

            context.Log.Info($"Start execute ESCloudGetPatientInfo");

            if (string.IsNullOrEmpty(url))
            {
                callback?.Invoke("parameter error, Plugin.ESCloud.UrlPatientInfo need to be configurated!");
                return;
            }

  
            //Find patient information fro ES Cloud by patient id/reference code
            if (context.Parameters.TryGetValue("ESCloudID", out object escloudID))
            {
                // The request URL is the configured base, a slash, then the ESCloudID parameter;
                // an ESCloudID of 42 appends "/42".
                var response = await context.WebClient.Get<RPatient>($"{url}/{escloudID}");
               
                Patient patient = null;
                if (response.HasError)
                {
                    callback?.Invoke(response.Error);
                    return;
                }
                else if (response.Value != null)
                {
                    //Find patient localy by patient id
                    patient = response.Value;
                    // Code takes the remote ID here, before the ID may be replaced by the local
                    // one further down, so Code keeps the remote value.
                    patient.ESCloudID = response.Value.ReferenceCode;
                    patient.Code = patient.ID.ToString();
                    var patientService = scope.Resolve<IPatientService>();
                    // Matching is by ESCloudID only; when several local patients match, the first
                    // one returned is the one updated.
                    var current = (await patientService.Query(patient1 => patient1.ESCloudID == patient.ESCloudID, false)).FirstOrDefault() ;

                    // The fallback applies only when the setting is null; an empty string is
                    // passed through and gets the non-Chinese split.
                    var language = context.Configuration.GetStringValue("Language")??"zh-CHS";
                    // Splitting happens only when FirstName has at least two characters and
                    // LastName is empty. A successful parse overwrites both fields, so a single
                    // non-Chinese token moves into LastName and FirstName becomes null.
                    if (patient.FirstName != null && patient.FirstName.Length >1 && string.IsNullOrEmpty(patient.LastName))
                    {
                        string firstName;
                        string lastName;
                        if(ParseName(patient.FirstName,language, out firstName, out lastName))
                        {
                            patient.FirstName = firstName;
                            patient.LastName = lastName;
                        }
                    }

                    if (current != null)
                    {
                        // The local ID replaces the remote one so Update targets the existing
                        // local row.
                        patient.ID = current.ID;
                        await patientService.Update(patient);
                    }
                    else
                    {
                        // The patient returned by Create, not the downloaded object, is what the
                        // callback receives.
                        patient = await patientService.Create(patient);
                        
                    }
                    callback?.Invoke(patient);
                }
                else
                {
                    callback?.Invoke(null);
                    context.Log.Info($"ESCloudGetPatientInfo, patient [{escloudID}] not found. url={url}/{escloudID}");
                }
            }
            else
            {
                callback?.Invoke("parameter error, ESCloudID is required!");
            }
            
            
        }

        /// <summary>
        /// Trims spaces and splits on single spaces. It returns false only for null or empty input;
        /// every other input yields true with lastName set.
        /// </summary>
        private bool ParseName(string name, string language, out string firstName, out string lastName)
        {
            firstName = null;
            lastName = null;
            if (string.IsNullOrEmpty(name))
                return false;
            var parts = name.Trim(new char[] { ' ' }).Split(new char[]{' ' });
            switch (parts.Length)
            {
                case 2:
                    //assume a first lastname
                    lastName = parts[0];
                    firstName = parts[1];
                    break;
                case 1:
                    //assume last name 
                    if(language == "zh-CHS" && parts[0].Length > 1)
                    {
                        name = parts[0];
                        lastName = name.Substring(0, 1);
                        firstName = name.Substring(1);
                    }
                    else
                    {
                        // firstName stays null here, and the caller writes that null into the
                        // patient.
                        lastName = parts[0];
                        
                    }
                    
                    break;
                case 0: //cannot parse
                    return false;
                default: //assume lastname first name middleName
                    // With three or more tokens only the first two are used: "A B C" gives
                    // lastName "A", firstName "B", and "C" is dropped.
                    lastName = parts[0];
                    firstName = parts[1];
                    break;
            }
            return true;
        }

        /// <summary>
        /// Response shape: a Patient plus the ReferenceCode field, which is copied into ESCloudID
        /// after download.
        /// </summary>
        private class RPatient : Patient
        {
            public string ReferenceCode { get; set; }
        }        
    }
}
