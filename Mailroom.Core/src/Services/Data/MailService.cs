/*
 * Wraps the mail controller's HTTP endpoints and a local preference flag for the mail view. Each
 * remote call builds a URL from _controllerName, sends a GET or JSON POST through GetClient(), and
 * reports back through a success callback and a messages callback instead of a return value,
 * because the methods are async void and cannot be awaited. A successful HTTP status is unpacked
 * with Extract into an ApiResult, while a failed status becomes an error list built from the
 * response. The only shared state is cancelationTokenId, which lets a newer document search
 * silence an older one that is still in flight.
 */
using AutoMapper;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mailroom.Core.Services.Data
{
    public class MailService : WebClient<mMail, LocalAttach>
    {
        /// <summary>
        /// Holds the id of the most recent query-based GetMails call and stays Guid.Empty until the
        /// first call. A search whose own id no longer matches this value has been superseded and
        /// drops its results.
        /// </summary>
        private Guid cancelationTokenId = Guid.Empty;

        /// <summary>
        /// Starts the retry chain with a budget of 10 and returns at once, because the chain is not
        /// awaited.
        /// </summary>
        public async void AddAttach(mAttach attach, Action<mAttach> success, Action<List<ApiErrorMessage>> messages)
        {
            rec_AddAttach(10, attach, success, messages);
        }
        /// <summary>
        /// Sends one save attempt and calls itself with i - 1 if the attempt fails. Starting from
        /// 10, attempts run at i = 10 down to 1, so at most ten requests are sent, and the call
        /// with i = 0 sends nothing and reports the fixed failure message. An Ok result ends the
        /// chain with success. An exception from the request is reported and ends the chain without
        /// a retry.
        /// </summary>
        public async void rec_AddAttach(int i, mAttach attach, Action<mAttach> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                if (i == 0) { messages.Invoke(new List<ApiErrorMessage> { new ApiErrorMessage { errorSeverity = ApiResultErrorSeverity.Error, errorMessage = "Failed to remote save attachment" } }); return; }
                var response = await GetClient().PostAsJsonAsync("/api/" + _controllerName + "/AddAttach", attach);

                if (response.IsSuccessStatusCode)
                {
                    response.Extract<ApiResult<mAttach>>(result =>
                    {
                        if (result.apiResultStatus == ApiResultSatus.Ok)
                        {
                            success?.Invoke(result.Data);
                        }
                        else
                        {
                            // A non-Ok API status counts as a failed attempt. After either branch,
                            // the result's error list also goes to messages, so messages fires
                            // after a success as well.
                            rec_AddAttach(i - 1, attach, success, messages);
                        } messages?.Invoke(result.apiErrorMessages);
                    });
                }
                else
                {
                    // An HTTP error status reports the errors read from the response and then
                    // retries, so callers may receive one error list for each failed attempt.
                    messages?.Invoke(new ApiResult<mMail>(response).apiErrorMessages);
                    rec_AddAttach(i - 1, attach, success, messages);
                }
            }
            catch (Exception ex)
            {
                messages.Invoke(new List<ApiErrorMessage> { new ApiErrorMessage(ex) });
            }
        }
        /// <summary>
        /// This method and the plain GET methods after it share one pattern. On an Ok result,
        /// success gets the data and messages then gets the result's error list whatever the
        /// status. On an HTTP error status, only the error list built from the response is sent.
        /// </summary>
        public async void GetAvailableYears(Action<List<string>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync("/api/" + _controllerName + "/GetAvailableYears");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<string>>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<mAttach>(response).apiErrorMessages);
            }
        }
        /// <summary>
        /// Throws if no preferences row exists.
        /// </summary>
        public bool GetMailView()
        {
            return LocalDatabaseService.FindFirst<LocalPreferences>().MailView;
        }
        /// <summary>
        /// Reads the first preferences row, changes it and writes it back, so like GetMailView it
        /// depends on such a row existing.
        /// </summary>
        public void SetMailView(bool mailView)
        {
            var currentPreferences = LocalDatabaseService.FindFirst<LocalPreferences>();
            currentPreferences.MailView = mailView;
            LocalDatabaseService.Update(currentPreferences);
        }
        public async void GetAttachesByMail(Guid mailid, Action<List<mAttach>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetAttachesByMail?mailid={mailid}");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<mAttach>>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<mAttach>(response).apiErrorMessages);
            }
        }
        public async void GetEmailsByTag(Guid tagid, Action<List<mMail>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetEmailsByTag?tagid={tagid}");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<mMail>>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<mMail>(response).apiErrorMessages);
            }
        }
        public async void GetEmailsByPlainString(string stringToSearch, Action<List<Guid>> success, Action<List<ApiErrorMessage>> messages)
        {
            // The search text is URL encoded, so characters such as & or # reach the server as text.
            var response = await GetClient().GetAsync("/api/" + _controllerName + "/GetEmailsByPlainString?stringToSearch=" + Uri.EscapeDataString(stringToSearch ?? String.Empty));

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<Guid>>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<Guid>(response).apiErrorMessages);
            }
        }

        /// <summary>
        /// The sort and order enums render by member name, and a null tag renders as an empty
        /// value. Only the search text is escaped: page 1, 20 mails, tag null and search "a&amp;b"
        /// give ...&amp;tag=&amp;stringToSearch=a%26b.
        /// </summary>
        public async void GetMails(short actualpage, short nmails, MailSort sort, MailOrder order, Guid? tag, string stringToSearch, Action<mMailPaginatedPayload> success, Action<List<ApiErrorMessage>> messages)
        {
            var query = $"/api/{_controllerName}/GetMails?actualpage={actualpage}&nmails={nmails}&sort={sort}&order={order}&tag={tag}&stringToSearch={Uri.EscapeDataString(stringToSearch ?? String.Empty)}";
            var response = await GetClient().GetAsync(query);

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<mMailPaginatedPayload>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<Guid>(response).apiErrorMessages);
            }
        }

        /// <summary>
        /// Posts the query as JSON. Unlike the plain GET methods, messages fires only when the
        /// error list has entries.
        /// </summary>
        public async void SearchDocumentsForBarcode(mSearchQuery query, Action<List<mAttach>> success, Action<List<ApiErrorMessage>> messages)
        {
            var uri = "/api/" + _controllerName + "/SearchDocumentsForBarcode";
            var response = await GetClient().PostAsJsonAsync(uri, query);

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<mAttach>>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }

                    //Skip reporting as this occures at every failed datamatrix check
                    if (result.apiErrorMessages.Count > 0)
                    {
                        messages.Invoke(result.apiErrorMessages);
                    }
                });
            }
            else
            {
                messages.Invoke(new ApiResult<Guid>(response).apiErrorMessages);
            }
        }

        /// <summary>
        /// Each call takes a fresh id and stores it in cancelationTokenId, so a later call
        /// overwrites it. The id is checked before sending, after the response arrives, and before
        /// success data or an HTTP error list is delivered. For example, if search A is still
        /// waiting on its response when search B starts, A skips those deliveries once it resumes.
        /// FinishSearch runs in the finally block for every call, superseded ones included, after
        /// any exception has been passed to messages.
        /// </summary>
        public async void GetMails(mSearchQuery query, Action<mMailPaginatedPayload> success, Action<List<ApiErrorMessage>> messages, Action FinishSearch)
        {
            try
            {
                var taskId = Guid.NewGuid();
                cancelationTokenId = taskId;
                // The request runs on the thread pool and is awaited, so exceptions inside it reach
                // the catch below.
                await Task.Run(async () =>
                {
                    if (taskId != cancelationTokenId) { return; }

                    var uri = "/api/" + _controllerName + "/SearchDocuments";
                    var response = await GetClient().PostAsJsonAsync(uri, query);

                    if (taskId != cancelationTokenId) { return; }

                    if (response.IsSuccessStatusCode)
                    {
                        response.Extract<ApiResult<mMailPaginatedPayload>>(result =>
                        {
                            if (result.apiResultStatus == ApiResultSatus.Ok)
                            {
                                if (taskId != cancelationTokenId) { return; }
                                success.Invoke(result.Data);
                            }

                            // Errors reach messages only when the list is non-empty, so an Ok
                            // search with no errors makes no messages call.
                            if (result.apiErrorMessages.Count > 0)
                            {
                                messages.Invoke(result.apiErrorMessages);
                            }
                        });
                    }
                    else
                    {
                        if (taskId != cancelationTokenId) { return; }                       
                        messages.Invoke(new ApiResult<Guid>(response).apiErrorMessages);
                    }
                });
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
            finally
            {
                // Runs when the search has ended, after success or messages.
                FinishSearch();
            }
        }

        /// <summary>
        /// Calls the GetEmail endpoint, and its Ok result carries a single bool for success.
        /// </summary>
        public async void GetEmails(Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync("/api/" + _controllerName + "/GetEmail");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<bool>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success.Invoke(result.Data);
                    }
                    messages.Invoke(result.apiErrorMessages);
                });
            }
            else
            {
                messages.Invoke(new ApiResult<mMail>(response).apiErrorMessages);
            }
        }
    }
}
