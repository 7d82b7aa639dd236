/*
 * A CommonMailViewModel subclass that adds nothing. Its constructor forwards the mail service,
 * search query, initial searching flag and selection callback unchanged.
 */
using Mailroom.Core.Services.Data;
using Mailroom.ViewModels.MailViews;
using Mailroom.Helpers;
using Mailroom.Language;
using System;

namespace Mailroom.ViewModels
{
    public class VerticalMailViewModel : CommonMailViewModel
    {
        public VerticalMailViewModel(MailService mailService, SearchQueryViewModel advanceSearchQueryViewModel, bool isSearching, Action<DetailMailViewModel> SelectedMail)
            : base(mailService, advanceSearchQueryViewModel, isSearching, SelectedMail)
        {
        }
    }
}
