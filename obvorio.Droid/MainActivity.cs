/*
 * Hosts the Xamarin.Forms App as the launcher activity. OnCreate sets up Xamarin.Essentials and
 * Forms, which must come before LoadApplication, then gives the starting intent to the push plugin
 * so that a notification which launched the app is processed. Because the activity is declared
 * SingleTop, a later intent for the running instance at the top arrives through OnNewIntent, which
 * passes it on the same way.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using Plugin.FirebasePushNotification;

using Xamarin.Forms;

namespace obvorio.Droid
{
    [Activity(Label = "obvorio", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            LoadApplication(new App());

            FirebasePushNotificationManager.ProcessIntent(this, Intent);
        }

        // A tapped push notification brings the running activity back with a new intent.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            FirebasePushNotificationManager.ProcessIntent(this, intent);
        }
    }
}
