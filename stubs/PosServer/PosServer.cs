// Stand-in for the shop's own server (Preferences UrlConnect/PortConect/ProtocolConnect, path
// /api/pos/index.php) that the app's Connect talks to from Settings > Server: it listens on
// 127.0.0.1 only and answers each form POST with JSON built from what it received,
// {"eroare":false,"data":{the received fields}}, or {"eroare":true,"data":"..."} when an identity
// field (identif, idapp, appVer) is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PosServer
{
    public sealed class PosServer : IDisposable
    {
        public const string Path = "/api/pos/index.php";
        static readonly string[] Identity = { "identif", "idapp", "appVer" };

        readonly HttpListener listener = new HttpListener();
        readonly List<Dictionary<string, string>> received = new List<Dictionary<string, string>>();

        public int Port { get; }
        /// <summary>The forms received so far, oldest first.</summary>
        public IReadOnlyList<Dictionary<string, string>> Received { get { lock (received) return received.ToList(); } }
        /// <summary>Where each request is written (the program's console), or null.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Starts listening on 127.0.0.1 at the port (0: a free port).</summary>
        public static PosServer Start(int port = 0) => new PosServer(port == 0 ? FreePort() : port);

        PosServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception e) { Log?.WriteLine("error: " + e.Message); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 200;
            string body;
            if (req.Url.AbsolutePath != Path)
            {
                status = 404;
                body = JsonConvert.SerializeObject(new { eroare = true, data = "Adresa necunoscuta " + req.Url.AbsolutePath });
            }
            else if (req.HttpMethod != "POST")
            {
                status = 405;
                body = JsonConvert.SerializeObject(new { eroare = true, data = "Se accepta doar POST" });
            }
            else
            {
                string text;
                using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                var form = ParseForm(text);
                lock (received) received.Add(form);
                var missing = Identity.Where(k => !form.ContainsKey(k)).ToList();
                body = missing.Count > 0
                    ? JsonConvert.SerializeObject(new { eroare = true, data = "Lipsa " + string.Join(",", missing) })
                    : JsonConvert.SerializeObject(new { eroare = false, data = form });
            }
            Log?.WriteLine($"{req.HttpMethod} {req.Url.AbsolutePath} -> {status} {body}");
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>application/x-www-form-urlencoded: a=1&amp;b=x%20y.</summary>
        static Dictionary<string, string> ParseForm(string text)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string val = eq < 0 ? "" : pair.Substring(eq + 1);
                form[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(val);
            }
            return form;
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }
    }
}
