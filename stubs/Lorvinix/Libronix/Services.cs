/*
 * Stand-in for the maker's service helpers: logging (Libronix.Utility.Logging), web requests
 * (Libronix.Utility.Net), preferences kept in a file (Libronix.Utility.Preferences) and folders for
 * stored data (Libronix.Utility.Data).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Libronix.Utility.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Libronix.Utility.Logging
{
    public static class LogManager
    {
        public static Logger GetLogger(string name) => new Logger(name);
    }

    /// <summary>Writes to System.Diagnostics.Trace.</summary>
    public sealed class Logger
    {
        readonly string m_name;

        internal Logger(string name)
        {
            m_name = name;
        }

        public void Debug(string format, params object[] args) => Write("Debug", format, args);
        public void Info(string format, params object[] args) => Write("Info", format, args);
        public void Warn(string format, params object[] args) => Write("Warn", format, args);
        public void Error(string format, params object[] args) => Write("Error", format, args);

        void Write(string level, string format, object[] args) =>
            Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args), level + " " + m_name);
    }

    public static class LogUtility
    {
        /// <summary>Logs the message, and again with the time taken when the scope is disposed.</summary>
        public static IDisposable TimedInfo(Logger log, string message)
        {
            log.Info(message);
            var stopwatch = Stopwatch.StartNew();
            return new Scope(() => log.Info("{0} ({1} ms)", message, stopwatch.ElapsedMilliseconds));
        }
    }
}

namespace Libronix.Utility.Net
{
    public sealed class CookieManager
    {
    }

    public sealed class WebServiceRequestSettings
    {
        public string UserAgent { get; set; }
        public CookieManager CookieManager { get; set; }
        public string ConnectionGroupName { get; set; }
        public bool Disable100Continue { get; set; }
        public bool DisableNagleAlgorithm { get; set; }
        public TimeSpan DefaultTimeout { get; set; }
    }

    public static class HttpWebRequestUtility
    {
        /// <summary>When set (such as http://127.0.0.1:5000), every request goes to this scheme, host
        /// and port instead of the one it names; path and query stay.</summary>
        public const string ServicesUrlVariable = "LORVINIX_SERVICES_URL";

        /// <summary>Gets the response, also for an HTTP error status.</summary>
        public static HttpWebResponse GetHttpResponse(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)Redirect(request).GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>Gets the response, also for an HTTP error status.</summary>
        public static async Task<HttpWebResponse> GetHttpResponseAsync(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)await Redirect(request).GetResponseAsync();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        static HttpWebRequest Redirect(HttpWebRequest request)
        {
            var servicesUrl = Environment.GetEnvironmentVariable(ServicesUrlVariable);
            if (string.IsNullOrEmpty(servicesUrl))
                return request;
            var target = new Uri(servicesUrl);
            var address = new UriBuilder(request.RequestUri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            var redirected = WebRequest.CreateHttp(address.Uri);
            redirected.Method = request.Method;
            return redirected;
        }
    }
}

namespace Libronix.Utility.Preferences
{
    public interface IPreferencesManager
    {
        /// <summary>The value stored under the key, or null when none is.</summary>
        T GetPreferenceValue<T>(string key) where T : class;
        void SetPreferenceValue<T>(string key, T value) where T : class;
    }

    /// <summary>The user's preferences, kept in Preferences.json in the user's data folder.</summary>
    public sealed class UserPreferencesManager : IPreferencesManager
    {
        readonly string m_path;
        readonly Dictionary<string, JToken> m_values;

        public UserPreferencesManager(IConnectorProviderFactory userDataFolder)
        {
            m_path = Path.Combine(userDataFolder.Path, "Preferences.json");
            m_values = JsonFile.Read<Dictionary<string, JToken>>(m_path);
        }

        public T GetPreferenceValue<T>(string key) where T : class
        {
            lock (m_values)
                return m_values.TryGetValue(key, out var value) ? value.ToObject<T>() : null;
        }

        public void SetPreferenceValue<T>(string key, T value) where T : class
        {
            lock (m_values)
            {
                m_values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                JsonFile.Write(m_path, m_values);
            }
        }
    }
}

namespace Libronix.Utility.Data
{
    /// <summary>A folder for stored data.</summary>
    public interface IConnectorProviderFactory
    {
        string Path { get; }
        IConnectorProviderFactory WithSubpath(string subpath);
    }

    public sealed class FolderConnectorProviderFactory : IConnectorProviderFactory
    {
        public FolderConnectorProviderFactory(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public IConnectorProviderFactory WithSubpath(string subpath) =>
            new FolderConnectorProviderFactory(System.IO.Path.Combine(Path, subpath));
    }

    /// <summary>Reads and writes the stand-ins' files (JSON).</summary>
    static class JsonFile
    {
        public static T Read<T>(string path) where T : new() =>
            File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();

        public static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
