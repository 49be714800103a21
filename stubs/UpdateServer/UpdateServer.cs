// Stand-in for the app's update web service and card image host, which cannot be reached from
// here. Bound to 127.0.0.1 only, it answers what the app asks of Update.ashx from a data file
// (updates.json beside it) and serves /app/<file> from its images folder. The YCS feed sits
// behind the YCS user check, and this stand-in always refuses it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener mListener = new HttpListener();
        readonly JObject mData;
        readonly string mImages;

        public Server(int port, string dataFile)
        {
            mData = JObject.Parse(File.ReadAllText(dataFile));
            mImages = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "images");
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Prefixes.Add("http://localhost:" + port + "/");
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static string DefaultDataFile => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath), "updates.json");

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            using (new Server(port, args.Length > 1 ? args[1] : DefaultDataFile))
            {
                Console.WriteLine("Update service: http://127.0.0.1:" + port + "/UpdatesV2/Update.ashx");
                Console.WriteLine("Images: http://127.0.0.1:" + port + "/app/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = mListener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/app/"))
            {
                string file = Path.Combine(mImages, Path.GetFileName(Uri.UnescapeDataString(path.Substring(5))));
                if (File.Exists(file)) Send(context.Response, 200, "image/jpeg", File.ReadAllBytes(file));
                else Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
                return;
            }
            if (!path.EndsWith("/Update.ashx"))
            {
                Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
                return;
            }
            var q = request.QueryString;
            var updates = mData["Updates"].Children<JObject>().OrderBy(u => (long)u["UpdateId"]).ToList();
            long latest = updates.Count == 0 ? 0 : updates.Max(u => (long)u["UpdateId"]);
            JObject answer;
            if (q["t"] == "y" || (q["t"] == "e" && q["yu"] != null))
                answer = new JObject { ["success"] = "error", ["message"] = "YCS updates are not available from this service." };
            else if (q["t"] == "v")
                answer = new JObject { ["success"] = "success", ["Activate"] = mData["Activate"] };
            else if (q["t"] == "e")
                answer = new JObject { ["success"] = "success", ["latestUpdate"] = latest };
            else if (q["t"] == "u" && long.TryParse(q["s"], out long since))
                answer = new JObject
                {
                    ["success"] = "success",
                    ["Updates"] = new JObject { ["LatestUpdate"] = latest, ["Updates"] = new JArray(updates.Where(u => (long)u["UpdateId"] > since)) }
                };
            else
                answer = new JObject { ["success"] = "error", ["message"] = "Unknown request." };
            Send(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString()));
        }

        static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        public void Dispose() => mListener.Close();
    }
}
