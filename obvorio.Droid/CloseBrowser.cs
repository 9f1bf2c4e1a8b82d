using Android.Content;

using Xamarin.Forms;

[assembly: Dependency(typeof(obvorio.Droid.CloseBrowser))]
namespace obvorio.Droid
{
    public class CloseBrowser : ICloseBrowser
    {
        /// <summary>
        /// Starts MainActivity again, which brings the app back in front of the browser that it
        /// opened and closes that browser. A start from the application's Context needs NewTask.
        /// </summary>
        public void Close(bool clearTop, bool singleTop)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            if (clearTop)
                intent.AddFlags(ActivityFlags.ClearTop);
            if (singleTop)
                intent.AddFlags(ActivityFlags.SingleTop);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
