/*
 * Describes one mail attachment's file metadata and its links to a mail and to barcodes. Setting
 * the Mail navigation property also copies that mail's Id into MailId, so the two stay in step
 * when a mail is assigned.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.BarCode;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Mail;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Attach
{
    
    [notLocalEntity]
    public class mAttach : IBaseEntity
    {
        public Guid Id { get; set; }
        public string Controller { get { return "Attach"; } }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public Int64 Size { get; set; }
        public String Hash { get; set; }
        public Int16 Status { get; set; }
        public Guid MailId { get; set; }
        public Guid AreaId { get; set; }
        public String Action { get; set; }
        public Guid syncId { get; set; }
        public string Path { get; set; }

        private mMail _mail;
        public mMail Mail
        {
            get
            {
                return _mail;
            }
            set
            {
                _mail = value;
                // Assigning null clears the reference but leaves MailId untouched, so the previous
                // foreign key survives.
                if (value != null)
                {
                    this.MailId = _mail.Id;
                }
            }
        }

		/// <summary>
		/// No constructor creates this list, so it stays null until assigned.
		/// </summary>
		public List<mBarcode> Barcode { get; set; }

    }
}
