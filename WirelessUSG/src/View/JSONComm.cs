/*
 * Builds and dispatches the JSON messages exchanged with a web page. The two builders turn a
 * function name plus one or two parameters into a JSON object. callWithJSON parses an incoming
 * object and routes saveReport or loadImage to the shared ReportUntil instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalteTro_CS.View
{
    public class JSONComm
    {
      public static String makeJSONWithFunction(String function,String[] myparams) {

            Dictionary<String, String> mydic = new Dictionary<string, string>();
            // A null myparams throws here and is shown in a dialog, so the result then holds only
            // Function. Arrays of length 0 or above 2 also yield only Function.
            try {
                mydic.Add("Function", function);
                if (myparams.Length == 1)
                {
                    mydic.Add("Param", myparams[0]);
                }
                else if (myparams.Length == 2)
                {
                    mydic.Add("Param1", myparams[0]);
                    mydic.Add("Param2", myparams[1]);
                }
                
            }
              catch (Exception e) {
                  MessageBox.Show(e.ToString());
              }
            return JsonConvert.SerializeObject(mydic);
              
        }

        public static String makeStringWithFunction(String function, String[] myparams)
        {

            // Values are inserted verbatim into a JSON-shaped string, and the method returns null
            // when myparams has neither one nor two entries.
            String mystr=null;
            if (myparams.Length == 1)
            {
                mystr = "{\"Function\":\"" + function + "\",\"Param\":\"" + myparams[0] + "\"}";
            }
            else if (myparams.Length == 2)
            {
                mystr = "{\"Function\":\"" + function + "\",\"Param1\":\"" + myparams[0] + "\",\"Param2\":\"" + myparams[1] + "\"}";
            }

            return mystr;
        }

        public static void callWithJSON(String jsonObject) {
            String function = null;
            String param = null;
            // Function is read before Param, so an object lacking Param shows the exception but
            // still dispatches with param null. Unparsable input leaves function null, and nothing
            // runs.
            try {
                
                JObject showDevice = (JObject)JsonConvert.DeserializeObject(jsonObject);
                 function = showDevice["Function"].ToString();
                 param =   showDevice["Param"].ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show( e.ToString());
            }

            if (function == "saveReport")
            {
                ReportUntil.getInstance().saveReport(param);
               
            }else if (function == "loadImage") { 
                ReportUntil.getInstance().loadImage();
            }
        }
    }
}
