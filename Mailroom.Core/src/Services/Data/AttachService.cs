/*
 * Downloads and uploads attachment files over HTTP and fetches their OCR text and suggested tags,
 * using the client and controller name from the inherited WebClient. Results come back through
 * callbacks, not return values: a stream or a flag on success, a list of ApiErrorMessage
 * otherwise. The progress-reporting download copies the body in chunks into a memory stream. The
 * upload runs a separate task that polls the source stream's position. Before posting, the upload
 * asks the server for a stored length and moves the stream forward by that amount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.OcrSuggestedTagsPayload;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Newtonsoft.Json;

namespace Mailroom.Core.Services.Data
{
    public class AttachService : WebClient<mAttach, LocalAttach>
    {

        /// <summary>
        /// Plain download: the response stream goes straight to sucess. A non-success status calls
        /// nothing, and there is no error callback.
        /// </summary>
        public async void GetAttach(Guid attachid, Action<Stream> sucess)
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetAttach?id={attachid}");

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStreamAsync();
                sucess(result);
            }


        }

        /// <summary>
        /// Progress-reporting download. Percent values go to progressCallback only when the server
        /// sends a positive Content-Length. Every failure, whether an HTTP error or a thrown
        /// exception, ends in messages.
        /// </summary>
        public async void GetAttach(Guid attachid, Action<Int32> progressCallback, Action<Stream> sucess, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                // The download runs on a task that is awaited, so the surrounding catch also sees
                // the exceptions raised inside the download.
                await Task.Run(async () =>
                {
                    // ResponseHeadersRead returns once the headers arrive, so the body can be read
                    // piece by piece below instead of being buffered first.
                    using (var response = await GetClient().GetAsync($"/api/{_controllerName}/GetAttach?id={attachid}", HttpCompletionOption.ResponseHeadersRead))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            var totalBytes = response.Content.Headers.ContentLength; // To get totalbytes of file Content-Length from response headers.

                            using (var contentStream = await response.Content.ReadAsStreamAsync())
                            {
                                long totalBytesRead = 0L;
                                long readCount = 0L;
                                var buffer = new byte[8192]; // 1kb = 1 * 1024, 8192 mean that while reading # of byte(bufferSize) from input stream read 8 kb and store it into buffer, count will be 8
                                var isMoreToRead = true;

                                // Collects the whole body in memory; this is the stream sucess
                                // receives once the source is exhausted.
                                Stream stream = new MemoryStream();

                                do
                                {
                                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                                    // A zero-byte read means the body is exhausted: the callback
                                    // fires and continue jumps to the loop test, which is now
                                    // false.
                                    if (bytesRead == 0)
                                    {
                                        isMoreToRead = false;
                                        sucess(stream);
                                        continue;
                                    }

                                    await stream.WriteAsync(buffer, 0, bytesRead);


                                    totalBytesRead += bytesRead;
                                    readCount += 1;

                                    if (totalBytes.HasValue && totalBytes.Value > 0)
                                    {
                                        // Cumulative share, rounded. With a Content-Length of
                                        // 20000, the first 8192-byte read gives 100 × 0.4096 =
                                        // 40.96, reported as 41.
                                        var percent = (int)Math.Round(100m * (Convert.ToDecimal(totalBytesRead) / Convert.ToDecimal(totalBytes.Value)));
                                        progressCallback(percent);
                                    }

                                }
                                while (isMoreToRead);
                            }

                        }
                        else
                        {
                            messages(new ApiResult<mAttach>(response).apiErrorMessages);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
            }

        }

        /// <summary>
        /// Upload with progress. success gets true only for a success status, and false for an
        /// error status or a thrown exception; in both failure cases messages carries the reason.
        /// </summary>
        public async void PostAttach(Guid attachid, Stream dataStream, Action<Int32> progressCallback, Action<bool> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                await Task.Run(async () =>
                {
                    // Asks the server for the attachment's stored file length. If this call
                    // returns a non-success status, the seek is skipped and the upload still
                    // starts from the stream's current position.
                    var responseOfset = await GetClient().GetAsync($"/api/{_controllerName}/GetAttachFileLen?attatchId={ attachid }");
                    if (responseOfset.IsSuccessStatusCode)
                    {
                        responseOfset.Extract<ApiResult<long>>(result =>
                        {
                            if (result.apiResultStatus == ApiResultSatus.Ok)
                            {
                                // Moves forward from the current position, not from the start. A
                                // stream at position 0 with a reported length of 4096 is left at
                                // 4096, so the posted content begins there.
                                dataStream.Seek(result.Data, SeekOrigin.Current);
                            }
                            else
                            {
                                // The error is reported, yet the upload below still runs with the
                                // stream where it was.
                                messages(result.apiErrorMessages);
                            }
                        });
                    }


                    StreamContent content = new StreamContent(dataStream);

                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    bool keepTracking = true;

                    // The tracker runs on its own task and loops until keepTracking turns false.
                    // It gets a reference to the captured local, so the write in the finally block
                    // ends its loop.
                    new Task(() => uploadProgressTracker(attachid, dataStream, progressCallback, ref keepTracking)).Start();

                    try
                    {
                        var response = await GetClient().PostAsync($"/api/{_controllerName}/PostAttach/{attachid}", content);

                        if (response.IsSuccessStatusCode)
                        {
                            success(true);
                        }
                        else
                        {
                            messages(new List<ApiErrorMessage>() { new ApiErrorMessage() { errorSeverity = ApiResultErrorSeverity.Critical, errorMessage = response.ReasonPhrase } });
                            success(false);
                        }
                    }
                    finally
                    {
                        // Also when PostAsync or a callback throws, so the tracker stops spinning.
                        keepTracking = false;
                    }

                });
            }
            catch (Exception ex)
            {
                // A failed request (no server, a reset connection) ends the upload as failed.
                messages(new List<ApiErrorMessage>() { new ApiErrorMessage(ex) });
                success(false);
            }
        }

        /// <summary>
        /// Polls the stream position in a tight loop and reports the rounded percent only when it
        /// changes; memory starts at -1, so the first value, even 0, is always sent. Example:
        /// Length 1000 and Position 333 give 33.3, reported as 33. With no progressCallback, the
        /// callback registered for this id in FileUploaderService.ProgressCallbackRegister is used;
        /// if none is registered, nothing is reported.
        /// </summary>
        private void uploadProgressTracker(Guid id, Stream streamToTrack, Action<Int32> progressCallback, ref bool keepTracking)
        {
            int memory = -1;

            while (keepTracking)
            {
                int percent = (int)Math.Round(100d * ((double)streamToTrack.Position / streamToTrack.Length));

                if (percent != memory)
                {
                    if (progressCallback == null)
                    {
                        if (FileUploaderService.ProgressCallbackRegister.ContainsKey(id))
                        {
                            FileUploaderService.ProgressCallbackRegister[id](percent);
                        }
                    }
                    else
                    {
                        progressCallback(percent);
                    }

                    memory = percent;
                }
            }
        }

        /// <summary>
        /// Same polling as uploadProgressTracker, but it also stops when the stream can no longer
        /// be read, and it always calls progressCallback directly.
        /// </summary>
        private void downloadProgressTracker(Stream streamToTrack, Action<Int32> progressCallback, ref bool keepTracking)
        {
            int memory = -1;
            while (keepTracking && streamToTrack.CanRead)
            {
                int percent = (int)Math.Round(100d * ((double)streamToTrack.Position / streamToTrack.Length));

                if (percent != memory)
                {
                    progressCallback(percent);
                }
                memory = percent;
            }
        }

        /// <summary>
        /// On an Ok result, success receives the OCR text and the tag list. messages is then called
        /// for every extracted result, Ok or not, with whatever errors it carries.
        /// </summary>
        public async void GetOcrDataAndSuggestedTags(Guid attachid, Action<string, List<mTag>> success, Action<List<ApiErrorMessage>> messages)
        {
            var response = await GetClient().GetAsync($"/api/{_controllerName}/GetOcrDataAndSuggestedTags?attachid={attachid}");

            if (response.IsSuccessStatusCode)
            {
                response.Extract<ApiResult<mOcrSuggestedTagsPayload>>(result =>
                {
                    if (result.apiResultStatus == ApiResultSatus.Ok)
                    {
                        success(result.Data.Ocr, result.Data.Tags);
                    }
                    messages(result.apiErrorMessages);
                });
            }
            else
            {
                // The error list comes from an ApiResult built over the failed response.
                messages(new ApiResult<mAttach>(response).apiErrorMessages);
            }
        }
    }
}
