using Installer.Client.ApiClient;

namespace Installer.Client.Core.Utilities
{
    internal static class WebApi
    {
        internal const string DefaultUrl = "https://updater.example/api";

        /// <summary>
        /// Shared by every caller; created on first use with the URL of OBLERO_API_URL, else the default, and no key.
        /// </summary>
        private static Connection _connection;

        internal static Connection GetConnection()
        {
            _connection ??= new Connection
            {
                Url = Environment.GetEnvironmentVariable("OBLERO_API_URL") ?? DefaultUrl
            };

            return _connection;
        }

        /// <summary>
        /// Replaces the shared connection for every later caller.
        /// </summary>
        internal static void SetConnection(string url, string apiKey = "")
        {
            _connection = new Connection
            {
                Url = url,
                ApiKey = apiKey
            };
        }
    }
}
