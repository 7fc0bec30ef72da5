// Stand-in for the ES Cloud server, which can't be had here. An HTTP server on loopback:
// GET /patientinfo/{code} answers the patient record it holds whose ReferenceCode (or ID) is that code, as JSON in
// the shape of a patient plus its ReferenceCode, or null when it holds none; any other call is an exam upload,
// answered with true. Every call is recorded with its path and query (Requests).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ESCloudServer
{
    public class StandInESCloud : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<JObject> _patients = new List<JObject>();
        private readonly List<string> _requests = new List<string>();

        /// <summary>Listens on http://127.0.0.1:{port}/.</summary>
        public StandInESCloud(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        /// <summary>The path and query of every call, patient look-ups and uploads, oldest first.</summary>
        public IList<string> Requests { get { lock (_requests) return _requests.ToList(); } }

        /// <summary>Holds a patient record (ID, FirstName, LastName, Gender, DateOfBirth ..., ReferenceCode), in place of
        /// the one of the same ID.</summary>
        public void Add(JObject patient)
        {
            lock (_patients)
            {
                _patients.RemoveAll(p => JToken.DeepEquals(p["ID"], patient["ID"]));
                _patients.Add(patient);
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                lock (_requests) _requests.Add(context.Request.Url.PathAndQuery);
                JToken answer = true;
                if (path.StartsWith("/patientinfo/"))
                {
                    var code = Uri.UnescapeDataString(path.Substring("/patientinfo/".Length));
                    lock (_patients)
                        answer = (JToken)_patients.FirstOrDefault(p => (string)p["ReferenceCode"] == code || (string)p["ID"] == code) ?? JValue.CreateNull();
                }
                var body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        /// <summary>ESCloudServer --port 8095 [--patients patients.json (an array of records, held as written)]; stops on "q".</summary>
        public static void Main(string[] args)
        {
            int port = 8095;
            string patients = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                if (args[i] == "--patients") patients = args[++i];
            }
            using (var cloud = new StandInESCloud(port))
            {
                if (patients != null)
                    foreach (JObject patient in JsonConvert.DeserializeObject<JArray>(File.ReadAllText(patients),
                                 new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }))
                        cloud.Add(patient);
                Console.WriteLine($"stand-in ES Cloud at {cloud.Url}patientinfo");
                string line;
                while ((line = Console.ReadLine()) != "q")
                {
                    if (line == null) Thread.Sleep(Timeout.Infinite);
                    foreach (var request in cloud.Requests) Console.WriteLine(request);
                }
            }
        }
    }
}
