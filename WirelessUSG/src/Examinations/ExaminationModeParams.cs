/*
 * Loads examination parameter sets from JSON files in the working directory and writes text files
 * back. Each loader joins the file's lines without separators, parses the result, and returns an
 * empty JObject when the file is absent or parsing fails, logging only the parse error. A caller
 * therefore gets the same empty object for a missing file and a malformed one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalteTro.ZalteTro;
using System;
using System.IO;
using System.Text;

namespace ZalteTro_CS.Examinations
{
    public class ExaminationModeParams
    {
        public static JObject LoadCustomParameters(int mode)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string path = "customexamination.json";
            // Modes 0, 1 and 2 always get an empty object without touching the file; every other
            // mode, negatives included, reads it.
            if (!File.Exists(path) || mode == 0 || mode == 1 || mode == 2)
            {
                return new JObject();
            }
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    string value;
                    // Lines are appended without newlines, so a string value split across lines
                    // loses its line break, while ordinary JSON whitespace between tokens is
                    // unaffected.
                    while ((value = streamReader.ReadLine()) != null)
                    {
                        stringBuilder.Append(value);
                    }
                }
            }
            try
            {
                return JObject.Parse(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return new JObject();
        }

        public static JObject LoadDefaultParameters()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string path = "examination.json";
            // There is no mode filter here, so any caller gets the parsed file whenever it exists.
            if (!File.Exists(path))
            {
                return new JObject();
            }
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    string value;
                    while ((value = streamReader.ReadLine()) != null)
                    {
                        stringBuilder.Append(value);
                    }
                }
            }
            try
            {
                return JObject.Parse(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                USLog.LogInfo(ex.ToString());
            }
            return new JObject();
        }

        public static string Readfile()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (StreamReader streamReader = new StreamReader(new FileStream("defaultexamination.json", FileMode.Open)))
            {
                while (true)
                {
                    string line = streamReader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    stringBuilder.Append(line);
                }
            }
            // Only the "KL-4C" entry is kept, and its ToString output is indented JSON text.
            JToken value = JObject.Parse(stringBuilder.ToString()).Root["KL-4C"];
            return value.ToString();
        }

        public static void SaveFile(string FileName, string Message)
        {
            // Deleting first means the file is fully replaced, never appended to.
            if (File.Exists(FileName))
            {
                File.Delete(FileName);
            }
            using (FileStream fileStream = File.Create(FileName))
            {
                // The byte array holds only the encoded Message; the constructor flag affects
                // GetPreamble, which is not written.
                byte[] bytes = new UTF8Encoding(true).GetBytes(Message);
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
