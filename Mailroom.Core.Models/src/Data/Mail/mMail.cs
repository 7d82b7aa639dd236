/*
 * Defines the mail record and the types used to page and search mail. mMail holds message content,
 * lists of sender, recipient and free tags, a type, attachments and an optional archive node. It
 * derives a printable document code from its type tag, insertion year and sequence.
 * mMailPaginatedPayload wraps one page of mails with page counts. mSearchQuery carries search
 * criteria with sort and order, and mSearchHit records where a match was found.
 */
using Mailroom.Core.Models.Attributes;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.Tag;
using System;
using System.Collections.Generic;

namespace Mailroom.Core.Models.Data.Mail
{
    
    [notLocalEntity]
    public class mMail : IBaseEntity
    {

        public Guid Id { get; set; }
        public string Controller { get { return "Mail"; } }
        public DateTime Date { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyFormatted { get; set; }
        public DateTime InsertedOn { get; set; }
        public string ContactData { get; set; }
        public int Sequence { get; set; }
        /// <summary>
        /// From, To and Tags are all lists of tags; the constructor creates them empty, along with
        /// SearchHits.
        /// </summary>
        public List<mTag> From { get; set; }
        public List<mTag> To { get; set; }
        public List<mTag> Tags { get; set; }
        public List<mSearchHit> SearchHits { get; set; }
        public mMailType MailType { get; set; }
        public string Reference { get; set; }
        public Guid AreaId { get; set; }
        public string Action { get; set; }
        public Guid syncId { get; set; }

        /// <summary>
        /// Not created by the constructor, so it stays null until assigned.
        /// </summary>
        public List<mAttach> Attachs { get; set; }

        /// <summary>
        /// Nullable; null means no archive node is set for this mail.
        /// </summary>
        public Guid? EntityArchiveStructureId { get; set; }

        public string PrintDocument
        {
            get
            {
                // A missing type or type tag gives an empty prefix instead of throwing.
                string tipodoc = this.MailType!=null && this.MailType.Tag!=null ?  this.MailType.Tag.Name : "";
                // The leading space is part of the result. Example: tag name INV, insertion year Y
                // and Sequence 42 give " INV/Y/000042"; with no type the result is " /Y/000042",
                // and sequences longer than six digits print in full.
                return string.Format(" {0}/{1}/{2:000000}", tipodoc, this.InsertedOn.Year, this.Sequence);
            }
        }

        public mMail()
        {
            From = new List<mTag>();
            To = new List<mTag>();
            Tags = new List<mTag>();
            SearchHits = new List<mSearchHit>();            
        }
    }

    /// <summary>
    /// From, To and Tags get 0, 1 and 2 by implicit numbering, and ArchiveEntity is pinned to 3
    /// explicitly, so reordering the first three changes their numeric values.
    /// </summary>
    public enum mMailTagCollectionType
    {
        From=0,
        To ,
        Tags ,
        ArchiveEntity = 3
    } 


    [notLocalEntity]
    public class mMailPaginatedPayload
    {
        /// <summary>
        /// Total mail count across all pages, held as int, while the page counters are Int16.
        /// </summary>
        public int numberofmails { get; set; }
        public Int16 numberofpages { get; set; }
        public Int16 actualpage { get; set; }

        public List<mMail> mails { get; set; }

        public mMailPaginatedPayload()
        {
            mails=new List<mMail>(); 
        }

        /// <summary>
        /// Stores the given list by reference without copying; a null list leaves mails null.
        /// </summary>
        public mMailPaginatedPayload(List<mMail> pmails, Int16 pnumberofpages, Int16 pactualpage, int pnumberofmails)
        {
            mails = pmails;
            numberofpages = pnumberofpages;
            actualpage = pactualpage;
            numberofmails = pnumberofmails;
        }

    }

    /// <summary>
    /// Values number from 0 in declaration order, so inserting a member shifts every later value.
    /// </summary>
    public enum SearchHitType
    {
        Subject,
        From,
        To,
        Tag,
        Body,
        Attach,
        Reference,
        ContactData,
    }

    public enum MailSort
    {
        ReferenceDate,
        InsertionDate,
        UpdateDate,
        Reference,
        Subject
    }

    public enum MailOrder
    {
        /// <summary>
        /// Ascending is 0, which is also the default of an unset MailOrder.
        /// </summary>
        Ascending = 0,
        Descending = 1
    }


    public class mSearchHit
    {
        public SearchHitType Type { get; set; }
        public Guid? AttachId { get; set; }
        public string Snippet { get; set; }
    }

    
    public class mSearchQuery
    {
     
        /// <summary>
        /// Nested, so outside code refers to it as mSearchQuery.SearchQueryType.
        /// </summary>
        public enum SearchQueryType
        {
            Simple = 0,
            Advanced = 1,
            Contab = 2
        }

        public SearchQueryType SearchType { get; set; }
        /// <summary>
        /// Page and Amount are Int16, so values above 32767 cannot be expressed.
        /// </summary>
        public Int16 Page { get; set; }
        public Int16 Amount { get; set; }
        public Guid? TagId { get; set; }
        public string Query { get; set; }
        public MailSort Sort { get; set; }
        public MailOrder Order { get; set; }
        /// <summary>
        /// Year and Month are strings, not numbers, so parsing them is left to the consumer.
        /// </summary>
        public string Year { get; set; }
        public string Month { get; set; }
        /// <summary>
        /// These Guid filters are not nullable, unlike TagId.
        /// </summary>
        public Guid JournalId { get; set; }
        public Guid DepartmentId { get; set; }
        public Guid OrganizationId { get; set; }

        /// <summary>
        /// DateTime is a value type, so unset bounds hold DateTime.MinValue rather than null.
        /// </summary>
        public DateTime FromDateTime { get; set; }
        public DateTime ToDateTime { get; set; }
        public DateTime FromDateRef { get; set; }
        public DateTime ToDateRef { get; set; }
        public Guid MailTypeId { get; set; }
        public string CodeRef { get; set; }
        public string Subject { get; set; }

        /// <summary>
        /// These lists are never initialized here and stay null unless the caller sets them.
        /// </summary>
        public List<string> FromTags { get; set; }
        public List<string> ToTags { get; set; }
        public List<string> Tags { get; set; }
        public Guid ArchiveId { get; set; }
    }

    
}
