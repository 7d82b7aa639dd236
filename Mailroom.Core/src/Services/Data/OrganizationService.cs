/*
 * Client for the organization endpoints that lists an organization's contacts and posts a new
 * contact. Both methods await the HTTP call and read the body with the Extract overload that
 * returns the result directly rather than through a lambda. They give success the data on an Ok
 * status and then always give messages the result's error list. An HTTP error status yields only
 * the error list built from the response.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.System;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace Mailroom.Core.Services.Data
{
    public class OrganizationService : WebClient<mOrganization, LocalOrganization>
    {
        /// <summary>
        /// The organization id goes into the query string unescaped, since a Guid formats as
        /// hyphenated hex that needs no escaping.
        /// </summary>
        public async void GetContactsByOrganization(Guid organizationid, Action<List<mContact>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetContactsByOrganization?organizationid={organizationid}");

            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<List<mContact>>>();

                if (result.apiResultStatus == ApiResultSatus.Ok)
                {
                    success.Invoke(result.Data);
                }
                messages.Invoke(result.apiErrorMessages);
            }
            else
            {
                messages.Invoke(new ApiResult<mOrganization>(response).apiErrorMessages);
            }
        }
        public async void AddContact(mContact contact, Action<mContact> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().PostAsJsonAsync("/api/" + _controllerName + "/AddContact", contact);

            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<mContact>>();

                if (result.apiResultStatus == ApiResultSatus.Ok)
                {
                    success.Invoke(result.Data);
                }

                messages.Invoke(result.apiErrorMessages);
            }
            else
            {
                messages.Invoke(new ApiResult<mOrganization> (response).apiErrorMessages);
            }
        }
    }
}
