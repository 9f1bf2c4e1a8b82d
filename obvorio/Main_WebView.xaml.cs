/*
 * Hosts a web app in a WebView and connects it to the phone's browser, secure storage and push
 * notifications. On startup the page loads the URL whitelist and the stored session ID, then opens
 * the app's Default page with that ID. The Navigating handler then decides which links stay in the
 * WebView and which go to the system browser. The Navigated handler records the current URL, shows
 * or hides the failure overlay, and reads session IDs and social sign-in requests out of URLs.
 * current_webview_url, the static flags first_time_load and sw_SetWebviewEvents, and
 * App.userSessionID carry state between these steps, the retry button and notification handling.
 */
using Plugin.FirebasePushNotification;
using Plugin.LocalNotification;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using System.Net;

namespace obvorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Main_WebView : ContentPage
    {
        /// <summary>
        /// Stays empty until a navigation finishes with a URL longer than five characters. An empty
        /// value means no page has loaded yet, which switches off the offline check in Navigating
        /// and makes retry reload the start URL instead of calling Reload.
        /// </summary>
        public string current_webview_url = "";
        public Main_WebView()
        {
            InitializeComponent();
            FixStatusBarColor();
            StartWebviewWithSessionID();

            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;
        }
        /// <summary>
        /// On iOS the box view is sized to the status bar height from the platform IStatusBar
        /// service. On other platforms it is hidden, and any exception leaves the layout as it is.
        /// </summary>
        void FixStatusBarColor()
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    int height = DependencyService.Get<IStatusBar>().GetHeight();
                    my_BoxViewFixStatusBarColor.HeightRequest = height;
                }
                else
                    my_BoxViewFixStatusBarColor.IsVisible = false;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Called without await from the constructor and from retry. The one-millisecond delay
        /// makes the method return to its caller at once, so the remaining steps run later as a
        /// continuation.
        /// </summary>
        async void StartWebviewWithSessionID()
        {
            try
            {
                await Task.Delay(1);

                await App.ConfigureUrlWhiteList();

                try { App.userSessionID = await SecureStorage.GetAsync("session_id"); }
                catch (Exception ex) { string message = ex.Message; }
                // The start URL is set only while Source is still null. When retry has already set
                // Source, this run only refreshes the whitelist and App.userSessionID.
                if (my_webview.Source == null)
                {
                    my_webview.Source = App.appURL + "/Default?SessionID=" + App.userSessionID;
                    SetWebViewStartingUrlAndEvents();
                }
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        /// <summary>
        /// Because the flag is static, it stays true for the life of the process, so this method
        /// attaches the two handlers at most once across all instances of the page.
        /// </summary>
        public static bool sw_SetWebviewEvents = false;
        void SetWebViewStartingUrlAndEvents()
        {
            if (!sw_SetWebviewEvents)
            {
                sw_SetWebviewEvents = true;
                my_webview.Navigating += My_webview_Navigating;
                my_webview.Navigated += My_webview_Navigated;
            }
        }

        /// <summary>
        /// Seeded far in the past so that the first external link is never held back by the 1.5
        /// second throttle below.
        /// </summary>
        DateTime last_time_opened_browser = new DateTime(2000, 1, 1);
        private void My_webview_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // The connectivity check applies only after a page has loaded. This lets the very
                // first navigation go ahead and fail through Navigated, which shows the overlay
                // there instead.
                if (!string.IsNullOrEmpty(current_webview_url) && Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    e.Cancel = true;
                    ExecuteJavascript("notifyError('Revisa tu conexión a internet e Inténtalo de nuevo');");
                    ExecuteJavascript("RemoveLoading();");
                    ExecuteJavascript("RemoveLoadingDePago();");
                    return;
                }
                // Only URLs that start with http or www are filtered. Other schemes pass through
                // to the WebView without being cancelled.
                if (e.Url.ToLower().StartsWith("http") || e.Url.ToLower().StartsWith("www"))
                {
                    Uri navigation_uri = ParseNavigationUrl(e.Url);
                    if (e.Url.Contains("OpenInBrowser"))
                    {
                        e.Cancel = true;
                        // Takes the text between the first and any second "RequestUrl=". If the
                        // marker is missing, indexing [1] throws and the outer catch swallows it,
                        // after the navigation has already been cancelled.
                        string url_requested = e.Url.Split(new string[] { "RequestUrl=" }, StringSplitOptions.None)[1];
                        if (Device.RuntimePlatform == Device.Android && url_requested.ToLower().Contains("loginwith"))
                            url_requested += "&IsAndroidDevice=S";
                        Browser.OpenAsync(url_requested);
                    }
                    else if (!UrlMatchesEntry(navigation_uri, App.appURL) && !UrlMatchesEntry(navigation_uri, "paypal.com/checkoutnow") && !UrlMatchesEntry(navigation_uri, "checkout.stripe.com")
                        && !UrlMatchesEntry(navigation_uri, "www.paypal.com/smart/buttons") && !UrlMatchesEntry(navigation_uri, "js.stripe.com") && !UrlMatchesEntry(navigation_uri, "c.paypal.com")
                        && !UrlMatchesEntry(navigation_uri, "www.paypalobjects.com") && !UrlMatchesEntry(navigation_uri, "recaptcha.net") && !UrlMatchesEntry(navigation_uri, "www.paypal.com/signin")
                        && !UrlMatchesEntry(navigation_uri, "paypal.com/webapps") && !CheckIfUrlContainsItemFromWhiteList(e.Url))
                    {
                        e.Cancel = true;
                        // Repeated navigations to outside hosts within 1.5 seconds are cancelled
                        // without opening another browser window.
                        if ((DateTime.Now - last_time_opened_browser).TotalSeconds > 1.5)
                        {
                            last_time_opened_browser = DateTime.Now;
                            Browser.OpenAsync(e.Url);
                        }
                    }
                    else if (e.Url.Contains("RenviRioAppUserMobileSync") || e.Url.Contains(App.appURL + "/Login"))
                    {
                        try
                        {
                            App.SynchronizePushNotificationsToken();
                            DependencyService.Get<ICloseBrowser>().Close(true, true);
                        }
                        catch (Exception error) { Console.WriteLine(error.Message); }
                    }
                }
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        /// <summary>
        /// Returns false when the whitelist is null or empty. Otherwise it returns true as soon as
        /// any entry matches the parsed URL by host and path prefix.
        /// </summary>
        bool CheckIfUrlContainsItemFromWhiteList(string url)
        {
            if (App.urlWhiteList != null && App.urlWhiteList.Count > 0)
            {
                Uri uri = ParseNavigationUrl(url);
                foreach (string myurl in App.urlWhiteList)
                {
                    if (UrlMatchesEntry(uri, myurl))
                        return true;
                }
            }
            return false;
        }
        private static Uri ParseNavigationUrl(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri;
            if (Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
                return uri;
            return null;
        }
        private static bool UrlMatchesEntry(Uri uri, string entry)
        {
            if (uri == null || string.IsNullOrEmpty(entry))
                return false;
            int scheme_end = entry.IndexOf("://", StringComparison.Ordinal);
            if (scheme_end >= 0)
                entry = entry.Substring(scheme_end + 3);
            int path_start = entry.IndexOf('/');
            string entry_host = path_start >= 0 ? entry.Substring(0, path_start) : entry;
            string entry_path = path_start >= 0 ? entry.Substring(path_start) : "";
            if (entry_host.Length == 0)
                return false;
            // When the entry names a port, the URI's host:port Authority is compared instead of
            // the bare Host. Authority leaves out default ports.
            string host = entry_host.Contains(":") ? uri.Authority : uri.Host;
            bool host_matches = host.Equals(entry_host, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + entry_host, StringComparison.OrdinalIgnoreCase);
            return host_matches && uri.AbsolutePath.StartsWith(entry_path, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// The status step is awaited first, so its one-second delay runs before session or sign-in
        /// URLs are handled.
        /// </summary>
        async private void My_webview_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await HandleNavigationStatus(e);
            HandleAppBehaviors(e);
        }
        /// <summary>
        /// Static, so once any load succeeds, later failures on Android no longer show the overlay
        /// unless the device is offline.
        /// </summary>
        public static bool first_time_load = true;
        async Task HandleNavigationStatus(WebNavigatedEventArgs e)
        {
            try
            {
                if (e.Url != null && e.Url.Length > 5)
                {
                    current_webview_url = e.Url;
                }
                // A failure with a working connection shows the overlay only on Android while the
                // first load is still pending. In every other such case the overlay is left as it
                // was.
                if (e.Result == WebNavigationResult.Failure)
                {
                    await Task.Delay(1000);
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        ShowMessageFailedNavigation();
                        return;
                    }
                    else if (Device.RuntimePlatform == Device.Android && first_time_load)
                    {
                        ShowMessageFailedNavigation();
                        return;
                    }
                }
                else
                {
                    await Task.Delay(1000);
                    // The fade is started but not awaited. first_time_load is cleared only on a
                    // successful navigation.
                    my_webview.FadeTo(1, 50);
                    first_time_load = false;
                    RemoveMessageFailedNavigation();
                }
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        void ShowMessageFailedNavigation()
        {
            lyt_failed_navigation.Opacity = 1;
            lyt_failed_navigation.InputTransparent = false;
            btn_intentar_de_nuevo.IsVisible = true;
            indicator_loader.IsVisible = false;
        }
        /// <summary>
        /// Besides making the overlay transparent, this also stops it from catching taps. It puts
        /// the retry button and loader back into the state the next failure screen starts from.
        /// </summary>
        void RemoveMessageFailedNavigation()
        {
            lyt_failed_navigation.Opacity = 0;
            lyt_failed_navigation.InputTransparent = true;
            btn_intentar_de_nuevo.IsVisible = true;
            indicator_loader.IsVisible = false;
        }
        private void HandleAppBehaviors(WebNavigatedEventArgs e)
        {
            try
            {
                // The session ID is accepted only from URLs whose host and path match App.appURL,
                // so the same marker on another host is ignored. The "UserSessionID" query value
                // is passed on as it is, including null when it is absent.
                if (e.Url.Contains("RenviRioAppUserMobileSync"))
                {
                    Uri url = new Uri(e.Url);
                    if (UrlMatchesEntry(url, App.appURL))
                    {
                        var query = System.Web.HttpUtility.ParseQueryString(url.Query);
                        SetSessionID(query.Get("UserSessionID"));
                    }
                }
                else if (e.Url.Contains("SocialNetworkSignIn"))
                {
                    // Query key "C" picks the provider. An unknown or missing value does nothing,
                    // and a malformed URL throws into the catch below.
                    Uri url = new Uri(e.Url);
                    var query = System.Web.HttpUtility.ParseQueryString(url.Query);
                    string social_network = query.Get("C");
                    if (social_network == "Facebook")
                        LoginWithFacebook();
                    else if (social_network == "Apple")
                        LoginWithApple();
                    else if (social_network == "Google")
                        LoginWithGoogle();
                }
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        async void SetSessionID(string session_id)
        {
            try
            {
                // The ID is written to secure storage only when it changes. A missing query key
                // clears the stored ID.
                if (App.userSessionID != session_id)
                {
                    App.userSessionID = session_id;
                    await SecureStorage.SetAsync("session_id", session_id ?? string.Empty);
                }
            }
            catch (Exception) { }
        }

        private void LoginWithFacebook()
        {
            OpenSocialNetworkSignIn("Facebook");
        }

        private void LoginWithApple()
        {
            OpenSocialNetworkSignIn("Apple");
        }
        private void LoginWithGoogle()
        {
            OpenSocialNetworkSignIn("Google");
        }
        // The panel's sign-in page opens in the phone's browser, as the OpenInBrowser branch does;
        // the sign-in comes back through RenviRioAppUserMobileSync.
        void OpenSocialNetworkSignIn(string social_network)
        {
            string url_requested = App.appURL + "/LoginWith" + social_network;
            // Uses "?" because this URL has no query of its own, whereas the OpenInBrowser branch
            // appends to an existing query with "&".
            if (Device.RuntimePlatform == Device.Android)
                url_requested += "?IsAndroidDevice=S";
            Browser.OpenAsync(url_requested);
        }
        /// <summary>
        /// Fire-and-forget: callers do not wait for the script, and script errors are swallowed.
        /// </summary>
        public async void ExecuteJavascript(string javascript_code)
        {
            try
            {
                await my_webview.EvaluateJavaScriptAsync(javascript_code);
            }
            catch (Exception e)
            {
                string message = e.Message;
            }
        }
        private void Btn_Intentar_de_Nuevo_Clicked(object sender, EventArgs e)
        {
            try
            {
                btn_intentar_de_nuevo.IsVisible = false;
                indicator_loader.IsVisible = true;
                // Runs before the branches below. Because the startup yields at its first await,
                // the Source assignment below happens first, so the startup only reloads the
                // whitelist and session ID.
                if (first_time_load)
                {
                    StartWebviewWithSessionID();
                }
                if (!string.IsNullOrEmpty(current_webview_url))
                {
                    my_webview.Reload();
                }
                else
                {
                    // Reached when no page has ever loaded. It rebuilds the start URL from the
                    // current App.userSessionID and makes sure the handlers are attached.
                    my_webview.Source = App.appURL + "/Default?SessionID=" + App.userSessionID;
                    SetWebViewStartingUrlAndEvents();
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
        }
        // use this to receive notifications while your app is in foreground
        private void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                // Local Notification
                var dataPayload = e.Data;

                // The payload must contain "title", "body" and "RedirectUrl". If any is missing,
                // the indexer throws and no notification is shown. RedirectUrl is carried in
                // ReturningData.
                var notification = new NotificationRequest
                {
                    BadgeNumber = 1,
                    Title = dataPayload["title"].ToString(),
                    Description = dataPayload["body"].ToString(),
                    ReturningData = dataPayload["RedirectUrl"].ToString(),
                    Android = new Plugin.LocalNotification.AndroidOption.AndroidOptions
                    {
                        ChannelId = "FirebasePushNotificationChannel",
                        Priority = Plugin.LocalNotification.AndroidOption.AndroidPriority.Max,
                        IconLargeName = new Plugin.LocalNotification.AndroidOption.AndroidIcon
                        {
                            ResourceName = "noti_icon_renvirio"
                        },
                        IconSmallName = new Plugin.LocalNotification.AndroidOption.AndroidIcon
                        {
                            ResourceName = "noti_icon_renvirio"
                        }
                    }
                };
                LocalNotificationCenter.Current.Show(notification);
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        private async void Current_OnNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {
            try
            {
                // Notifications without "RedirectUrl" are ignored. Its value is treated as a path
                // and appended to App.appURL.
                if (e.Data != null && e.Data.ContainsKey("RedirectUrl"))
                {
                    string redirect_url = e.Data["RedirectUrl"].ToString();
                    await HandleNotificationOpened(redirect_url);
                }
            }
            catch (Exception error)
            {
                string message = error.Message;
            }
        }
        async Task HandleNotificationOpened(string redirect_url)
        {
            // Pages whose URL contains "service" or "landingpage" ask first. Choosing "Salir"
            // navigates, while "Permanecer Aquí" keeps the current page.
            if (current_webview_url.ToLower().Contains("service") || current_webview_url.ToLower().Contains("landingpage"))
            {
                if (await DisplayAlert("Advertencia", "Si sale ahora perderá los datos que no halla guardado", "Salir", "Permanecer Aquí"))
                {
                    my_webview.Source = App.appURL + redirect_url;
                }
            }
            else
                my_webview.Source = App.appURL + redirect_url;

            // Removing before adding leaves exactly one subscription of each handler, whether or
            // not the startup ever attached them. This runs even when the user chose to stay.
            my_webview.Navigating -= My_webview_Navigating;
            my_webview.Navigated -= My_webview_Navigated;

            my_webview.Navigating += My_webview_Navigating;
            my_webview.Navigated += My_webview_Navigated;
        }
        /// <summary>
        /// Returning true stops the platform's default back action, such as closing the page. The
        /// web page's GoToLastPage script decides what back does instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ExecuteJavascript("GoToLastPage();");
            return true;
        }
    }
}
