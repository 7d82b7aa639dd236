/*
 * Adds nothing to CommonMailViewModel. The constructor passes the mail service, shared search
 * query, initial searching flag and selection callback straight to the base.
 */
using System;
using Mailroom.Core.Services.Data;
using Mailroom.ViewModels.MailViews;

namespace Mailroom.ViewModels
{
    public class HorizontalMailViewModel : CommonMailViewModel
    {
        public HorizontalMailViewModel(MailService mailService, SearchQueryViewModel advanceSearchQueryViewModel, bool isSearching, Action<DetailMailViewModel> SelectedMail)
            : base(mailService, advanceSearchQueryViewModel, isSearching, SelectedMail)
        {
        }
    }
}
