/*
 * Queries a remote Area API over HTTP and reports each answer through a callback instead of a
 * return value. Every method follows the same pattern: send the request, and pass the decoded
 * ApiResult's Data on only when the HTTP status is a success and the result status is Ok. Any
 * other outcome yields a fallback of Guid.Empty or false. ExistsArea builds its own HttpClient
 * from the given base URL, while the mail checks use the client supplied by the WebClient base
 * class.
 */
using Mailroom.Core.Helpers;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mailroom.Core.Services.Data
{
    public class AreaService : WebClient<Models.Data.Area.mArea, LocalModels.Area.LocalArea>
    {
        /// <summary>
        /// Resolves an area designation to its Guid on the server at url. The callback gets
        /// Guid.Empty on a failed HTTP status or a non-Ok result, so callers cannot tell "not
        /// found" apart from a server-side failure.
        /// </summary>
        public async Task ExistsArea(string url, string area, Action<Guid> resultCallback)
        {
            // A new client is created on each call with a five-minute timeout, and url must be
            // absolute or new Uri throws before any request is sent.
            HttpClient client = new HttpClient()
            {
                BaseAddress = new Uri(url),
                Timeout = TimeSpan.FromMinutes(5),
            };
            // Network errors or the timeout throw out of the returned task, and the callback is
            // then never invoked.
            var result = await client.GetAsync("/api/Area/ExistsArea?areadesignation=" + area);
            if (result.IsSuccessStatusCode)
            {
                var areadesignjson = result.Extract<Models.System.ApiResult<Guid>>();
                if (areadesignjson.apiResultStatus == Models.System.ApiResultSatus.Ok)
                {
                    resultCallback(areadesignjson.Data);
                }
                else
                {
                    resultCallback(Guid.Empty);
                }
            }
            else
            {
                resultCallback(Guid.Empty);
            }
        }

        /// <summary>
        /// Asks the server to test a mail connection using the base class client. The callback gets
        /// true only when the HTTP status is a success, the ApiResult status is Ok and the server's
        /// Data is true.
        /// </summary>
        public async void MailConnectionCheck(Action<bool> resultCallback)
        {
            var result = await GetClient().GetAsync("/api/Area/MailConnectionCheck");
            if (result.IsSuccessStatusCode)
            {
                var mailconnectionjson = result.Extract<Models.System.ApiResult<bool>>();
                if (mailconnectionjson.apiResultStatus == Models.System.ApiResultSatus.Ok)
                {
                    resultCallback(mailconnectionjson.Data);
                }
                else
                {
                    resultCallback(false);
                }
            }
            else
            {
                resultCallback(false);
            }
        }

        /// <summary>
        /// Runs the same check as the parameterless overload, but POSTs the given credentials,
        /// server and port in an otherwise default mArea so the server tests these values.
        /// </summary>
        public async void MailConnectionCheck(string emailusername, string emailpassword, string emailserver, int emailport, Action<bool> resultCallback)
        {
            var result = await GetClient().PostAsJsonAsync("/api/Area/MailConnectionCheck", new Models.Data.Area.mArea
            {
                EmailUserName = emailusername,
                EmailPassword = emailpassword,
                EmailServer = emailserver,
                EmailPort = emailport
            });
            if (result.IsSuccessStatusCode)
            {
                var mailconnectionjson = result.Extract<Models.System.ApiResult<bool>>();
                if (mailconnectionjson.apiResultStatus == Models.System.ApiResultSatus.Ok)
                {
                    resultCallback(mailconnectionjson.Data);
                }
                else
                {
                    resultCallback(false);
                }
            }
            else
            {
                resultCallback(false);
            }
        }

        /// <summary>
        /// Adds the folder name to the same credentials and posts to the folder check endpoint. A
        /// transport or result failure reports false, just as a negative answer from the server
        /// does.
        /// </summary>
        public async void MailFolderCheck(string emailusername, string emailpassword, string emailserver, int emailport, string emailfolderolder, Action<bool> resultCallback)
        {
            var result = await GetClient().PostAsJsonAsync("/api/Area/MailFolderCheck", new Models.Data.Area.mArea
            {
                EmailUserName = emailusername,
                EmailPassword = emailpassword,
                EmailServer = emailserver,
                EmailPort = emailport,
                EmailFolder = emailfolderolder
            });
            if (result.IsSuccessStatusCode)
            {
                var mailconnectionjson = result.Extract<Models.System.ApiResult<bool>>();
                if (mailconnectionjson.apiResultStatus == Models.System.ApiResultSatus.Ok)
                {
                    resultCallback(mailconnectionjson.Data);
                }
                else
                {
                    resultCallback(false);
                }
            }
            else
            {
                resultCallback(false);
            }
        }
    }
}
