using Mailroom.Core.Models.Runtime;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Mailroom.Core.Helpers
{
    /// <summary>
    /// Base of every web client: hands out an HttpClient on RuntimePreferences.BaseUri that
    /// carries the bearer token once the user has signed in.
    /// </summary>
    public abstract class WebApiProvider
    {
        private static readonly HttpMessageHandler handler = new SocketsHttpHandler();

        /// <summary>
        /// Set by IdentityService after a successful sign-in, cleared at logout.
        /// </summary>
        public static string AccessToken { get; set; }

        public HttpClient GetClient()
        {
            var client = new HttpClient(handler, false) { BaseAddress = new Uri(RuntimePreferences.BaseUri) };
            if (!string.IsNullOrEmpty(AccessToken))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            }
            return client;
        }
    }

    /// <summary>
    /// Reads a response body as Newtonsoft JSON.
    /// </summary>
    public static class HttpResponseMessageExtensions
    {
        public static T Extract<T>(this HttpResponseMessage response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }

        public static void Extract<T>(this HttpResponseMessage response, Action<T> callback)
        {
            callback(response.Extract<T>());
        }
    }
}
