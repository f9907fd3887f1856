namespace Zenmetor.DynamicContentPipeline
{
    using System;
    using System.Net.Http;
    using UnityEngine;

    /// <summary>
    /// Fetches the game's own config files by name over HTTP from the content server whose base URL
    /// the environment variable GAME_CONTENT_URL holds; without it nothing is fetched.
    /// </summary>
    public static class CustomConfigs
    {
        private const string URL_VARIABLE = "GAME_CONTENT_URL";

        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(10);

        // With GAME_CONTENT_URL "http://127.0.0.1:8080/content", "dlc.xml" is at
        // "http://127.0.0.1:8080/content/dlc.xml"; null without a server.
        public static string GetUrl(string name)
        {
            var baseUrl = Environment.GetEnvironmentVariable(URL_VARIABLE);
            return string.IsNullOrEmpty(baseUrl) ? null : new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), name).AbsoluteUri;
        }

        // Waits for the file; throws when it can't be had.
        public static string Load(string name)
        {
            using (var client = new HttpClient { Timeout = TIMEOUT })
            {
                return client.GetStringAsync(GetUrl(name)).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The component a scene carries for the configs; they need no frame calls, so it adds
        /// nothing.
        /// </summary>
        public class Impl : MonoBehaviour
        {
        }
    }
}
