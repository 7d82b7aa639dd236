using Mailroom.Helpers;
using Mailroom.ViewModels.Detail;
using Mailroom.ViewModels.MailViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mailroom.ViewModels.Controls
{
    /// <summary>
    /// The attachments of a mail, each with preview, download, delete and OCR.
    /// </summary>
    public class AttachmentListViewModel : BaseViewModel
    {
        public ObservableCollection<AttachViewModel> Attaches { get; }

        public RelayCommand<AttachViewModel> Command_Download { get; }
        public RelayCommand<AttachViewModel> Command_Delete { get; }
        public RelayCommand<AttachViewModel> Command_EvaluateOCR { get; }

        public AttachmentListViewModel(List<AttachViewModel> attaches, Action reload, Action<IEnumerable<TagViewModel>> ocrTags, bool isLabelFileName)
        {
            // Each attachment gets the callbacks and the label flag before it is wrapped, so the
            // collection holds these same instances, already wired.
            foreach (var attach in attaches)
            {
                attach.ReloadCallback = reload;
                attach.OcrSetTagsCallback = ocrTags;
                attach.IsLabelFileName = isLabelFileName;
            }
            Attaches = new ObservableCollection<AttachViewModel>(attaches);
            // The commands keep no state of their own; each acts on the attachment bound as its
            // parameter.
            Command_Download = new RelayCommand<AttachViewModel>(a => a.ExecuteDownloadAttachment());
            Command_Delete = new RelayCommand<AttachViewModel>(a => a.ExecuteDeleteAttachment());
            Command_EvaluateOCR = new RelayCommand<AttachViewModel>(a => a.ExecuteEvaluateOCR());
        }
    }
}
