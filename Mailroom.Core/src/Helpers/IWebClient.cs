/*
 * Non-generic view of an entity web client that exposes only the tag operations, so code can set
 * or read tags for any entity type without knowing the client's generic arguments.
 */
using Mailroom.Core.Models.System;
using System;
using System.Collections.Generic;

using AutoMapper;
using Mailroom.Core.Models;
using Mailroom.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http;
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Tag;

namespace Mailroom.Core.Helpers
{
    public interface IWebClient
    {
        /// <summary>
        /// Results arrive through the callbacks rather than a return value.
        /// </summary>
        void SetTags(Guid entityid, List<mTagsActions> tagsactions, Action<List<mTagsActions>> success,
            Action<List<ApiErrorMessage>> messages);

        void GetEntityTags(Guid entityid, Action<List<mTag>> success,
            Action<List<ApiErrorMessage>> messages);


    }
}
