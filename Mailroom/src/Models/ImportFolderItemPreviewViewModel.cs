/*
 * Holds the edited fields of one item being imported as a mail, then saves it and uploads its
 * attachment files. ExecuteSaveNewMail validates, queues one attachment record per path and copies
 * the tag, sender and recipient editors into the mail. MailServiceSave sends it, re-entering with
 * a smaller counter through the service's second callback. On success, SaveAttachmentPayload
 * registers and uploads the queued files one at a time, sharing the queue and the finalized list
 * across every step.
 */
using Mailroom.Attributes;
using Mailroom.Core.Models;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.Models;
using Mailroom.Services;
using Mailroom.ViewModels.Controls;
using Mailroom.ViewModels.Detail;
using Mailroom.Views.Dialogs;
using MimeTypes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Mailroom.Models
{
    public class ImportFolderItemPreviewViewModel : BaseDetailViewModel<mMail>
    {
        private string _subject;
        public string Subject { get => _subject; set { _subject = value; OnPropertyChanged("Subject"); } }

        private string _body;
        public string Body { get => _body; set { _body = value; } }

        public string ContactData { get; set; }

        public DateTime Date { get; set; }

        public DateTime InsertedOn { get; set; }

        public List<MailTypeViewModel> lstMailType { get; set; }

        private MailTypeViewModel _mailType;
        public MailTypeViewModel MailType
        {
            // Resolves the stored value to the lstMailType entry with the same Id; null when
            // nothing is set or no Id matches.
            get
            {
                if (_mailType == null) return null;
                return lstMailType.FirstOrDefault(q => q.Id == _mailType.Id);
            }
            set
            {
                _mailType = value;
                OnPropertyChanged("MailType");
            }
        }

        public string Reference { get; set; }

        private ObservableCollection<string> _attachPaths;
        public ObservableCollection<string> AttachPaths { get => _attachPaths; set { _attachPaths = value; } }

        private List<mTag> Tags { get; set; }
        private MultipleTag2ViewModel _tagPayload;
        public MultipleTag2ViewModel TagPayload { get => _tagPayload; set { _tagPayload = value; } }

        private List<mTag> From { get; set; }
        private MultipleTag2ViewModel _fromPayload;
        public MultipleTag2ViewModel FromPayload { get => _fromPayload; set { _fromPayload = value; } }

        private List<mTag> To { get; set; }
        private MultipleTag2ViewModel _toPayload;
        public MultipleTag2ViewModel ToPayload { get => _toPayload; set { _toPayload = value; } }

        /// <summary>
        /// Called with upload progress and the file name, without a null check, so it must be set
        /// before saving a mail with attachments.
        /// </summary>
        public Action<int, string> AttachmentProgressCallback { get; set; }


        /// <summary>
        /// Each editor starts empty with its own collection type.
        /// </summary>
        public ImportFolderItemPreviewViewModel()
        {
            TagPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.Tags);
            FromPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.From);
            ToPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.To);
        }

        public void ExecuteSaveNewMail(Action mailUploadCallback, Action attachmentUploadCallback)
        {
            try
            {
                // Validation errors and any other failure below are caught and shown by
                // ShowException, not rethrown.
                Validate();

                // The FIFO queue keeps AttachPaths order; FileInfo.Length throws for a missing
                // file, ending the save before anything is sent.
                Queue<mAttach> attachPayload = new Queue<mAttach>();
                foreach (var path in _attachPaths)
                {
                    FileInfo info = new FileInfo(path);
                    var newAttach = new mAttach
                    {
                        FileName = info.Name,
                        MimeType = MimeTypeMap.GetMimeType(info.Extension),
                        Size = info.Length,
                        Path = path,
                        Hash = "newFileHash"
                    };
                    attachPayload.Enqueue(newAttach);
                }

                Tags = TagPayload.GetTags();
                To = ToPayload.GetTags();
                From = FromPayload.GetTags();
                ContactData = "temporary";

                mMail mail = ToBaseEntity();
                // Empty lists are skipped, leaving what ToBaseEntity set.
                if (Tags.Count != 0)
                    mail.Tags = Tags;
                if (To.Count != 0)
                    mail.To = To;
                if (From.Count != 0)
                    mail.From = From;

                MailServiceSave(10, mail, attachPayload, mailUploadCallback, attachmentUploadCallback);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void MailServiceSave(int i, mMail m, Queue<mAttach> attachPayload, Action mailUploadCallback, Action attachmentUploadCallback)
        {
            // Starting at 10, re-entries run with i = 9, 8, ... 1, so Save is called at most ten
            // times; i = 0 returns at once.
            if (i == 0) return;

            m.BodyFormatted = m.Body;
            ((Core.Helpers.WebClient<mMail, Core.LocalModels.LocalAttach>)ServiceProvider.GetService<Core.Services.Data.MailService>())
                .Save(m,
                mail =>
                {
                    // Runs once per successful save; the Count check keeps SaveAttachmentPayload
                    // from dequeuing an empty queue.
                    mailUploadCallback.Invoke();
                    if (attachPayload.Count != 0)
                    {
                        // attachmentUploadCallback is both the per-file callback and, inside the
                        // final callback, the closing action, so it fires once per file: with
                        // three files, after uploads one and two from the per-file slot and after
                        // the third from the final one.
                        SaveAttachmentPayload(mail, attachPayload, new List<mAttach>(), attachmentUploadCallback, successSaves =>
                        {
                            attachmentUploadCallback.Invoke();
                        }, ShowMessages);
                    }
                },
                () => { MailServiceSave(i - 1, m, attachPayload, mailUploadCallback, attachmentUploadCallback); },
                ShowMessages);
        }

        /// <summary>
        /// Each public property with stringRequiredAttribute whose value is null or prints as empty
        /// adds one message naming it; all are thrown together, so two empty fields give one
        /// exception with two lines.
        /// </summary>
        public virtual void Validate()
        {
            var MessagesErrorList = new List<string>();

            foreach (var pi in this.GetType().GetProperties())
            {
                foreach (var att in Attribute.GetCustomAttributes(pi))
                {
                    if (att is stringRequiredAttribute requiredAttribute)
                    {
                        if (string.IsNullOrEmpty(pi.GetValue(this)?.ToString()))
                        {
                            MessagesErrorList.Add("Preencha o campo [ " + pi.Name + " ]");
                        }
                    }
                }
            }

            if (MessagesErrorList.Count() > 0)
            {
                var errormessage = "";
                MessagesErrorList.ForEach(msg => errormessage += msg + " " + Environment.NewLine);
                throw new Exception(errormessage);
            }
        }

        private void SaveAttachmentPayload(mMail mail, Queue<mAttach> attachesToSave, List<mAttach> finalized, Action<List<mAttach>> finalCallback, Action<List<ApiErrorMessage>> messageCallback)
        {
            SaveAttachmentPayload(mail, attachesToSave, finalized, null, finalCallback, messageCallback);
        }

        private void SaveAttachmentPayload(mMail mail, Queue<mAttach> attachesToSave, List<mAttach> finalized, Action singleUploadCallback, Action<List<mAttach>> finalCallback, Action<List<ApiErrorMessage>> messageCallback)
        {
            // Dequeue throws on an empty queue.
            var attach = attachesToSave.Dequeue();
            attach.Mail = mail;
            // AddAttach registers the record; the file content is uploaded afterwards using the
            // returned Id and Size.
            ServiceProvider.GetService<Core.Services.Data.MailService>().AddAttach(attach,
                (success) =>
                {
                    finalized.Add(success);
                    // The upload is queued on the main thread and its completion drives the loop,
                    // so the next file is registered only after the previous one has finished
                    // uploading.
                    ForceMainThreadAction(() => FileUploaderService.AddFileToUpload(new FileUploadEntry(success.Id, attach.Path, success.Size,
                        (progress) => AttachmentProgressCallback.Invoke(progress, attach.FileName),
                        () =>
                        {
                            // Last file: finalCallback gets every saved attachment in upload order
                            // and the chain ends.
                            if (attachesToSave.Count == 0)
                            {
                                finalCallback.Invoke(finalized);
                                return;
                            }
                            if (singleUploadCallback != null)
                                singleUploadCallback.Invoke();
                            SaveAttachmentPayload(mail, attachesToSave, finalized, singleUploadCallback, finalCallback, messageCallback);
                        }, ShowMessages)));
                },
                messageCallback);
        }
    }
}
