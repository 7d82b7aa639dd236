/*
 * Client for the tag endpoints: a tag-usage check, tag suggestions for a set of text, and a
 * similar-tag lookup with or without a type filter. Unlike the mail client these methods return
 * Task, so callers can await them. Free-text parameters are URL escaped, and null is sent as an
 * empty value.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mailroom.Core.Services.Data
{
    public class TagService : WebClient<mTag, LocalTag>
    {
        /// <summary>
        /// An error response fails the returned task instead of reaching the callback.
        /// </summary>
        public async Task IsTagInUse(String tagname, Action<bool> callback)
        {
            var response = await GetClient().GetAsync("/api/" + _controllerName + "/IsTagInUse?tag=" + Uri.EscapeDataString(tagname ?? String.Empty));

            response.EnsureSuccessStatusCode();
            // The body is read as a bare bool rather than an ApiResult wrapper.
            response.Extract<bool>(result =>
            {
                callback.Invoke(result);
            });
        }

        /// <summary>
        /// On success, the callback's type lets Extract read a plain List&lt;string&gt;. On an HTTP
        /// error status the callback gets null, so callers must accept null.
        /// </summary>
        public async Task GetPossibleTagsAsync(IEnumerable<string> text, Action<List<string>> callback)
        {
            var response = await GetClient().PostAsJsonAsync("/api/" + _controllerName + "/GetPossibleTags", text);

            if (response.IsSuccessStatusCode)
            {
                response.Extract(callback);
            }
            else callback(null);
        }

        /// <summary>
        /// The type filter is sent as its numeric value through the short cast, so a member with
        /// value 1 gives &amp;tagType=1. The overload below omits tagType altogether. Both
        /// overloads follow the success-then-messages pattern.
        /// </summary>
        public async Task GetTagsAlikeAsync(String target, mMailTagCollectionType type, Action<List<mTag>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync($"/api/{ _controllerName}/GetTagsAlike?target={Uri.EscapeDataString(target ?? String.Empty)}&tagType={(short)type}");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<mTag>>>(result =>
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
                messages.Invoke(new ApiResult<List<mTag>>(response).apiErrorMessages);
            }
        }

        public async Task GetTagsAlikeAsync(String target, Action<List<mTag>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync("/api/" + _controllerName + "/GetTagsAlike?target=" + Uri.EscapeDataString(target ?? String.Empty));

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<List<mTag>>>(result =>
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
                messages.Invoke(new ApiResult<List<mTag>>(response).apiErrorMessages);
            }
        }
    }
}
