using Mailroom.Core.Models.Settings;
using System;

namespace Mailroom.Core.LocalModels
{
    /// <summary>
    /// Cache row of mTag.
    /// </summary>
    public class LocalTag : BaseLocalEntity
    {
        public string Name { get; set; }
        public Int16 TagTypeCode { get; set; }
    }

    /// <summary>
    /// Cache row of mAttach (MailService also uses it as its row type).
    /// </summary>
    public class LocalAttach : BaseLocalEntity
    {
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public Int64 Size { get; set; }
        public string Hash { get; set; }
        public Int16 Status { get; set; }
        public Guid MailId { get; set; }
        public string Path { get; set; }
    }

    public class LocalContact : BaseLocalEntityWithTag
    {
        public string Data { get; set; }
    }

    public class LocalDepartment : BaseLocalEntityWithTag
    {
    }

    public class LocalOrganization : BaseLocalEntityWithTag
    {
        public string VatNumber { get; set; }
    }

    public class LocalUser : BaseLocalEntityWithTag
    {
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// The single saved preferences row.
    /// </summary>
    public class LocalPreferences : Preferences
    {
        public int PurgeDays { get; set; }
        public string ScanTarget { get; set; }
        public short ScanDPI { get; set; }
        public short ScanColorType { get; set; }
        public bool MailView { get; set; }
    }

    /// <summary>
    /// A saved server connection row.
    /// </summary>
    public class LocalConnection : Connection
    {
        public Guid AreaId { get; set; }
    }
}
