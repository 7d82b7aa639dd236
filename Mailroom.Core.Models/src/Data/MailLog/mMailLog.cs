/*
 * A log entry that links a mail, a user and an insertion time with free-form data text.
 */
using System;

namespace Mailroom.Core.Models.Data.MailLog
{
    public class mMailLog
    {
        public Guid Id { get; set; }
        public Guid MailId { get; set; }
        public DateTime InsertedOn { get; set; }
        public Guid UserId { get; set; }
        public string Data { get; set; }
    }
}
