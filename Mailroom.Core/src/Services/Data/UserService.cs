/*
 * Adds user account calls on top of the generic WebClient: setting roles, an administrator
 * password reset and a password change. Each posts JSON through the token-carrying client and
 * hands the response to Report, which routes it to the caller's callbacks.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.System;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Mailroom.Core.Services.Data
{
    public class UserService : WebClient<mUser, LocalUser>
    {
        public async void SetRoles(string userId, List<mUserRoles> roles, Action<List<mUserRoles>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().PostAsJsonAsync($"/api/{_controllerName}/SetRoles?userid={userId}", roles);
            Report(response, success, messages);
        }

        public async void AdminResetPassword(Guid userId, Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            // The user id travels both in the query string and as the JSON body.
            var response = await GetClient().PostAsJsonAsync($"/api/{_controllerName}/AdminResetPassword?userid={userId}", userId);
            Report(response, success, messages);
        }

        public async void ChangeUserPassword(mChangePassword changePassword, Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().PostAsJsonAsync($"/api/{_controllerName}/ChangeUserPassword", changePassword);
            Report(response, success, messages);
        }

        /// <summary>
        /// A success status is parsed as ApiResult&lt;R&gt;; success gets Data only when the status
        /// is Ok, and messages runs afterwards in both cases with the server's list. A failure
        /// status does not parse the body as R and passes the messages of an ApiResult built from
        /// the response.
        /// </summary>
        private static void Report<R>(HttpResponseMessage response, Action<R> success, Action<List<ApiErrorMessage>> messages)
        {
            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<R>>();
                if (result.apiResultStatus == ApiResultSatus.Ok)
                {
                    success(result.Data);
                }
                messages(result.apiErrorMessages);
            }
            else
            {
                messages(new ApiResult<mUser>(response).apiErrorMessages);
            }
        }
    }
}
