using Mailroom.Core.Models.Data.Mail;
using Mailroom.ViewModels.MailViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// The mail list that the mail page and its horizontal and vertical views drive.
    /// </summary>
    public interface ICommonMailViewModel
    {
        ObservableCollection<DetailMailViewModel> Mails { get; }

        DetailMailViewModel Selected { get; set; }

        void GotoPage(mSearchQuery query, Action finishSeach);

        void DownloadAttachTo(Guid id, string filePath);

        void SetSelectedText(string text);

        void DeleteBatch(List<DetailMailViewModel> mails);
    }
}
