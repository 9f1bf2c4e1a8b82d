using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Panel;
using Phone;
using Xamarin.Essentials;

namespace obvorio.Tests
{
    /// <summary>
    /// The app as the phone starts it, against the panel stand-in on a free loopback port, with a
    /// fresh data folder that holds a stored session. App keeps static state, so it serves the whole run.
    /// </summary>
    public class RunningApp
    {
        public readonly string Url = "http://127.0.0.1:" + FreePort();
        public readonly int AwayPort = FreePort();
        public readonly string WhiteListFile;
        public readonly PanelServer Panel;
        readonly List<string> shown = new List<string>();

        public RunningApp()
        {
            Handset.DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            SecureStorage.SetAsync("session_id", "stored-session").Wait();
            WhiteListFile = Path.Combine(Handset.DataFolder, "whitelist.json");
            File.WriteAllText(WhiteListFile, "[\"localhost:" + AwayPort + "\", \"panel.example\", \"docs.example/help\"]");
            Panel = new PanelServer(Url + "/", WhiteListFile);
            Panel.Start();
            Environment.SetEnvironmentVariable("APP_URL", Url);
            Handset.Shown += line => { lock (shown) shown.Add(line); };
            Launcher.Program.Start().Wait();
            WaitFor(0, line => line.StartsWith("page loaded: " + Url + "/Default")).Wait();
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Main_WebView Page => (Main_WebView)Xamarin.Forms.Application.Current.MainPage;

        public int Mark()
        {
            lock (shown) return shown.Count;
        }

        public List<string> Since(int mark)
        {
            lock (shown) return shown.Skip(mark).ToList();
        }

        public Task Act(string line) => Launcher.Program.Act(line);

        public async Task<string> WaitFor(int mark, Func<string, bool> match, int seconds = 10)
        {
            string line = null;
            await Until(() => (line = Since(mark).FirstOrDefault(match)) != null, seconds);
            return line;
        }

        // Waits for a condition on the phone's main thread.
        public async Task Until(Func<bool> condition, int seconds = 10)
        {
            for (var clock = Stopwatch.StartNew(); !await Handset.Run(condition); await Task.Delay(20))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException();
            }
        }

        // Taps a link and returns what came of it: cancelled, loaded or failed.
        public async Task<string> Go(string url)
        {
            int mark = Mark();
            await Act("go " + url);
            return await WaitFor(mark, line => line.EndsWith(": " + url) && !line.StartsWith("browser"));
        }

        // The page handles each load one second after it, in order: once a sign-in page loaded
        // after the others opens the browser, the loads before it are handled.
        public async Task Settle()
        {
            int mark = Mark();
            await Act("go " + Url + "/SocialNetworkSignIn?C=Google");
            await WaitFor(mark, line => line == "browser opened: " + Url + "/LoginWithGoogle?IsAndroidDevice=S");
        }
    }
}
