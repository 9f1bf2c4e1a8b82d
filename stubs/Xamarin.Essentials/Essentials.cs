// Stand-in for the device side of Xamarin.Essentials (the package's Android build), which needs a
// phone. It takes the place of the package's netstandard build at run time, as that Android build
// does on a phone: same assembly name and version, same signatures.
using System;
using System.IO;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Phone;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// On a phone this keeps the activity for the APIs that need one; none here does.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    /// <summary>
    /// Each key is kept in a file of the phone's data folder, so it outlives a restart.
    /// </summary>
    public static class SecureStorage
    {
        static string KeyFile(string key) => Path.Combine(Handset.DataFolder, "SecureStorage", key);

        public static Task<string> GetAsync(string key)
        {
            string file = KeyFile(key);
            return Task.FromResult(File.Exists(file) ? File.ReadAllText(file) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Directory.CreateDirectory(Path.GetDirectoryName(KeyFile(key)));
            File.WriteAllText(KeyFile(key), value);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Handset.Online ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Handset.OpenBrowser(uri);
            return Task.CompletedTask;
        }
    }
}
