/*
 * Starts the app on a web-view page, fetches the URL white list once and keeps the push token in
 * step with the server. When Firebase reports a new token, it is stored and a sync loop starts.
 * Every ten seconds, once both a session ID and a token are set, the loop calls the server. It
 * repeats until the server answers "true", which sets the shared flag and ends every running loop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Plugin.FirebasePushNotification;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace obvorio
{
    public partial class App : Application
    {
        public static readonly string appURL = Environment.GetEnvironmentVariable("APP_URL") ?? "https://panel.example";

        /// <summary>
        /// Shared by all sync loops: only a "true" reply sets it, and each new sync resets it to
        /// false.
        /// </summary>
        public static bool sw_TokenSynchronized = false;

        public static string userSessionID = string.Empty;
        public static string pushNotificationsToken = string.Empty;

        /// <summary>
        /// Stays null until a fetch succeeds, so calling ConfigureUrlWhiteList again retries after
        /// a failure.
        /// </summary>
        public static List<string> urlWhiteList = null;

        public App()
        {
            InitializeComponent();

            if (MainPage == null)
                MainPage = new Main_WebView();

            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;

            // This call is not awaited, so the constructor returns while urlWhiteList is still
            // null.
            ConfigureUrlWhiteList();
        }

        void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            pushNotificationsToken = e.Token;

            SynchronizePushNotificationsToken();
        }

        public static async void SynchronizePushNotificationsToken()
        {
            try
            {
                sw_TokenSynchronized = false;

                // Lets the caller return before the loop begins.
                await Task.Delay(1);

                while (!sw_TokenSynchronized)
                {
                    // Each check, the first included, waits 1000 ms × 10 = 10 seconds.
                    await Task.Delay(1000 * 10);

                    if (!string.IsNullOrEmpty(userSessionID) && !string.IsNullOrEmpty(pushNotificationsToken))
                    {
                        // A failed request is tried again on the next pass; it does not end the loop.
                        string response = null;
                        try { response = await new CustomTools().Get($"{appURL}/SynchronizePushNotificationsToken?UserSessionID=" + userSessionID + "&PushNotificationsToken=" + pushNotificationsToken); }
                        catch (Exception) { }

                        if (response == "true")
                        {
                            sw_TokenSynchronized = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        internal static async Task ConfigureUrlWhiteList()
        {
            try
            {
                if (urlWhiteList == null)
                {
                    // Request and parse errors are caught below, which leaves the list null.
                    urlWhiteList = JsonConvert.DeserializeObject<List<string>>(await new CustomTools().Get($"{appURL}/GetUrlWhiteList"));
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
            }
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
        }
    }
}
