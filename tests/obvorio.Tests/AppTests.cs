/*
 * Drives the app end to end through the shared RunningApp fixture: tests act as the user or phone
 * with Act and Go, then check shown lines, page views and stored values. The fixture and its log
 * outlast each test, so most tests take a Mark first and assert only on lines Since it. View
 * checks go through Until or Handset.Run, which read the page on the phone's main thread.
 */
using System.Linq;
using System.Threading.Tasks;

using Panel;
using Phone;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace obvorio.Tests
{
    public class AppTests : IClassFixture<RunningApp>
    {
        readonly RunningApp app;

        /// <summary>
        /// xUnit builds a new instance for each test, so this puts the handset back online before
        /// every test, even after one that went offline.
        /// </summary>
        public AppTests(RunningApp app)
        {
            this.app = app;
            Handset.Online = true;
        }

        static T Find<T>(string name) => RunningApp.Page.FindByName<T>(name);

        /// <summary>
        /// Both must hold: the layout counts as shown only when it is fully opaque and also takes
        /// input.
        /// </summary>
        static bool RetryScreenShown => Find<StackLayout>("lyt_failed_navigation").Opacity == 1 && !Find<StackLayout>("lyt_failed_navigation").InputTransparent;

        [Fact]
        public async Task Start_loads_the_panel_with_the_stored_session_and_fades_it_in()
        {
            Assert.Contains("page loaded: " + app.Url + "/Default?SessionID=stored-session", app.Since(0));
            // The white list matches, in order, the entries the fixture wrote to the file it gave
            // the panel.
            Assert.Equal(new[] { "localhost:" + app.AwayPort, "panel.example", "docs.example/help" }, App.urlWhiteList);
            await app.Until(() => Find<HybridWebView>("my_webview").Opacity == 1);
            Assert.False(Find<BoxView>("my_BoxViewFixStatusBarColor").IsVisible);
        }

        [Fact]
        public async Task Links_load_in_the_app_or_open_once_in_the_browser()
        {
            Assert.StartsWith("page loaded", await app.Go(app.Url + "/Orders"));
            Assert.StartsWith("page failed", await app.Go("https://checkout.stripe.com/pay"));
            Assert.StartsWith("page failed", await app.Go("http://panel.example/page"));

            int mark = app.Mark();
            // Links within 1.5 s of one that another test opened are not opened; the first one after is.
            while (!app.Since(mark).Contains("browser opened: https://elsewhere.example/a"))
                Assert.StartsWith("navigation cancelled", await app.Go("https://elsewhere.example/a"));
            // The Single check below shows that /b, inside the window of the link just opened,
            // opened nothing, while the OpenInBrowser route still opened its RequestUrl with
            // &IsAndroidDevice=S appended after the existing query.
            mark = app.Mark();
            Assert.StartsWith("navigation cancelled", await app.Go("https://elsewhere.example/b"));
            Assert.StartsWith("navigation cancelled", await app.Go(app.Url + "/OpenInBrowser?RequestUrl=https://id.example/loginwith?a=1"));
            Assert.Equal("browser opened: https://id.example/loginwith?a=1&IsAndroidDevice=S", app.Since(mark).Single(line => line.StartsWith("browser")));
        }

        [Fact]
        public async Task White_list_entries_match_by_port_sub_domain_and_path_and_other_schemes_pass()
        {
            // Only the listed localhost port passes; the next port up is cancelled.
            Assert.DoesNotContain("cancelled", await app.Go("http://localhost:" + app.AwayPort + "/a"));
            Assert.Contains("cancelled", await app.Go("http://localhost:" + (app.AwayPort + 1) + "/a"));
            // A bare host entry passes any port and the www sub-domain, but not a name that merely
            // ends with it, as evilpanel.example shows.
            Assert.DoesNotContain("cancelled", await app.Go("http://panel.example:8080/a"));
            Assert.DoesNotContain("cancelled", await app.Go("http://www.panel.example/a"));
            Assert.Contains("cancelled", await app.Go("http://evilpanel.example/a"));
            // A host-and-path entry passes only paths under /help.
            Assert.DoesNotContain("cancelled", await app.Go("http://docs.example/help/a"));
            Assert.Contains("cancelled", await app.Go("http://docs.example/other"));
            Assert.DoesNotContain("cancelled", await app.Go("mailto:someone@panel.example"));

            int mark = app.Mark();
            // With Url instead of RequestUrl, OpenInBrowser is still cancelled but opens no
            // browser.
            Assert.Contains("cancelled", await app.Go(app.Url + "/OpenInBrowser?Url=https://id.example/"));
            Assert.DoesNotContain(app.Since(mark), line => line.StartsWith("browser"));
        }

        [Fact]
        public async Task Offline_navigation_is_cancelled_and_the_page_is_told()
        {
            await app.Go(app.Url + "/Orders");
            await app.Act("offline");
            int mark = app.Mark();
            Assert.StartsWith("navigation cancelled", await app.Go(app.Url + "/Cart"));
            // Only script lines are compared, in the order they ran: the error notice, then both
            // loading indicators removed.
            Assert.Equal(new[] { "script: notifyError('Revisa tu conexión a internet e Inténtalo de nuevo');", "script: RemoveLoading();", "script: RemoveLoadingDePago();" },
                app.Since(mark).Where(line => line.StartsWith("script")));
        }

        [Fact]
        public async Task A_load_failed_offline_shows_the_retry_screen_until_a_retry_loads()
        {
            // Nothing listens on the away port yet, so this first load fails.
            string away = "http://localhost:" + app.AwayPort + "/Away";
            int mark = app.Mark();
            Assert.StartsWith("page failed", await app.Go(away));
            await app.Act("offline");
            await app.Until(() => RetryScreenShown);

            // A server on the away port lets the retry load succeed.
            new PanelServer("http://localhost:" + app.AwayPort + "/", app.WhiteListFile).Start();
            await app.Act("online");
            await app.Act("press Intentar de Nuevo");
            // Success shows as the away page loading and the retry layout fading back to opacity
            // 0.
            await app.WaitFor(mark, line => line == "page loaded: " + away);
            await app.Until(() => Find<StackLayout>("lyt_failed_navigation").Opacity == 0);
        }

        [Fact]
        public async Task After_the_first_page_a_load_failed_online_shows_no_retry_screen()
        {
            Assert.StartsWith("page failed", await app.Go("http://panel.example/gone"));
            // Settle waits until the page has handled the failed load, so the check below cannot
            // pass merely by running too early.
            await app.Settle();
            Assert.False(RetryScreenShown);
        }

        [Fact]
        public async Task Sign_in_closes_the_browser_and_stores_the_session()
        {
            await app.Go(app.Url + "/OpenInBrowser?RequestUrl=https://id.example/");
            int mark = app.Mark();
            await app.Act("go " + app.Url + "/Login?User=ann");
            // Login ends on the sync page, whose UserSessionID value is the one kept.
            string loaded = await app.WaitFor(mark, line => line.StartsWith("page loaded: " + app.Url + "/RenviRioAppUserMobileSync?UserSessionID="));
            Assert.Contains("browser closed: https://id.example/", app.Since(mark));
            // The stored session is the text after the last '=', so ...UserSessionID=abc gives
            // abc; .Result is read inside the main-thread poll.
            await app.Until(() => SecureStorage.GetAsync("session_id").Result == loaded.Split('=').Last());
        }

        [Fact]
        public async Task A_sync_page_on_a_foreign_host_stores_no_session()
        {
            await app.Go("http://www.panel.example/RenviRioAppUserMobileSync?UserSessionID=forged");
            await app.Settle();
            Assert.NotEqual("forged", await SecureStorage.GetAsync("session_id"));
        }

        [Fact]
        public async Task A_new_push_token_is_synchronized_with_the_signed_in_session()
        {
            int mark = app.Mark();
            await app.Act("go " + app.Url + "/Login?User=bea");
            await app.WaitFor(mark, line => line.StartsWith("page loaded: " + app.Url + "/RenviRioAppUserMobileSync"));
            // The panel is down for the first attempt, ten seconds after the token comes, and back for the next.
            app.Panel.Stop();
            await app.Act("token");
            // Twelve seconds covers the ten-second first attempt while the panel is stopped.
            await Task.Delay(12000);
            app.Panel.Start();
            // Waits up to 30 s until the panel maps the signed-in session to the current non-empty
            // token.
            await app.Until(() => App.pushNotificationsToken != "" && app.Panel.Sessions.TryGetValue(App.userSessionID, out string token) && token == App.pushNotificationsToken, 30);
        }

        [Fact]
        public async Task A_push_with_title_body_and_redirect_is_shown_and_one_without_body_is_not()
        {
            int mark = app.Mark();
            // This push has no body, so it must add no notification line.
            await app.Act("push title=Order;RedirectUrl=/Orders");
            await app.Act("push title=Hi;body=There;RedirectUrl=/Orders");
            await app.WaitFor(mark, line => line == "notification [FirebasePushNotificationChannel, Max, noti_icon_renvirio, noti_icon_renvirio] Hi: There -> /Orders");
            Assert.Single(app.Since(mark), line => line.StartsWith("notification"));
        }

        [Fact]
        public async Task An_opened_notification_goes_to_its_page_and_on_a_service_page_asks_first()
        {
            await app.Go(app.Url + "/Services");
            WebViewSource source = Find<HybridWebView>("my_webview").Source;
            int mark = app.Mark();
            await app.Act("open /Profile");
            await app.WaitFor(mark, line => line.StartsWith("alert: Advertencia"));
            await app.Act("Permanecer Aquí");
            // Source is read through Handset.Run so the view is touched on the main thread, and
            // compared by reference to show staying changed nothing.
            Assert.Same(source, await Handset.Run(() => Find<HybridWebView>("my_webview").Source));

            mark = app.Mark();
            await app.Act("open /Profile");
            await app.Act("Salir");
            await app.WaitFor(mark, line => line == "page loaded: " + app.Url + "/Profile");
        }

        [Fact]
        public async Task Back_asks_the_page_to_go_back_and_keeps_the_app_open()
        {
            int mark = app.Mark();
            await app.Act("back");
            Assert.Contains("script: GoToLastPage();", app.Since(mark));
            // A non-null foreground shows that back did not close the app.
            Assert.NotNull(Handset.Foreground);
        }

        [Fact]
        public async Task A_social_sign_in_page_opens_that_networks_sign_in()
        {
            int mark = app.Mark();
            await app.Go(app.Url + "/SocialNetworkSignIn?C=Twitter");
            await app.Settle();
            Assert.Single(app.Since(mark), line => line.StartsWith("browser"));
        }
    }
}
