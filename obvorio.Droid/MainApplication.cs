/*
 * Initializes the Firebase push plugin in Application.OnCreate, which Android runs before any
 * activity, so the plugin is set up before MainActivity starts.
 */
using System;

using Android.App;
using Android.Runtime;

using Plugin.FirebasePushNotification;

namespace obvorio.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            FirebasePushNotificationManager.Initialize(this, false);
        }
    }
}
