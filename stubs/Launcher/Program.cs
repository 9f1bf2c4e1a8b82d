// Stand-in for the phone's launcher and its user, which these machines don't have: it starts the
// app as Android does (MainApplication, then MainActivity) and takes the user's actions, one line
// each, from standard input. What the phone shows is printed.
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Runtime;
using obvorio.Droid;
using Phone;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Start().Wait();
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
                Act(line).Wait();
        }

        public static Task Start()
        {
            return Handset.Run(() =>
            {
                var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                application.StartActivity(new Intent(application, typeof(MainActivity)));
            });
        }

        // While an alert is up, a line with the text of one of its buttons answers it.
        public static Task Act(string line)
        {
            return Handset.Run(() =>
            {
                if (Handset.Answer(line))
                    return;
                string[] words = line.Split(new[] { ' ' }, 2);
                string rest = words.Length > 1 ? words[1] : "";
                switch (words[0])
                {
                    case "go":
                        ((FormsAppCompatActivity)Handset.Foreground).WebView.Navigate(rest);
                        break;
                    case "back":
                        Handset.Foreground.OnBackPressed();
                        break;
                    case "offline":
                    case "online":
                        Handset.Online = words[0] == "online";
                        Handset.Show("network: " + words[0]);
                        break;
                    case "press":
                        Press(rest);
                        break;
                    case "token":
                        FirebaseService.NewToken();
                        break;
                    case "push":
                        FirebaseService.Send(rest.Split(';').Select(pair => pair.Split(new[] { '=' }, 2))
                            .ToDictionary(pair => pair[0].Trim(), pair => (object)(pair.Length > 1 ? pair[1] : "")));
                        break;
                    case "open":
                        Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity))
                            .AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop).PutExtra("RedirectUrl", rest));
                        break;
                    default:
                        Handset.Show("unknown action: " + line);
                        break;
                }
            });
        }

        // Presses the button with that text where the user can see and touch it.
        static void Press(string text)
        {
            // Unlike a finger, this finds a button even when another view covers it or it lies off
            // screen; the only checks are IsVisible, Opacity and InputTransparent along the parent
            // chain.
            Button button = ((IElementController)Xamarin.Forms.Application.Current.MainPage).Descendants().OfType<Button>()
                .FirstOrDefault(candidate => candidate.Text == text && CanTouch(candidate));
            if (button == null)
            {
                Handset.Show("no button to press: " + text);
                return;
            }
            Handset.Show("pressed: " + text);
            ((IButtonController)button).SendClicked();
        }

        static bool CanTouch(Element element)
        {
            for (; element is VisualElement visual; element = element.Parent)
            {
                if (!visual.IsVisible || visual.Opacity <= 0 || visual.InputTransparent)
                    return false;
            }
            return true;
        }
    }
}
