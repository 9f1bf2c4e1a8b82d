// Stand-in for Plugin.FirebasePushNotification, with Firebase's push service (FirebaseService)
// behind it, which NuGet doesn't serve here and which needs a phone.
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Phone;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public interface IFirebasePushNotification
    {
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.current;
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager current = new FirebasePushNotificationManager();

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        // Firebase's service needs no set-up here.
        public static void Initialize(Context context, bool resetToken)
        {
        }

        /// <summary>
        /// An intent that carries a tapped notification's data raises OnNotificationOpened with it.
        /// </summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
            if (intent?.Extras != null)
                current.OnNotificationOpened?.Invoke(current, new FirebasePushNotificationResponseEventArgs { Data = intent.Extras.values.ToDictionary(pair => pair.Key, pair => pair.Value) });
        }

        internal void TokenRefreshed(string token)
        {
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs { Token = token });
        }

        internal void Received(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs { Data = data });
        }
    }

    /// <summary>
    /// Firebase's push service: hands the app a new token or a data message when the phone's user asks.
    /// </summary>
    public static class FirebaseService
    {
        public static void NewToken()
        {
            Handset.Post(() => FirebasePushNotificationManager.current.TokenRefreshed(Guid.NewGuid().ToString("N")));
        }

        public static void Send(IDictionary<string, object> data)
        {
            Handset.Post(() => FirebasePushNotificationManager.current.Received(data));
        }
    }
}
