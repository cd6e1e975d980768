/*
 * Stand-in for Xamarin.Essentials, whose served package throws off a device. Only the members the
 * app calls: Preferences kept in a file under the user's home, AppInfo read from the app's Android
 * manifest and strings, VersionTracking of the manifest's versionCode, and Email handed to the
 * device that runs the app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "shared_prefs", "xamarin.essentials.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static string GetRaw(string key) => Load().TryGetValue(key, out var value) ? value : null;

        static void SetRaw(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static int Get(string key, int defaultValue) => GetRaw(key) is string s ? int.Parse(s) : defaultValue;
        public static bool Get(string key, bool defaultValue) => GetRaw(key) is string s ? bool.Parse(s) : defaultValue;
        public static string Get(string key, string defaultValue) => GetRaw(key) ?? defaultValue;

        public static void Set(string key, int value) => SetRaw(key, value.ToString());
        public static void Set(string key, bool value) => SetRaw(key, value.ToString());
        public static void Set(string key, string value) => SetRaw(key, value);
    }

    public static class AppInfo
    {
        static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

        static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

        public static string PackageName => (string)Manifest.Attribute("package");

        public static string BuildString => (string)Manifest.Attribute(Android + "versionCode");

        /// <summary>The application's label, with an @string/ reference read from Resources/values/strings.xml.</summary>
        public static string Name
        {
            get
            {
                var label = (string)Manifest.Element("application")?.Attribute(Android + "label");
                if (label == null || !label.StartsWith("@string/"))
                    return label;
                var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml")).Root;
                return strings.Elements("string").First(s => (string)s.Attribute("name") == label.Substring(8)).Value;
            }
        }
    }

    public static class VersionTracking
    {
        const string BuildsKey = "VersionTracking.Builds";
        static bool? isFirstLaunchForCurrentBuild;

        /// <summary>Starts tracking: the app calls it early at each launch.</summary>
        public static void Track() => _ = IsFirstLaunchForCurrentBuild;

        /// <summary>
        /// Read once a process, as one launch: true while the current build is not among the builds
        /// seen before, which are kept in Preferences.
        /// </summary>
        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                if (isFirstLaunchForCurrentBuild == null)
                {
                    var builds = Preferences.Get(BuildsKey, string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
                    isFirstLaunchForCurrentBuild = !builds.Contains(AppInfo.BuildString);
                    if (isFirstLaunchForCurrentBuild.Value)
                        Preferences.Set(BuildsKey, string.Join("|", builds.Append(AppInfo.BuildString)));
                }
                return isFirstLaunchForCurrentBuild.Value;
            }
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        /// <summary>The device's mail app: the device that runs the app sets it.</summary>
        public static Action<EmailMessage> Composer { get; set; }

        public static Task ComposeAsync(EmailMessage message)
        {
            if (Composer == null)
                throw new NotSupportedException("No mail app on this device.");
            Composer(message);
            return Task.CompletedTask;
        }
    }
}
