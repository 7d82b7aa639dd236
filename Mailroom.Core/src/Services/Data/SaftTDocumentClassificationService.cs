/*
 * Typed client that pairs mSaftTDocumentClassification with LocalSaftTDocumentClassification and
 * adds no members, so all its behavior comes from the WebClient base.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.System;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.LocalModels.SaftTDocumentClassification;
using Mailroom.Core.Models.Data.Mail;

namespace Mailroom.Core.Services.Data
{
    public class SaftTDocumentClassificationService : WebClient<mSaftTDocumentClassification, LocalSaftTDocumentClassification>
    {
    }
}
