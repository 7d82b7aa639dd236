/*
 * Holds the mail search form's criteria and turns them into mSearchQuery objects for the different
 * search kinds. Each conversion method builds a new query from a different subset of the fields.
 * The simple query uses text and tag id, and the contab query uses year, month and four lookup
 * ids. The advanced and pagination queries add the date ranges, reference code, subject and the
 * three tag selectors' names. The constructor sets defaults of page 0, 20 results, the start of
 * the current year to now, insertion date descending and an empty archive id, and Reset restores
 * them.
 */
using Mailroom.Core.Models.Data.Mail;
using Mailroom.ViewModels.Controls;
using Mailroom.ViewModels.Detail;
using System;
using System.Collections.Generic;

namespace Mailroom.ViewModels.MailViews
{
    public class SearchQueryViewModel : BaseViewModel
    {

        private bool _isSearch;

        /// <summary>
        /// Page and Amount are copied unchanged into every query built below.
        /// </summary>
        public short Page { get; set; }
        public short Amount { get; set; }
        public Guid? TagId { get; set; }

        public string Query { get; set; }
        public MailSort Sort { get; set; }
        public MailOrder Order { get; set; }
        public DateTime FromDateTime { get; set; }
        public DateTime ToDateTime { get; set; }
        public DateTime FromDateRef { get; set; }
        public DateTime ToDateRef { get; set; }

        public String Year { get; set; }
        public String Month { get; set; }

        
        public MailTypeViewModel Type { get; set; }
        public JournalViewModel Journal { get; set; }
        public DepartmentViewModel Department { get; set; }
        public OrganizationViewModel Organization { get; set; }


        public string CodeRef { get; set; }
        public string Subject { get; set; }
        public MultipleTag2ViewModel FromTags { get; set; }
        public MultipleTag2ViewModel ToTags { get; set; }
        public MultipleTag2ViewModel Tags { get; set; }

        public Guid ArchiveId { get; set; }

        /// <summary>
        /// The only property here that raises a change notification when set.
        /// </summary>
        public bool isSearch { get { return _isSearch; } set { _isSearch = value; OnPropertyChanged("isSearch"); } }

        public SearchQueryViewModel()
        {
            Page = 0;
            Amount = 20;

            // All three selectors are created empty with OverrideUserRoles set, and the advanced
            // and pagination queries read their tag names.
            FromTags = new MultipleTag2ViewModel(new List<Core.Models.Data.Tag.mTag>(), Core.Models.Data.Mail.mMailTagCollectionType.From) { OverrideUserRoles = true } ;
            ToTags = new MultipleTag2ViewModel(new List<Core.Models.Data.Tag.mTag>(), Core.Models.Data.Mail.mMailTagCollectionType.To) { OverrideUserRoles = true };
            Tags = new MultipleTag2ViewModel(new List<Core.Models.Data.Tag.mTag>(), Core.Models.Data.Mail.mMailTagCollectionType.Tags) { OverrideUserRoles = true };

            // The range runs from midnight on January 1 of the current year to the moment of
            // construction.
            FromDateTime = new DateTime(DateTime.Now.Year, 1, 1);
            ToDateTime = DateTime.Now;

            FromDateRef = new DateTime(DateTime.Now.Year, 1, 1);
            // Type starts as a new instance rather than null, so the queries send Type.Id unless
            // Type is later set to null.
            Type = new MailTypeViewModel();
            ToDateRef = DateTime.Now;
            Sort = MailSort.InsertionDate;
            Order = MailOrder.Descending;

            ArchiveId = Guid.Empty;
        }

        /// <summary>
        /// Only text, tag id, paging, sort, order and archive are sent; dates and tag selectors are
        /// ignored.
        /// </summary>
        public mSearchQuery ToSimpleQuery()
        {
            return new mSearchQuery
            {
                Page = Page,
                SearchType = mSearchQuery.SearchQueryType.Simple,
                Query = Query,
                TagId = TagId,
                Amount = Amount,
                Sort = Sort,
                Order = Order,

                ArchiveId = ArchiveId
            };
        }

