// Stand-in for the hospital information system (HIS) that the service's HIS calling module reaches, a
// server that cannot be had here. An HTTP server on loopback that holds orders (worklist entries, each with
// its patient) and the queue of calls of its display:
//   POST /worklist   an order (JSON) is entered, or replaces the one with its Uid
//   GET  /worklist?code=X   the orders whose Uid, CheckupPatientNo, InPatientNo, OutPatientNo, CheckinNo or
//                           patient Code is X
//   POST /calling    a call (JSON) joins the queue; answers true
//   GET  /calling    the queue
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HISServer
{
    public class StandInHIS : IDisposable
    {
        private static readonly string[] Numbers = { "Uid", "CheckupPatientNo", "InPatientNo", "OutPatientNo", "CheckinNo" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<JObject> _orders = new List<JObject>();
        private readonly List<JObject> _calls = new List<JObject>();

        public StandInHIS(int port)
        {
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        /// <summary>Raised with each call that joins the queue.</summary>
        public event Action<JObject> Called;

        public IList<JObject> Calls
        {
            get { lock (_calls) return _calls.ToList(); }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }   // stopped
                try { Answer(context); }
                catch (Exception e) { Write(context.Response, 400, e.Message); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            var post = request.HttpMethod == "POST";
            if (path == "worklist" && post)
            {
                var order = Read(request);
                lock (_orders)
                {
                    _orders.RemoveAll(o => (string)o["Uid"] == (string)order["Uid"]);
                    _orders.Add(order);
                }
                Write(context.Response, 200, "true");
            }
            else if (path == "worklist")
            {
                var code = request.QueryString["code"];
                lock (_orders)
                    Write(context.Response, 200, new JArray(_orders.Where(o =>
                        Numbers.Any(n => (string)o[n] == code) || (string)o["Patient"]?["Code"] == code)).ToString());
            }
            else if (path == "calling" && post)
            {
                var call = Read(request);
                lock (_calls) _calls.Add(call);
                Called?.Invoke(call);
                Write(context.Response, 200, "true");
            }
            else if (path == "calling")
            {
                lock (_calls) Write(context.Response, 200, new JArray(_calls).ToString());
            }
            else
                Write(context.Response, 404, "\"not found\"");
        }

        private static JObject Read(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        private static void Write(HttpListenerResponse response, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>HISServer [port] (8091 by default): prints each call; "q" on its input stops it.</summary>
        public static void Main(string[] args)
        {
            using (var his = new StandInHIS(args.Length > 0 ? int.Parse(args[0]) : 8091))
            {
                his.Called += call => Console.WriteLine($"calling: {call.ToString(Formatting.None)}");
                his.Start();
                Console.WriteLine("HIS stand-in listening");
                for (string line; (line = Console.ReadLine()) != "q";)
                    if (line == null)
                        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);   // no input: runs until killed
            }
        }
    }
}
