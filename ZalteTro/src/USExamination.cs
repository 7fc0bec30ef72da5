/*
 * Keeps an examination's name and its settings as JSON text, re-parsing that text into a new
 * JObject on every read.
 */
using Newtonsoft.Json.Linq;
using System;

namespace ZalteTro.ZalteTro
{
    public class USExamination
    {
        public string examinationName = null;
        string examinationSettingsString = null;
        public JObject getExaminationSettings(){
            try
            {
                // Each call parses afresh, so edits to the returned object are not kept unless
                // passed back through setExaminationSettings.
                return Newtonsoft.Json.JsonConvert.DeserializeObject(examinationSettingsString) as JObject;

            }
            catch (Exception) {
                // Text that fails to parse gives null; JSON that parses to something other than an
                // object also ends as null through the as cast.
                return null;
            }

        }
        public void setExaminationSettings(JObject settings) {
            if (settings == null)
            {
                this.examinationSettingsString = "";
                return;
            }
            else
            {
                examinationSettingsString = settings.ToString();
            }

        }

        public USExamination(string name, JObject settings) {
            this.examinationName = name;
            if (settings != null) {
                this.examinationSettingsString = settings.ToString();   
            }
            
        }
    }
}
