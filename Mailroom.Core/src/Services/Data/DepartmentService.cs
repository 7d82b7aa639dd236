/*
 * Calls department endpoints to add, list, associate and disassociate users, building on WebClient
 * typed to mDepartment. Each post carries the user id twice: in the query string and as the JSON
 * body. AddUser blocks on the request and returns the extracted ApiResult. The other methods
 * return nothing and answer through success and messages callbacks.
 */
using System;
using System.Collections.Generic;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Helpers;
using System.Net.Http;
using Mailroom.Core.Models.System;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.LocalModels;

namespace Mailroom.Core.Services.Data
{
    public class DepartmentService : WebClient<mDepartment,LocalDepartment>
    {

        public ApiResult<mDepartment> AddUser(Guid depatmentid, Guid userid)
        {
            // .Result blocks the calling thread until the post completes.
            var response = GetClient().PostAsJsonAsync($"/api/{_controllerName}/AddUser?departmentid={depatmentid}&userid={userid}", userid).Result;

            // Both branches return the extracted ApiResult, so the status check does not change
            // what the caller receives.
            if (!response.IsSuccessStatusCode)
            {
                return response.Extract<ApiResult<mDepartment>>();
            }

            return response.Extract<ApiResult<mDepartment>>();
        }

        /// <summary>
        /// An Ok result passes the user list to success, and messages is called afterwards for
        /// every extracted result, Ok or not. An error status turns into messages built from the
        /// response.
        /// </summary>
        public async void GetUsersByDepartment(Guid Departmentid, Action<List<mUser>> success, Action<List<ApiErrorMessage>> messages )
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetUsersByDepartment?departmentid={Departmentid}");

            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<List<mUser>>>();
                if (result.apiResultStatus == ApiResultSatus.Ok)
                {
                    success(result.Data);
                }

                messages(result.apiErrorMessages);
            }
            else
            {
                messages(new ApiResult<mDepartment>(response).apiErrorMessages);
            }

        }
        /// <summary>
        /// On a success status with a non-Ok result, neither callback runs. Only an error status
        /// reaches messages.
        /// </summary>
        public async void DisassociateUser(Guid depatmentid, Guid userid, Action<mUser> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().PostAsJsonAsync($"/api/{_controllerName}/DisassociateUser?departmentid={depatmentid}&userid={userid}", userid);

            if (response.IsSuccessStatusCode)
            {
                var result=response.Extract<ApiResult<mUser>>();
                if (result.apiResultStatus==ApiResultSatus.Ok)
                {
                    success(result.Data);
                }
            }
            else
            {    
                messages(new ApiResult<mUser>(response).apiErrorMessages);
            }

        }
        /// <summary>
        /// Same flow as DisassociateUser, sent to the AssociateUser endpoint.
        /// </summary>
        public async void Associate(Guid depatmentid, Guid userid, Action<mUser> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().PostAsJsonAsync($"/api/{_controllerName}/AssociateUser?departmentid={depatmentid}&userid={userid}", userid);

            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<mUser>>();
                if (result.apiResultStatus == ApiResultSatus.Ok)
                {
                    success(result.Data);
                }
            }
            else
            {
                messages(new ApiResult<mUser>(response).apiErrorMessages);
            }

        }
    }
}
