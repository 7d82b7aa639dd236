/*
 * Handles sign-in, password recovery and sign-out against the server. LoginAsync posts the stored
 * credentials to the token endpoint, stores the returned bearer token in the static AccessToken
 * read by every WebApiProvider client, runs the initial synchronization handshake and then raises
 * LoggedIn; LogoutAsync clears the token and the stored identity and raises LoggedOut.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.System;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mailroom.Core.Services
{
    /// <summary>
    /// Signs the user in to the server of RuntimePreferences.BaseUri; one instance is shared by the
    /// whole program.
    /// </summary>
    public class IdentityService : WebApiProvider
    {
        public event EventHandler LoggedIn;
        public event EventHandler LoggedOut;

        /// <summary>
        /// Asks the server for a token with the user name, the already encrypted password and the
        /// area; on success every client sends the token and the terminal handshake runs.
        /// </summary>
        public async Task<LoginResultType> LoginAsync()
        {
            HttpResponseMessage response;
            try
            {
                // A plain client rather than GetClient, so no bearer header from an earlier
                // session goes with the token request.
                var client = new HttpClient { BaseAddress = new Uri(RuntimePreferences.BaseUri) };
                response = await client.PostAsync("/Token", new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password",
                    ["username"] = RuntimePreferences.UserName,
                    ["password"] = RuntimePreferences.Password,
                    ["areaid"] = RuntimePreferences.AreaId.ToString(),
                }));
            }
            catch (Exception)
            {
                // Any failure to reach the server, such as a malformed BaseUri or no connection,
                // ends as UnknownError.
                return LoginResultType.UnknownError;
            }

            if (response.StatusCode == HttpStatusCode.NotFound) return LoginResultType.TenantNotFound;
            var body = await response.Content.ReadAsStringAsync();
            // Reads one string field from the JSON body, giving null when the body is not JSON or
            // lacks the field; the body is parsed again on each call.
            string value(string name)
            {
                try { return (string)JObject.Parse(body)[name]; }
                catch (Exception) { return null; }
            }

            if (response.IsSuccessStatusCode && value("access_token") is string token)
            {
                AccessToken = token;
                // The handshake is awaited with empty callbacks before LoggedIn fires, so
                // listeners run only after it has finished.
                await new SynchronizationService().InitialHandshakeAsync(e => { }, w => { });
                LoggedIn?.Invoke(this, EventArgs.Empty);
                return LoginResultType.Success;
            }

            // A success status without an access_token also lands here; for example a 400 body of
            // {"error":"invalid_grant"} gives Unauthorized, and any other or absent error gives
            // Fail.
            switch (value("error"))
            {
                case "invalid_grant":
                    return LoginResultType.Unauthorized;
                case "invalid_license":
                    return LoginResultType.InvalidLicense;
                default:
                    return LoginResultType.Fail;
            }
        }

        public async Task RecoverPassword(string email, Action success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                var response = await GetClient().PostAsync($"/api/Account/RecoverPassword?email={Uri.EscapeDataString(email ?? "")}", null);
                if (!response.IsSuccessStatusCode)
                {
                    messages(new ApiResult<bool>(response).apiErrorMessages);
                    return;
                }
                var result = response.Extract<ApiResult<bool>>();
                // success needs both an Ok status and Data true; messages runs afterwards either
                // way.
                if (result.apiResultStatus == ApiResultSatus.Ok && result.Data)
                {
                    success();
                }
                messages(result.apiErrorMessages);
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }

        public Task LogoutAsync()
        {
            AccessToken = null;
            RuntimePreferences.UserName = null;
            RuntimePreferences.Password = null;
            RuntimePreferences.UserId = Guid.Empty;
            RuntimePreferences.Roles = null;
            LoggedOut?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }
    }
}
