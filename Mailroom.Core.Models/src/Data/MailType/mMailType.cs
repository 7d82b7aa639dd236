/*
 * Defines a mail type with a designation, a primary tag, the journal it belongs to, a document
 * classification and a direction string.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Models.Data.Tag;
using System;

namespace Mailroom.Core.Models.Data.MailType
{
    
    [notLocalEntity]
    public class mMailType : IBaseEntityWithTag
    {
        public Guid Id { get; set; }
        public string Controller { get { return "MailType"; } }                
        public string Designation { get; set; }
        /// <summary>
        /// mMail.PrintDocument uses this tag's Name as the prefix of its document code.
        /// </summary>
        public mTag Tag { get; set; }
        public Guid AreaId { get; set; }
        public mJournal Journal { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }
        /// <summary>
        /// Fully qualified because the type and its namespace share the name
        /// mSaftTDocumentClassification.
        /// </summary>
        public mSaftTDocumentClassification.mSaftTDocumentClassification SaftTDocumentClassification { get; set; }
        public string Direction { get; set; }
    }
}
