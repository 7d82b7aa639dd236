/*
 * Pairs a mail Id with an archive Id as one request payload.
 */
using System;

namespace Mailroom.Core.Models.Data.EntityArchiveStructure
{
    public class mSetMailToArchivePathPayload
    {
        public Guid MailId { get; set; }
        public Guid ArchiveId { get; set; }
    }
}
