// Stand-in for the phone's device services (assembly Xamarin.Essentials), with only the members
// that the app calls. Settings (environment variables, read when used):
//   PHONE_PREFERENCES  the file that keeps Preferences, one key=value a line (default: preferences.txt)
//   PHONE_PERMISSIONS  "denied" refuses every permission; otherwise all are granted
//   PHONE_LOCATION     LAT,LNG where the phone is; unset means location is switched off
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Preferences live in a plain text file here, re-read on every call, rather than in the
        /// platform's own settings store as in Xamarin.Essentials.
        /// </summary>
        static string FilePath => Environment.GetEnvironmentVariable("PHONE_PREFERENCES") ?? "preferences.txt";

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Where(line => line.Contains('=')).ToDictionary(line => line.Split('=')[0], line => line.Substring(line.IndexOf('=') + 1))
            : new Dictionary<string, string>();

        static T Get<T>(string key, T defaultValue) =>
            Load().TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Get<bool>(key, defaultValue);
        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static void Set(string key, double value)
        {
            var values = Load();
            values[key] = value.ToString("R", CultureInfo.InvariantCulture);
            File.WriteAllLines(FilePath, values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public enum PermissionStatus { Denied = 1, Granted = 3 }

    public static class Permissions
    {
        public class BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        static Task<PermissionStatus> Status() => Task.FromResult(
            Environment.GetEnvironmentVariable("PHONE_PERMISSIONS") == "denied" ? PermissionStatus.Denied : PermissionStatus.Granted);

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Status();
        /// <summary>
        /// RequestAsync asks no one and gives the same fixed status as CheckStatusAsync, unlike
        /// Xamarin.Essentials, which may prompt the user.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Status();
    }

    public enum GeolocationAccuracy { Medium = 3 }

    public class GeolocationRequest
    {
        /// <summary>
        /// Both arguments are dropped, unlike Xamarin.Essentials, where they set the accuracy and
        /// timeout of the fix.
        /// </summary>
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var where = Environment.GetEnvironmentVariable("PHONE_LOCATION")
                ?? throw new FeatureNotEnabledException("Location is switched off.");
            var parts = where.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult(new Location { Latitude = parts[0], Longitude = parts[1] });
        }
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            Console.WriteLine("Clipboard: " + value);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException { }
}
