// Stand-in for the web panel that the app wraps (App.appURL), which can't be had here. It serves
// the URL white list, the sign-in that starts a session, the push-token sync and a small page for
// any other path, on loopback, and prints each request that it serves.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Panel
{
    public class PanelServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly string white_list_file;

        /// <summary>
        /// The sessions that the panel started, each with the push token synchronized for it.
        /// </summary>
        public readonly ConcurrentDictionary<string, string> Sessions = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Listens at the address of the first argument, with the white list file of the second.
        /// </summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            new PanelServer(prefix, args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "whitelist.json")).Start();
            Console.WriteLine("panel: listening at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public PanelServer(string prefix, string white_list_file)
        {
            listener.Prefixes.Add(prefix);
            this.white_list_file = white_list_file;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Stop();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                try { Answer(context.Request, context.Response); }
                catch (Exception e) { Console.WriteLine("panel: " + e.Message); }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            Console.WriteLine("panel: " + request.HttpMethod + " " + request.Url.PathAndQuery);
            string path = request.Url.AbsolutePath;
            if (path == "/GetUrlWhiteList")
            {
                Write(response, "application/json", File.ReadAllText(white_list_file));
            }
            else if (path == "/Login")
            {
                string session_id = Guid.NewGuid().ToString("N");
                Sessions[session_id] = "";
                Console.WriteLine("panel: session " + session_id + " for " + request.QueryString["User"]);
                response.Redirect("/RenviRioAppUserMobileSync?UserSessionID=" + session_id);
            }
            else if (path == "/SynchronizePushNotificationsToken")
            {
                string session_id = request.QueryString["UserSessionID"] ?? "";
                string token = request.QueryString["PushNotificationsToken"];
                bool stored = !string.IsNullOrEmpty(token) && Sessions.ContainsKey(session_id);
                if (stored)
                    Sessions[session_id] = token;
                Write(response, "text/plain", stored ? "true" : "false");
            }
            else
            {
                string session_id = request.QueryString["SessionID"] ?? request.QueryString["UserSessionID"] ?? "";
                string known = Sessions.ContainsKey(session_id) ? "known" : "unknown";
                Write(response, "text/html", "<html><body><h1>" + WebUtility.HtmlEncode(path) + "</h1><p>Session " + known + "</p></body></html>");
            }
        }

        static void Write(HttpListenerResponse response, string content_type, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.ContentType = content_type + "; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
