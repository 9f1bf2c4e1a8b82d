// Stand-in for the phone itself, which these machines don't have: its main thread, its network
// switch, its screen, its browser, its alerts and its data folder. The phone's console program
// (stubs/Launcher) acts on the app through it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms.Internals;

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

        static AlertArguments alert;

        static Handset()
        {
            main_thread.Start();
        }

        public static bool IsMainThread => Thread.CurrentThread == main_thread;

        // Queues work for the main thread, as Android's main looper does.
        public static void Post(Action action)
        {
            queue.Add(action);
        }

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
                // The exception is printed and the loop goes on, whereas on Android an uncaught
                // exception on the main thread ends the app.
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

        public static void Ask(AlertArguments question)
        {
            alert = question;
            Show("alert: " + question.Title + ": " + question.Message + " [" + question.Accept + "] [" + question.Cancel + "]");
        }

        public static bool Answer(string button)
        {
            AlertArguments question = alert;
            if (question == null || (button != question.Accept && button != question.Cancel))
                return false;
            alert = null;
            question.SetResult(button == question.Accept);
            return true;
        }
    }
}
