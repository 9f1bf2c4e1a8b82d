// Stand-in for the phone itself, which these machines don't have: its main thread, its network
// switch, its screen, its browser, its alerts and its data folder. The phone's console program
// (stubs/Launcher) acts on the app through it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Phone
{
    public static class Handset
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread main_thread = new Thread(Loop) { IsBackground = true, Name = "main" };

        public static bool Online = true;
        public static string DataFolder = Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Path.GetTempPath(), "obvorio-phone");
        public static string BrowserUrl;
        public static Android.App.Activity Foreground;
        public static event Action<string> Shown;

        static string[] alert_buttons;
        static Action<string> alert_answered;

        static Handset()
        {
            main_thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == main_thread;

        /// <summary>
        /// Queues work for the main thread, as Android's main looper does.
        /// </summary>
        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs work on the main thread and ends when it has run.
        /// </summary>
        public static Task<T> Run<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static Task Run(Action work)
        {
            return Run(() => { work(); return true; });
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Show("crash: " + e.Message); }
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                Handset.Post(() => callback(state));
            }
        }

        /// <summary>
        /// What the phone shows to its user.
        /// </summary>
        public static void Show(string what)
        {
            Console.WriteLine(what);
            Shown?.Invoke(what);
        }

        public static void OpenBrowser(string url)
        {
            BrowserUrl = url;
            Show("browser opened: " + url);
        }

        public static void CloseBrowser()
        {
            if (BrowserUrl != null)
                Show("browser closed: " + BrowserUrl);
            BrowserUrl = null;
        }

        public static void Ask(string title, string message, string[] buttons, Action<string> answered)
        {
            alert_buttons = buttons;
            alert_answered = answered;
            Show("alert: " + title + ": " + message + " [" + string.Join("] [", buttons) + "]");
        }

        /// <summary>
        /// Answers the alert that is up with the text of one of its buttons.
        /// </summary>
        public static bool Answer(string button)
        {
            if (alert_buttons == null || !alert_buttons.Contains(button))
                return false;
            Action<string> answered = alert_answered;
            alert_buttons = null;
            alert_answered = null;
            answered(button);
            return true;
        }
    }
}
