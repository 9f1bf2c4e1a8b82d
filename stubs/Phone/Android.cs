// Stand-in for the members of Android (Mono.Android) that the head calls, which need a phone that
// these machines don't have. The phone's activities run on its main thread (Phone.Handset).
using System;
using System.Collections.Generic;
using System.Reflection;

using Phone;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public static class ResourceIdManager
    {
        // No library here has resource ids to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            // The context is ignored here, while Android's Intent(Context, Type) takes the package
            // for the component from it.
            Component = type;
        }

        internal Type Component { get; }

        public ActivityFlags Flags { get; set; }

        public OS.Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras = Extras ?? new OS.Bundle();
            Extras.values[name] = value;
            return this;
        }
    }

    public class Context
    {
        // A running SingleTop activity gets the intent through OnNewIntent; ClearTop closes the browser above it.
        public virtual void StartActivity(Intent intent)
        {
            Handset.Post(() =>
            {
                var attribute = intent.Component.GetCustomAttribute<App.ActivityAttribute>();
                App.Activity running = Handset.Foreground;
                // Only the attribute's LaunchMode is read; Android also honors an intent's
                // SingleTop flag, which this stub ignores.
                if (running != null && running.GetType() == intent.Component && attribute.LaunchMode == PM.LaunchMode.SingleTop)
                {
                    if (intent.Flags.HasFlag(ActivityFlags.ClearTop))
                        Handset.CloseBrowser();
                    running.OnNewIntent(intent);
                    return;
                }
                var activity = (App.Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                Handset.Foreground = activity;
                // Only OnCreate runs here; Android goes on to OnStart and OnResume.
                activity.OnCreate(null);
            });
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    public class Application : Content.Context
    {
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
            Context = this;
        }

        public static Content.Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Content.Context
    {
        public Content.Intent Intent { get; set; }

        protected internal virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnNewIntent(Content.Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Unlike Android, finishing here runs no OnPause, OnStop or OnDestroy; the activity is
        /// only dropped from Foreground.
        /// </summary>
        public void Finish()
        {
            Handset.Foreground = null;
            Handset.Show("app closed");
        }
    }
}
