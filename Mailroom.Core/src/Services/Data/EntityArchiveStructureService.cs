/*
 * Posts a mail id and an archive id to the server and relays the boolean it returns.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.EntityArchiveStructure;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.System;

namespace Mailroom.Core.Services.Data
{
    public class EntityArchiveStructureService : WebClient<mEntityArchiveStructure, LocalEntityArchiveStructure>
    {
        /// <summary>
        /// Posts to a fixed path rather than one built from _controllerName. callback gets
        /// result.Data whatever the result status, then messages gets the result's errors. An error
        /// status reaches only messages.
        /// </summary>
        public async void SetMailToArchivePath(Guid mailId, Guid archiveId, Action<bool> callback,Action< List<ApiErrorMessage>> messages)
        {
            mSetMailToArchivePathPayload payload = new mSetMailToArchivePathPayload { MailId = mailId, ArchiveId = archiveId };

            var response = await GetClient().PostAsJsonAsync("/api/EntityArchiveStructure/SetMailToArchivePath", payload);
            if (response.IsSuccessStatusCode)
            {
                var result = response.Extract<ApiResult<bool>>();
                callback(result.Data);

                messages(result.apiErrorMessages);
            }
            else
            {
                messages(new ApiResult<ApiResult<bool>>(response).apiErrorMessages);
            }
        }


    }
}
