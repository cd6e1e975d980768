/*
 * Stand-in for the maker's mobile library (Lorvinix.Mobile, Lorvinix.Mobile.Lifecycle): what an app
 * tells about itself, the user's settings kept in a file, the service endpoints, and the platform's
 * services that the platform registers (network connectivity, application lifecycle).
 */
using System;
using System.Collections.Generic;
using Libronix.Utility.Data;
using Lorvinix.AccountServices.V1.Client;

namespace Lorvinix.Mobile
{
    public abstract class ApplicationInfo
    {
        protected ApplicationInfo(string applicationName)
        {
            UserAgent = applicationName;
        }

        public string UserAgent { get; }
        public abstract string LostPasswordUrl { get; }
        public abstract string TermsAndConditionsUrl { get; }
    }

    /// <summary>Settings kept in a JSON file.</summary>
    public sealed class UserSettings
    {
        readonly string m_path;
        readonly Dictionary<string, string> m_values;

        public UserSettings(string path)
        {
            m_path = path;
            m_values = JsonFile.Read<Dictionary<string, string>>(path);
        }

        public bool GetBoolValue(string key, bool defaultValue) => bool.Parse(GetStringValue(key, defaultValue.ToString()));

        public void SetBoolValue(string key, bool value) => SetStringValue(key, value.ToString());

        public string GetStringValue(string key, string defaultValue)
        {
            lock (m_values)
                return m_values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void SetStringValue(string key, string value)
        {
            lock (m_values)
            {
                if (value == null)
                    m_values.Remove(key);
                else
                    m_values[key] = value;
                JsonFile.Write(m_path, m_values);
            }
        }
    }

    /// <summary>The device's network; the platform registers it.</summary>
    public interface INetworkConnectivityService
    {
    }

    public interface IServiceEndpointProvider
    {
        Uri GetUri(string name, string path);
    }

    /// <summary>Every service under one host: https://services.example/{name}/{path}.</summary>
    public sealed class ServiceEndpointProvider : IServiceEndpointProvider
    {
        public Uri GetUri(string name, string path) => new Uri("https://services.example/" + name + "/" + path);
    }

    public sealed class ServiceClientFactory
    {
        public AccountServicesClient CreateAccountServicesClient() => new AccountServicesClient();
    }
}

namespace Lorvinix.Mobile.Lifecycle
{
    /// <summary>The app's lifecycle on the device; the platform registers it.</summary>
    public interface IApplicationLifecycle
    {
    }
}
