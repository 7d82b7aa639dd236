/*
 * Backs the window that creates a new mail or shows and edits an existing one. It gathers subject,
 * body, type, tags, senders, recipients and attachments. Each of the three constructors fills the
 * same state through LoadConstructors, then copies in values from a template or a stored mail.
 * Saving a new mail runs in a fixed order: the rich-text body is copied back, the mail is saved,
 * the returned Id is stored, pasted images are sent, and the queued files are added one at a time
 * before the dialog closes. Attachments on a stored mail are saved at once against its Id and then
 * reloaded from the service.
 */
using AutoMapper;
using Mailroom.Attributes;
using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.ViewModels.Controls;
using Mailroom.ViewModels.Detail;
using Microsoft.Extensions.DependencyInjection;
using MimeTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Mailroom.Services;
using Mailroom.Views.Dialogs;
using System.Collections.ObjectModel;
using Mailroom.Core.Helpers;

namespace Mailroom.ViewModels.MailViews
{
    public class DetailMailViewModel : BaseDetailViewModel<mMail>, Mailroom.Helpers.IFileDragDropTarget
    {
        /// <summary>
        /// Set in LoadConstructors from the service provider, so every constructor must call
        /// LoadConstructors before anything uses the service.
        /// </summary>
        MailService _mailService;
        MailTypeViewModel _mailType;

        /// <summary>
        /// Receives the Id of the saved mail in CloseDialog, just before the dialog closes; only
        /// the first two constructors set it.
        /// </summary>
        readonly Action<Guid> _successCallback;

        [stringRequired]
        public string Subject { get; set; }
        
        public int Sequence { get; set; }
        public string PrintDocument { get; set; }
        public string ContactData { get; set; }

        [stringRequired]
        public string Body { get; set; }
        public string BodyFormatted { get; set; }


        public RichTextUserControlViewModel RichTextBody { get; set; }

        public DateTime Date { get; set; }
        public DateTime InsertedOn { get; set; }

        public List<MailTypeViewModel> lstMailType { get; set; }
        /// <summary>
        /// The getter returns the matching item from lstMailType, not the stored value itself, so a
        /// bound list control gets the same instance it holds. Example: a type with Id X that is
        /// not yet in the list gives null, and so does no type being set.
        /// </summary>
        public MailTypeViewModel MailType
        {
            get {
                if (_mailType == null)
                {
                    return null;
                }
                return lstMailType.FirstOrDefault(q => q.Id == _mailType.Id);
            }
            set
            {
                _mailType = value;
                OnPropertyChanged(nameof(MailType));
            }
        }

        public string Reference { get; set; }
        public string SelectedText { get; set; }

        public string CanvasOverlay { get; set; }


        public mAttach SelectedAttachment { get; set; }

        public ObservableCollection<string> AttachPaths { get; set; }
        public ObservableCollection<AttachViewModel> Attaches { get; set; }
        public AttachmentListViewModel AttachmentList { get; set; }
        public List<mAttach> AttachList { get; set; }

        /// <summary>
        /// These model lists are filled from a stored mail or read back from the payload view
        /// models at save time; the payloads are what the view edits.
        /// </summary>
        List<mTag> Tags { get; set; }
        public MultipleTag2ViewModel TagPayload { get; set; }

        List<mTag> From { get; set; }
        public MultipleTag2ViewModel FromPayload { get; set; }

        List<mTag> To { get; set; }
        public MultipleTag2ViewModel ToPayload { get; set; }

        public List<mSearchHit> SearchHits { get; set; }
        /// <summary>
        /// Falls back to the first 30 characters of Body when there are no hits. Example: a
        /// 50-character body yields one entry of its first 30 characters, and a 12-character body
        /// yields the whole body.
        /// </summary>
        public List<string> SearchHitsStr
        {
            get
            {
                if (SearchHits == null || SearchHits.Count == 0)
                {
                    var snippet = Body.Length > 30 ? Body.Substring(0, 30) : Body;
                    return new List<string>() { snippet };
                }
                return SearchHits.Select(q => q.Snippet).ToList();
            }
        }

