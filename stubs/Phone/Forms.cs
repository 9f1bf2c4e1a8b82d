// Stand-in for Xamarin.Forms' Android backend (Xamarin.Forms.Platform.Android), which needs a phone
// that these machines don't have. Forms.Init gives Xamarin.Forms the phone's services; the activity
// shows the app's MainPage, loads its WebViews over HTTP and puts its alerts to the phone's user.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Phone;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PhoneServices();
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
        }

        class PhoneResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => Handset.Post(() => SendSignals(-1)), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class PhoneServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Handset.IsMainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Dark here, whatever the system setting; on Android this follows the device's
            /// night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Dark;

            public void BeginInvokeOnMainThread(Action action)
            {
                Handset.Post(action);
            }

            public Ticker CreateTicker()
            {
                return new PhoneTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Handset.Post(() =>
                {
                    if (!callback())
                        timer.Dispose();
                }), null, interval, interval);
            }

            /// <summary>
            /// These throw here, while on Android they compute hashes, named sizes and colors,
            /// fetch streams, open URIs and measure views, so Forms calls that reach them, such as
            /// Device.OpenUri or named font sizes, throw.
            /// </summary>
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        public WebViewRenderer WebView { get; private set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Page page = application.MainPage;
            ((IVisualElementController)page).IsPlatformEnabled = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (sender, alert) => Handset.Ask(alert));
            // Only WebViews already in MainPage at this moment get a renderer, and the property
            // keeps the last one; Xamarin.Forms renders later views too.
            foreach (WebView web in ((IElementController)page).Descendants().OfType<WebView>())
                WebView = new WebViewRenderer(web);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }

    // Each navigation raises Navigating, fetches the URL over HTTP unless it was cancelled, and
    // raises Navigated with the final URL and its result.
    public class WebViewRenderer
    {
        static readonly HttpClient http = new HttpClient();

        readonly WebView element;
        string current_url;

        internal WebViewRenderer(WebView element)
        {
            this.element = element;
            var controller = (IWebViewController)element;
            element.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName && element.Source is UrlWebViewSource source)
                    Handset.Post(() => Navigate(source.Url));
            };
            controller.ReloadRequested += (sender, e) => Handset.Post(() => Navigate(current_url));
            // Scripts are printed, not run, and always give null; on Android the WebView runs them
            // and returns their result.
            controller.EvaluateJavaScriptRequested += script =>
            {
                Handset.Show("script: " + script);
                return Task.FromResult<string>(null);
            };
        }

        // Navigates as a link that the user taps does.
        public async void Navigate(string url)
        {
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, element.Source, url);
            ((IWebViewController)element).SendNavigating(navigating);
            if (navigating.Cancel)
            {
                Handset.Show("navigation cancelled: " + url);
                return;
            }
            current_url = url;
            string final_url = url;
            WebNavigationResult result = WebNavigationResult.Failure;
            if (Handset.Online)
            {
                try
                {
                    // A plain HTTP GET stands in for Android's WebView, so no scripts or linked
                    // resources load.
                    using (HttpResponseMessage response = await http.GetAsync(url))
                    {
                        final_url = response.RequestMessage.RequestUri.ToString();
                        result = WebNavigationResult.Success;
                    }
                }
                catch (Exception) { }
            }
            Handset.Show((result == WebNavigationResult.Success ? "page loaded: " : "page failed: ") + final_url);
            ((IWebViewController)element).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, element.Source, final_url, result));
        }
    }
}
