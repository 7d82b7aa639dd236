/*
 * Reads, uploads and deletes avatar images over HTTP, either for a given entity id or through
 * endpoints that take no id, using the client and controller name from WebClient. Reads hand back
 * the response stream, and fall back to a null stream when the status is not a success or the
 * request throws. Only the thrown case also reports through messages. Uploads rewind the supplied
 * MemoryStream and send it as octet-stream content. Uploads and deletes call successCallback only
 * on a success status; otherwise they report one message carrying the reason phrase or the
 * exception.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.Avatar;
using Mailroom.Core.Models.Data.Avatar;
using Mailroom.Core.Models.System;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Mailroom.Core.Services.Data
{
    public class AvatarService : WebClient<mAvatar,LocalAvatar>
    {
        

        /// <summary>
        /// An empty id returns null at once, without a request. A non-success status also yields
        /// null with no message, so callers see a missing avatar and a failed request alike.
        /// </summary>
        public async void GetAvatar(Guid entityId, Action<Stream> successCallback, Action<List<ApiErrorMessage>> messages )
        {
            if (entityId == Guid.Empty)
            {
                successCallback(null);
                return;
            }

            try
            {
                var response=await GetClient().GetAsync($"/api/{_controllerName}/GetAvatar?id={ entityId }");
                if(response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStreamAsync();

                    //call back!!!
                    successCallback(result);
                }
                else
                {
                    successCallback(null);
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                successCallback(null);
            }
        }

        public async void PostAvatar(Guid entityId, MemoryStream avatarStream, Action successCallback, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Rewinding first sends the whole buffer, even when the caller has just written to
                // it and left the position at the end.
                avatarStream.Seek(0, SeekOrigin.Begin);
                StreamContent content = new StreamContent(avatarStream);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // The id travels in the query string; the stream is the request body.
                var response = await GetClient().PostAsync($"/api/{_controllerName}/PostAvatar?id={ entityId }",content);
                if (response.IsSuccessStatusCode)
                {
                    successCallback();
                }
                else
                {
                    // A non-success status becomes one Critical message with the reason phrase,
                    // and successCallback is not called.
                    messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorSeverity = ApiResultErrorSeverity.Critical, errorMessage = response.ReasonPhrase } });
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
            
        }

        public async void DeleteAvatar(Guid entityId, Action successCallback, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // Deletion is a GET request; a non-success status goes to messages.
                var response = await GetClient().GetAsync($"/api/{_controllerName}/DeleteAvatar/{ entityId }");
                if (response.IsSuccessStatusCode)
                {
                    successCallback();
                }
                else
                {
                    messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorSeverity = ApiResultErrorSeverity.Critical, errorMessage = response.ReasonPhrase } });
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }

        /// <summary>
        /// Same handling as GetAvatar, minus the empty-id check, since no id is passed.
        /// </summary>
        public async void GetUserAvatar(Action<Stream> successCallback, Action<List<ApiErrorMessage>> messages)
        {
 
            try
            {
                var response = await GetClient().GetAsync($"/api/{_controllerName}/GetUserAvatar");
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStreamAsync();

                    //call back!!!
                    successCallback(result);
                }
                else
                {
                    successCallback(null);
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                successCallback(null);
            }
        }

        /// <summary>
        /// Same steps as PostAvatar, sent to the endpoint that takes no id.
        /// </summary>
        public async void PostUserAvatar(MemoryStream avatarStream, Action successCallback, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                avatarStream.Seek(0, SeekOrigin.Begin);
                StreamContent content = new StreamContent(avatarStream);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                var response = await GetClient().PostAsync($"/api/{_controllerName}/PostUserAvatar" , content);
                if (response.IsSuccessStatusCode)
                {
                    successCallback();
                }
                else
                {
                    messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorSeverity = ApiResultErrorSeverity.Critical, errorMessage = response.ReasonPhrase } });
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }

        }

        /// <summary>
        /// Like DeleteAvatar, a GET with no id; successCallback runs only on a success status.
        /// </summary>
        public async void DeleteUserAvatar(Action successCallback, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                var response = await GetClient().GetAsync($"/api/{_controllerName}/DeleteUserAvatar");
                if (response.IsSuccessStatusCode)
                {
                    successCallback();
                }
                else
                {
                    messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorSeverity = ApiResultErrorSeverity.Critical, errorMessage = response.ReasonPhrase } });
                }
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }
        }
    }
}