        #region Commands
        public RelayCommand Command_AddNewAttachment { get; private set; }
        public RelayCommand Command_ExecuteSaveNewMail { get; private set; }
        public RelayCommand Command_ScanFile { get; private set; }

        #region File drop
        public void OnDragOver(bool isOver)
        {
        }

        /// <summary>
        /// Dropped files are only queued as paths; nothing is uploaded until ExecuteSaveNewMail
        /// runs.
        /// </summary>
        public void OnFileDrop(string[] filepaths)
        {
            foreach (var path in filepaths) AddAttachment(path);
        }

        public void AddAttachment(string filePath)
        {
            // The duplicate check uses exact string equality, so two spellings of the same path
            // that differ in letter case are both queued.
            if (!AttachPaths.Any(o => o == filePath))
                AttachPaths.Add(filePath);
            OnPropertyChanged(nameof(AttachPaths));
        }
        #endregion

        #endregion


        #region Constructors
        /// <summary>
        /// Used for a brand-new mail. The scan command only queues scanned files, because there is
        /// no Id to attach them to yet.
        /// </summary>
        public DetailMailViewModel(Action<Guid> successCallback)
        {
            _successCallback = successCallback;

            LoadConstructors();
            LoadMailType();

            RichTextBody = new RichTextUserControlViewModel(QuoteToTag, SaveRichTextImagesCallback);

            Command_ExecuteSaveNewMail = new RelayCommand(ExecuteSaveNewMail, () => true);
            Command_ScanFile = new RelayCommand(ScanToEmptyDocumment, () => true);



        }
        /// <summary>
        /// Copies a template into a new unsaved mail. The tag payloads are rebuilt from the
        /// template's tags, but Attaches is the template's own collection object, so changes to it
        /// show in both view models.
        /// </summary>
        public DetailMailViewModel(DetailMailViewModel template, Action<Guid> successCallback)
        {
            _successCallback = successCallback;

            LoadConstructors();
            LoadMailType();

            Subject = template.Subject;
            Body = template.Body;
            BodyFormatted = template.BodyFormatted;
            FromPayload = new MultipleTag2ViewModel(template.FromPayload.GetTags(), mMailTagCollectionType.From);
            ToPayload = new MultipleTag2ViewModel(template.ToPayload.GetTags(), mMailTagCollectionType.To);
            TagPayload = new MultipleTag2ViewModel(template.TagPayload.GetTags(), mMailTagCollectionType.Tags);
            
            Attaches = template.Attaches;

            RichTextBody = new RichTextUserControlViewModel(QuoteToTag, SaveRichTextImagesCallback)
            {
                Body = Body,
                BodyFormatted = BodyFormatted
            };
            // Only attachments named with the rtImage_ prefix, the names
            // SaveRichTextImagesCallback gives pasted images, are handed to the editor as images.
            RichTextBody.LoadImages(Attaches.Where(q => q.FileName.StartsWith("rtImage_")).ToList());


            Command_ExecuteSaveNewMail = new RelayCommand(ExecuteSaveNewMail, () => true);
            Command_ScanFile = new RelayCommand(ScanToEmptyDocumment, () => true);



        }

        /// <summary>
        /// Used for a mail already stored. Here the scan and add-attachment commands save each file
        /// at once against the mail's Id, and the save-new command is not created.
        /// </summary>
        public DetailMailViewModel(mMail m, List<MailTypeViewModel> mailTypes, Action<mMail> saveCallback, Action<mMail> editCallback, Action<mMail> deleteCallback)
            : base(m, saveCallback, editCallback, deleteCallback)
        {
            lstMailType = mailTypes;
            // LoadConstructors runs before the mapping, so values the mapper sets on this object
            // replace its defaults, such as the current date. The payloads it creates are then
            // replaced with ones bound to this mail's Id.
            LoadConstructors();


            NMapperConfig.Mapper.Map(m, this);
            Tags = m.Tags;
            From = m.From;
            To = m.To;
            AttachList = m.Attachs;
            TagPayload = new MultipleTag2ViewModel(Tags, m.Id, mMailTagCollectionType.Tags);
            FromPayload = new MultipleTag2ViewModel(From, m.Id, mMailTagCollectionType.From);
            ToPayload = new MultipleTag2ViewModel(To, m.Id, mMailTagCollectionType.To);

            RichTextBody = new RichTextUserControlViewModel(QuoteToTag, SaveRichTextImagesCallback)
            {
                Body = Body,
                BodyFormatted = BodyFormatted
            };

            
            Command_ScanFile = new RelayCommand(ScanToDocumment, () => true);
            Command_AddNewAttachment = new RelayCommand(ExecuteAddNewAttachment, () => true);

            // Shows sender names first, else recipient names, else an empty string. Example:
            // senders named A and B give "A, B", whatever the recipients are.
            ContactData = From.Any() ? string.Join(", ", From.Select(q => q.Name)) : To.Any() ? string.Join(", ", To.Select(q => q.Name)) : "";

            OnPropertyChanged(nameof(MailType));
        }

    