        /// <summary>
        /// Year and month are passed as strings, and each lookup left null is sent as Guid.Empty;
        /// tag id and archive id are not included.
        /// </summary>
        public mSearchQuery ToContabQuery()
        {
            return new mSearchQuery
            {
                Page = Page,
                SearchType = mSearchQuery.SearchQueryType.Contab,
                Query = Query,
                Amount = Amount,
                Sort = Sort,
                Order = Order,

                Year = Year,
                Month = Month,

                MailTypeId = Type != null ? Type.Id : Guid.Empty,
                JournalId = Journal != null ? Journal.Id : Guid.Empty,
                DepartmentId = Department != null ? Department.Id : Guid.Empty,
                OrganizationId = Organization != null ? Organization.Id : Guid.Empty
            };
        }

        /// <summary>
        /// The three tag selectors must be non-null here; the constructor creates them and nothing
        /// in this class replaces them.
        /// </summary>
        public mSearchQuery ToAdvanceSearchQuery()
        {
            return new mSearchQuery
            {
                Page = Page,
                SearchType = mSearchQuery.SearchQueryType.Advanced,
                Query = Query,
                Amount = Amount,
                TagId = TagId,
                Sort = Sort,
                Order = Order,
                FromDateTime = FromDateTime,
                ToDateTime = ToDateTime,
                FromDateRef = FromDateRef,
                ToDateRef = ToDateRef,

                MailTypeId = (Type != null ? Type.Id : Guid.Empty),
                CodeRef = CodeRef,
                Subject = Subject,
                FromTags = FromTags.GetTagNames(),
                ToTags = ToTags.GetTagNames(),
                Tags = Tags.GetTagNames(),

                ArchiveId = ArchiveId
            };
        }

        public mSearchQuery ToAdvanceSearchQueryMap()
        {
            var retval = this.ToAdvanceSearchQuery();

            // The same advanced query with only Amount replaced by -1 after it is built.
            retval.Amount = -1;

            return retval;
        }

        /// <summary>
        /// Carries the same fields as the advanced query but sets no SearchType, so the query keeps
        /// its default value.
        /// </summary>
        public mSearchQuery ToPaginationSearchQuery()
        {
            return new mSearchQuery()
            {
                Page = Page,
                Query = Query,
                Amount = Amount,
                TagId = TagId,
                Sort = Sort,
                Order = Order,
                FromDateTime = FromDateTime,
                ToDateTime = ToDateTime,
                FromDateRef = FromDateRef,
                ToDateRef = ToDateRef,

                MailTypeId = Type != null ? Type.Id : Guid.Empty,
                CodeRef = CodeRef,
                Subject = Subject,
                FromTags = FromTags.GetTagNames(),
                ToTags = ToTags.GetTagNames(),
                Tags = Tags.GetTagNames(),

                ArchiveId = ArchiveId
            };
        }

        /// <summary>
        /// Clears the text while keeping paging, tag id, sort, order and archive; no search type is
        /// set.
        /// </summary>
        internal mSearchQuery ToEmptySearch()
        {
            return new mSearchQuery
            {
                Page = Page,
                Query = string.Empty,
                TagId = TagId,
                Amount = Amount,
                Sort = Sort,
                Order = Order,

                ArchiveId = ArchiveId
            };
        }

        /// <summary>
        /// Query, Year, Month, Type, Journal, Department, Organization, CodeRef and Subject are
        /// left as they were, and Page and Amount are reset without a notification.
        /// </summary>
        public void Reset()
        {
            Page = 0;
            Amount = 20;
            // Each tag selector clears itself through its own Reset.
            FromTags.Reset();
            ToTags.Reset();
            Tags.Reset();
            FromDateTime = new DateTime(DateTime.Now.Year, 1, 1);
            ToDateTime = DateTime.Now;

            FromDateRef = new DateTime(DateTime.Now.Year, 1, 1);
            ToDateRef = DateTime.Now;
            Sort = MailSort.InsertionDate;
            Order = MailOrder.Descending;

            ArchiveId = Guid.Empty;

            TagId = null;
            OnPropertyChanged("FromDateTime");
            OnPropertyChanged("ToDateTime");
            OnPropertyChanged("FromDateRef");
            OnPropertyChanged("ToDateRef");
            OnPropertyChanged("Sort");
            OnPropertyChanged("Order");
            OnPropertyChanged("ArchiveId");
            OnPropertyChanged("TagId");
        }
    }
}
