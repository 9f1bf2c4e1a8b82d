// Stand-in for Plugin.LocalNotification, with the phone's notification shade behind it, which
// NuGet doesn't serve here and which needs a phone. Show puts the notification in the shade.
using System.Threading.Tasks;

using Phone;
using Plugin.LocalNotification.AndroidOption;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int BadgeNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public AndroidOptions Android { get; set; } = new AndroidOptions();
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
    }

    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; } = new NotificationShade();

        class NotificationShade : INotificationService
        {
            public Task<bool> Show(NotificationRequest request)
            {
                AndroidOptions android = request.Android;
                // BadgeNumber is ignored here, while the plugin sets it as the notification's
                // number.
                Handset.Show("notification [" + android.ChannelId + ", " + android.Priority + ", " + android.IconLargeName.ResourceName + ", "
                    + android.IconSmallName.ResourceName + "] " + request.Title + ": " + request.Description + " -> " + request.ReturningData);
                return Task.FromResult(true);
            }
        }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public enum AndroidPriority
    {
        Max = 2
    }

    public class AndroidIcon
    {
        public string ResourceName { get; set; }
    }

    public class AndroidOptions
    {
        public string ChannelId { get; set; }
        public AndroidPriority Priority { get; set; }
        public AndroidIcon IconLargeName { get; set; }
        public AndroidIcon IconSmallName { get; set; }
    }
}