        /// <summary>
        /// Shared setup for every constructor: it resolves the mail service and starts with empty
        /// tag payloads, an empty path queue and an empty attachment list.
        /// </summary>
        void LoadConstructors()
        {
            _mailService = ServiceProvider.GetService<MailService>();

            TagPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.Tags);
            FromPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.From);
            ToPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.To);

            Date = DateTime.Now;

            OnDragOver(true);
            
            AttachPaths = new ObservableCollection<string>();
            Attaches = new ObservableCollection<AttachViewModel>();
        }

        void ExecuteSaveNewMail()
        {
            try
            {
                // The editor's text is copied back before validation, so validation sees what the
                // user typed rather than the values from construction.
                RichTextBody.AnalizeText();
                Body = RichTextBody.Body;
                BodyFormatted = RichTextBody.BodyFormatted;
                
                Validate();

                var attachPayload = new Queue<mAttach>();

                // FileInfo.Length throws if a queued file no longer exists. The catch below then
                // shows the error, and no save is attempted.
                foreach (var path in AttachPaths)
                {
                    var fi = new FileInfo(path);

                    var newAttach = new mAttach()
                    {
                        FileName = fi.Name,
                        MimeType = MimeTypeMap.GetMimeType(fi.Extension),
                        Size = fi.Length,
                        Path = path,
                        Hash = "newFileHash"
                    };

                    attachPayload.Enqueue(newAttach);
                }

                Tags = TagPayload.GetTags();
                To = ToPayload.GetTags();
                From = FromPayload.GetTags();

                ContactData = "temporary";

                var mail = ToBaseEntity();

                // Empty collections are left off, so the mail keeps whatever ToBaseEntity put
                // there for that list.
                if (Tags.Count != 0) mail.Tags = Tags;
                if (To.Count != 0) mail.To = To;
                if (From.Count != 0) mail.From = From;

                _mailService.Save(mail, mail => {

                    // Id must be set before SaveRichTextImagesCallback, which does nothing while
                    // Id is empty, and before CloseDialog, which passes Id to the success
                    // callback.
                    Id = mail.Id;
                    SaveRichTextImagesCallback();

                    if (attachPayload.Count == 0)
                    {
                        CloseDialog(_successCallback);
                        return;
                    }

                    // Files are saved in the order they were queued. The dialog closes only after
                    // the last one succeeds; a failure shows messages and leaves the dialog open.
                    SaveAttachmentPayload(mail, attachPayload, new List<mAttach>(), (successSaves) =>
                    {
                        CloseDialog(_successCallback);

                    }, ShowMessages);

                }, messages => { ShowMessages(messages); });
            }
            catch (Exception exc)
            {
                ShowException(exc);
            }
        }


        void CloseDialog(Action<Guid> callback)
        {
            // Runs the callback and the close on the UI dispatcher, because this is reached from
            // service callbacks. The callback sees the Id before the dialog is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                callback.Invoke(Id);
                Dialog.Close();
            });
        }
        /// <summary>
        /// Turns selected editor text into a tag. Example: "  Invoice " becomes "invoice", while
        /// blank or null text is ignored.
        /// </summary>
        void QuoteToTag(string selectedText)
        {
            if (string.IsNullOrWhiteSpace(selectedText)) return;

            string tag = selectedText.Trim().ToLower(CultureInfo.InvariantCulture);
            TagPayload.AddTag(new mTag() { Name = tag });
        }

        /// <summary>
        /// ShowDialog blocks until the scan window closes; after that each scanned file is queued
        /// like a dropped file.
        /// </summary>
        void ScanToEmptyDocumment()
        {
            var viewModel = new ScanViewModel(new ScanService());
            var dialog = new ScanDialog(viewModel);
            dialog.ShowDialog();

            viewModel.ScannedImages.ForEach((filePath) =>
            {
                AddAttachment(filePath);
            });
        }

        /// <summary>
        /// Same scan flow, but each file is saved at once against the current mail's Id through
        /// SaveNewAttachment.
        /// </summary>
        void ScanToDocumment()
        {
            var viewModel = new ScanViewModel(new ScanService());
            var dialog = new ScanDialog(viewModel);
            dialog.ShowDialog();

            viewModel.ScannedImages.ForEach((filePath) =>
            {
                SaveNewAttachment(filePath);
            });
        }


        void ExecuteAddNewAttachment()
        {
            OpenFileDialog fileDialog = new OpenFileDialog();

            DialogResult result = fileDialog.ShowDialog();
            // Only a confirmed choice is used, and only the single selected file name is read.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                SaveNewAttachment(fileDialog.FileName);
            }
        }

        /// <summary>
        /// The list is cleared right away and replaced with a new collection when the service
        /// answers. A refresh from the attachment list calls this method again.
        /// </summary>
        public void LoadAttaches()
        {
            var attachGridEntries = new List<AttachViewModel>();
            Attaches.Clear();

            _mailService.GetAttachesByMail(Id, (attachesList) =>
            {
                foreach (var entry in attachesList)
                {
                    var containsSearchHit = false;

                    if (SearchHits != null)
                    {
                        // An attachment is flagged only when a hit of attachment type points at
                        // its Id; with no hits, every entry is unflagged.
                        containsSearchHit = SearchHits.Any(q =>
                        q.Type == SearchHitType.Attach &&
                        q.AttachId == entry.Id
                    );
                    }
                   
                    attachGridEntries.Add(new AttachViewModel(entry, containsSearchHit));
                }

                AttachmentList = new AttachmentListViewModel(attachGridEntries, () => {
                    LoadAttaches();
                }, AddTags, true);

                Attaches = new ObservableCollection<AttachViewModel>(attachGridEntries);

                OnPropertyChanged(nameof(Attaches));
                OnPropertyChanged(nameof(AttachmentList));

                RichTextBody.LoadImages(Attaches.Where(q => q.FileName.StartsWith("rtImage_")).ToList());
            }, ShowMessages);
        }

        /// <summary>
        /// Copies the names of tags chosen in the attachment list into the mail's tag payload.
        /// </summary>
        void AddTags(IEnumerable<TagViewModel> tags)
        {
            foreach (var tag in tags)
            {
                TagPayload.AddTag(new mTag() { Name = tag.Name });
            }

            OnPropertyChanged(nameof(Attaches));
            OnPropertyChanged(nameof(AttachmentList));
        }

        /// <summary>
        /// Requires a non-empty queue, since Dequeue is called first; ExecuteSaveNewMail checks for
        /// zero before the first call. Each next file starts only inside the previous file's
        /// success callback, so saves never overlap. If one fails, messageCallback runs, the rest
        /// stay queued, and finalCallback is never called.
        /// </summary>
        void SaveAttachmentPayload(mMail mail, Queue<mAttach> attachesToSave, List<mAttach> finalized, Action<List<mAttach>> finalCallback, Action<List<ApiErrorMessage>> messageCallback)
        {
            var attach = attachesToSave.Dequeue();
            attach.Mail = mail;

            _mailService.AddAttach(attach, success => {

                finalized.Add(success);

                // The upload is queued for the file on disk under the Id the service returned.
                // Progress and completion update only entries already present in Attaches; others
                // are skipped.
                FileUploaderService.AddFileToUpload(new FileUploadEntry(success.Id, attach.Path, success.Size, (progress) =>
                {
                    var listed = Attaches.FirstOrDefault(q => q.Id == success.Id);
                    if (listed != null)
                        listed.Progress = progress;
                }, () =>
                {
                    var listed = Attaches.FirstOrDefault(q => q.Id == success.Id);
                    if (listed != null)
                        listed.Status = 1;
                }, ShowMessages));


                // The list passed to finalCallback holds the attachments returned by the service,
                // in queue order.
                if (attachesToSave.Count == 0)
                {
                    finalCallback(finalized);
                }
                else SaveAttachmentPayload(mail, attachesToSave, finalized, finalCallback, messageCallback);

            }, messageCallback);
        }

        /// <summary>
        /// A mail not saved yet keeps its pasted images until ExecuteSaveNewMail has its Id.
        /// </summary>
        void SaveRichTextImagesCallback()
        {
            // Each pending image becomes a PNG attachment named rtImage_ plus its key. Its size is
            // the byte count, and the bytes go to the uploader directly rather than through a file
            // path.
            if (Id == Guid.Empty) return;
            if (RichTextBody.NewImages.Count != 0)
            {
                foreach (var entry in RichTextBody.NewImages)
                {
                    var newAttach = new mAttach()
                    {
                        FileName = $"rtImage_{entry.Key}.png",
                        MimeType = MimeTypeMap.GetMimeType(".png"),
                        Size = entry.Value.Length,
                        Path = "memory",
                        Hash = "newFileHash",
                        Mail = new mMail()
                        {
                            Id = Id
                        }
                    };


                    _mailService.AddAttach(newAttach, success => {

                        // Reloading right after the record is created rebuilds AttachmentList,
                        // which the progress and completion handlers below search.
                        LoadAttaches();

                        FileUploaderService.AddFileToUpload(new FileUploadEntry(success.Id, entry.Value, (progress) =>
                        {
                            var listed = AttachmentList.Attaches.FirstOrDefault(q => q.Id == success.Id);
                            if (listed != null)
                                listed.Progress = progress;
                        }, () =>
                        {
                            var listed = AttachmentList.Attaches.FirstOrDefault(q => q.Id == success.Id);
                            if (listed != null)
                                listed.Status = 1;
                            // The editor reads the image back only now that its bytes are all up.
                            ForceMainThreadAction(LoadAttaches);
                        }, ShowMessages));

                    }, ShowMessages);
                }
                // The pending images are cleared once every add request has been issued, so a
                // later call does not send them again.
                RichTextBody.NewImages.Clear();
            }
        }


        /// <summary>
        /// Attaches a file to the mail with the current Id; the attachment's mail carries only that
        /// Id. The record is created first, the list is reloaded, and then the upload is queued.
        /// </summary>
        void SaveNewAttachment(string filename)
        {
            var fi = new FileInfo(filename);

            var newAttach = new mAttach()
            {
                FileName = fi.Name,
                MimeType = MimeTypeMap.GetMimeType(fi.Extension),
                Size = fi.Length,
                Path = fi.FullName,
                Hash = "newFileHash",
                Mail = new mMail() { Id = Id }
            };


            _mailService.AddAttach(newAttach, success => {

                LoadAttaches();

                FileUploaderService.AddFileToUpload(new FileUploadEntry(success.Id, newAttach.Path, success.Size, (progress) =>
                {
                    var listed = AttachmentList.Attaches.FirstOrDefault(q => q.Id == success.Id);
                    if (listed != null)
                        listed.Progress = progress;
                }, () =>
                {
                    var listed = AttachmentList.Attaches.FirstOrDefault(q => q.Id == success.Id);
                    if (listed != null)
                        listed.Status = 1;
                }, ShowMessages));

            }, ShowMessages);
        }

        void LoadMailType() {
            try
            {
                // A new list is created before the request, so the callback fills the same
                // instance that the MailType getter searches.
                lstMailType = new List<MailTypeViewModel>();

                var mailTypeService = ServiceProvider.GetService<MailTypeService>();

                // The list is filled asynchronously by the service callback, so it can still be
                // empty right after construction. Load errors are shown and leave the list empty.
                mailTypeService.GetAll(data => {

                    data.ForEach(o => {
                        lstMailType.Add(new MailTypeViewModel(o));
                    });
                }, ShowMessages);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        #endregion
    }
}
