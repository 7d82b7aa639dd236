/*
 * Builds a document import from a folder on disk. Choosing a folder reads its whole tree into
 * Collection, and Level (or the user's own selection) marks which folders become documents.
 * GeneratePreviews then fills PreviewCollection with one preview per selected folder, or one per
 * file when SeparateByFiles is set. ExecuteDirectoryImport needs a mail type; it then uploads the
 * previews one after another. Upload callbacks advance ImportingToServerRate, and reaching 100
 * closes the dialog. The same counters feed the progress text and the two visibility properties,
 * and they also rise while previews are built.
 */
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Models;
using Mailroom.ViewModels.Controls;
using Mailroom.ViewModels.Detail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Mailroom.ViewModels.MailViews
{
    public class ImportFolderViewModel : BaseViewModel
    {

        #region Properties

        /// <summary>
        /// Name and percent of the file most recently reported through
        /// IndividualAttachmentProgressCallback. Nothing clears the name, so once set, ProgressText
        /// keeps showing the last reported file.
        /// </summary>
        private string targetUploadingFile;
        private int targetUploadingFileProgress;


        public Window Dialog { get; set; }

        /// <summary>
        /// 0 while no folder tree has been built, 1 once Collection holds the root; only
        /// IsReadyToUpload reads it.
        /// </summary>
        private short _importFolderState => (short)(Collection == null || Collection.Count == 0 ? 0 : 1);

        private string _localDirectory;

        /// <summary>
        /// -1 means no upload has started (the constructor sets it), 0 to 100 is upload progress.
        /// </summary>
        private int _importingToServerRate { get; set; }
        public int ImportingToServerRate
        {
            get
            {
                return _importingToServerRate;
            }
            set
            {
                // Taken before the new value is stored, so the close-and-summary step below runs
                // only on the change that first crosses 100. A value of 100 set again later does
                // not repeat it.
                var wasDone = _importingToServerRate >= 100;
                _importingToServerRate = value;
                OnPropertyChanged("ImportingToServerRate");
                OnPropertyChanged("IsReadyToUpload");
                OnPropertyChanged("IsUploading");
                OnPropertyChanged("ProgressText");

                // Reaching 100 is what ends the import: the dialog closes and the summary message
                // is shown, once.
                if (value >= 100 && !wasDone)
                {
                    CloseDialog();

                    ApiErrorMessage emsg = new ApiErrorMessage();
                    emsg.errorSeverity = ApiResultErrorSeverity.Info;
                    emsg.errorMessage = $"{_totalMails} {Mailroom.Language.Resources.msg_documentsadded} {_totalAttachments} {Mailroom.Language.Resources.msg_files}";

                    ShowMessage(emsg);
                }
            }
        }

        /// <summary>
        /// Shows uploaded/total for documents and for files, then the overall percent. Once a file
        /// has reported progress, the file's name and its own percent follow.
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (!string.IsNullOrEmpty(targetUploadingFile))
                {
                    return $"{_uploadedMails}/{_totalMails} {Language.Resources.msg_documents}, {_uploadedAttachments}/{_totalAttachments} {Language.Resources.msg_files} ({ImportingToServerRate}%) : {targetUploadingFile} at {targetUploadingFileProgress}%";
                }
                else
                {
                    return $"{_uploadedMails}/{_totalMails} {Language.Resources.msg_documents}, {_uploadedAttachments}/{_totalAttachments} {Language.Resources.msg_files} ({ImportingToServerRate}%)";
                }
            }
        }

        /// <summary>
        /// Visible only before an upload starts (rate still -1) and after a folder tree exists. The
        /// rate setter raises this notification.
        /// </summary>
        public Visibility IsReadyToUpload
        {
            get
            {
                if (ImportingToServerRate < 0 && _importFolderState == 1)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Visible from the moment ExecuteDirectoryImport sets the rate to 0, and it stays visible
        /// after 100.
        /// </summary>
        public Visibility IsUploading
        {
            get
            {
                if (ImportingToServerRate > -1)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Document and attachment counts. Building previews adds to the totals, and
        /// ExecuteDirectoryImport recomputes them from PreviewCollection before uploading. The
        /// uploaded counts rise through the upload callbacks.
        /// </summary>
        private int _totalMails { get; set; }
        private int _totalAttachments { get; set; }
        private int _uploadedMails { get; set; }
        private int _uploadedAttachments { get; set; }

        /// <summary>
        /// Setting a path rebuilds the tree right away through SetBaseDirectory. A path that does
        /// not exist leaves the previous tree in place.
        /// </summary>
        public string LocalDirectory
        {
            get
            {
                return _localDirectory;
            }
            set
            {
                _localDirectory = value;
                SetBaseDirectory(_localDirectory);
            }
        }

        private bool _separateByFiles { get; set; }
        public bool SeparateByFiles
        {
            get
            {
                return _separateByFiles;
            }
            set
            {
                _separateByFiles = value;
                // Each file becoming its own document changes how many previews exist, so the
                // selection and previews are rebuilt, once a folder has been chosen.
                if (_collection != null && _collection.Count > 0)
                {
                    TriggerGeneratePreview();
                }
                OnPropertyChanged("Collection");
                OnPropertyChanged("Command_ExecuteDirectoryImport");

                OnPropertyChanged("PreviewCollection");
            }
        }

        private ObservableCollection<MailroomTreeViewItemViewModel> _collection;
        public ObservableCollection<MailroomTreeViewItemViewModel> Collection
        {
            get
            {
                return _collection;
            }
            set
            {
                _collection = value;

            }
        }

        /// <summary>
        /// Each folder depth found by AnalyseFolder, with 0 being the chosen folder itself, e.g.
        /// {0, 1, 2} for root/A/B. These are the values that make sense for Level.
        /// </summary>
        public List<int> lstLevels { get; set; }

        private int _level;
        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
                // The tree may not exist yet, because Level can be bound before a folder is
                // chosen; TriggerGeneratePreview calls First() and would throw on a missing or
                // empty collection.
                if (_collection != null && _collection.Count > 0)
                {
                    TriggerGeneratePreview();
                }
                OnPropertyChanged("Level");
                OnPropertyChanged("Collection");
                OnPropertyChanged("Command_ExecuteDirectoryImport");
                OnPropertyChanged("PreviewCollection");
            }
        }

        public List<MailTypeViewModel> lstMailType { get; set; }

        private MailTypeViewModel _mailType;
        /// <summary>
        /// The getter returns the matching entry from lstMailType by Id, not the stored object. It
        /// returns null until lstMailType holds an entry with that Id, e.g. before LoadMailType's
        /// results arrive.
        /// </summary>
        public MailTypeViewModel MailType
        {
            get
            {
                if (_mailType == null)
                {
                    return null;
                }
                return lstMailType.FirstOrDefault(q => q.Id == _mailType.Id);
            }
            set
            {
                _mailType = value;

                // Pushes the choice to every existing preview and overwrites any type picked on a
                // single preview. Previews built later take it in GeneratePreviews.
                if (PreviewCollection != null && PreviewCollection.Count > 0)
                {
                    foreach (var item in PreviewCollection)
                    {
                        item.MailType = _mailType;
                    }
                }

                OnPropertyChanged("MailType");
            }
        }

        private ObservableCollection<Models.ImportFolderItemPreviewViewModel> _previewCollection;
        public ObservableCollection<Models.ImportFolderItemPreviewViewModel> PreviewCollection
        {
            get
            {
                return _previewCollection;
            }
            set
            {
                _previewCollection = value;
                OnPropertyChanged("PreviewCollection");
                OnPropertyChanged("Command_ExecuteDirectoryImport");

            }
        }

        private List<mTag> Tags { get; set; }
        /// <summary>
        /// This payload and the From/To ones start empty in the constructor. At import they replace
        /// each preview's own payloads, so every uploaded document gets the same tags, senders and
        /// recipients.
        /// </summary>
        private MultipleTag2ViewModel _masterTagPayload;
        public MultipleTag2ViewModel MasterTagPayload
        {
            get
            {
                return _masterTagPayload;
            }
            set
            {
                _masterTagPayload = value;
            }
        }

        private List<mTag> From { get; set; }
        private MultipleTag2ViewModel _masterFromPayload;
        public MultipleTag2ViewModel MasterFromPayload
        {
            get
            {
                return _masterFromPayload;
            }
            set
            {
                _masterFromPayload = value;
            }
        }

        private List<mTag> To { get; set; }
        private MultipleTag2ViewModel _masterToPayload;
        public MultipleTag2ViewModel MasterToPayload
        {
            get
            {
                return _masterToPayload;
            }
            set
            {
                _masterToPayload = value;
            }
        }
        #endregion

        public RelayCommand Command_ExecuteDirectoryImport { get; private set; }

        private Action _closeCallback { get; set; }
        

        #region Constructor

        /// <summary>
        /// An initial path builds the tree before the mail types are requested. A null or empty
        /// path leaves Collection null until LocalDirectory is set.
        /// </summary>
        public ImportFolderViewModel(string path, Action closeCallback) : base()
        {

            if(!string.IsNullOrEmpty(path))
            {
                LocalDirectory = path;
            }
            
            LoadMailType();

            MasterTagPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.Tags, () => { });
            MasterFromPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.From, () => { });
            MasterToPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.To, () => { });

            
            // Goes through the property setter, so the sentinel also raises the visibility and
            // progress notifications. It stays below 100, so nothing closes.
            ImportingToServerRate = -1;
            
            // Always executable; ExecuteDirectoryImport itself refuses to run without a mail type.
            Command_ExecuteDirectoryImport = new RelayCommand(ExecuteDirectoryImport, () => { return true; });
            _closeCallback = closeCallback;
        }

        #endregion

        #region Focus

        /// <summary>
        /// Walks the folders below pool and marks a folder when it is at the requested depth (level
        /// 1), when it has no subfolders, or when it holds files directly. For example, Level 2 on
        /// root/A/B with A holding no files skips A and marks B one call deeper. If A held files, A
        /// would be marked too. Level 0 marks nothing here, because TriggerGeneratePreview handles
        /// that case by marking the root.
        /// </summary>
        public void SetLevels(int level, MailroomTreeViewItemViewModel pool)
        {
            if (level == 0)
            {
                return;
            }

            foreach (var item in pool.Items.Where(q=>q.Type == MailroomTreeViewItemType.Folder))
            {

                if (level == 1)
                {
                    item.SeteDirectoryToSelected(true);
                }
                else if (!item.Items.Any(q => q.Type == MailroomTreeViewItemType.Folder))
                {
                    item.SeteDirectoryToSelected(true);
                }

                if (item.Items.Any(q => q.Type == MailroomTreeViewItemType.File))
                {
                    item.SeteDirectoryToSelected(true);
                }

                SetLevels(level - 1, item);
            }

        }

        /// <summary>
        /// Depth first, calls UpdateExpandedStatus on every descendant of pool but not on pool
        /// itself.
        /// </summary>
        public void UpdateTreeExpandedStatus(MailroomTreeViewItemViewModel pool)
        {
            foreach (var item in pool.Items)
            {
                item.UpdateExpandedStatus();
                UpdateTreeExpandedStatus(item);
            }
        }

        /// <summary>
        /// Returns without any change for a missing directory. Otherwise it replaces lstLevels and
        /// the whole tree, so earlier selections and previews no longer match the new Collection.
        /// </summary>
        public void SetBaseDirectory(string directory)
        {

            if (!Directory.Exists(directory))
            {
                return;
            }

            DirectoryInfo dir = new DirectoryInfo(directory);

            _localDirectory = directory;
            lstLevels = new List<int>();
            MailroomTreeViewItemViewModel root = new MailroomTreeViewItemViewModel(_localDirectory, dir.Name,dir.CreationTime, MailroomTreeViewItemType.Folder, AnalyseSelection);

            AnalyseFolder(root, 0);

            // Assigned to the field because the Collection setter raises no notification; the two
            // notifications below do that.
            _collection = new ObservableCollection<MailroomTreeViewItemViewModel>() { root };

            OnPropertyChanged("lstLevels");
            OnPropertyChanged("Collection");
        }

        /// <summary>
        /// Handed to every tree node as its callback. It rebuilds the previews from the current
        /// selection without reapplying Level, unlike TriggerGeneratePreview.
        /// </summary>
        public void AnalyseSelection()
        {
            PreviewCollection = new ObservableCollection<Models.ImportFolderItemPreviewViewModel>();
            GeneratePreviews(_collection.First());
        }

        /// <summary>
        /// Recursive and depth first: each subfolder's subtree is fully built before the subfolder
        /// is added, and subfolders come before files in Items. Every folder visited records its
        /// depth, so an empty folder at depth 3 still adds 3 to lstLevels.
        /// </summary>
        public void AnalyseFolder(MailroomTreeViewItemViewModel root, int level)
        {

            if (!lstLevels.Contains(level))
            {
                lstLevels.Add(level);
            }

            // Folders the user cannot read are left out (the options skip them), with hidden and
            // system entries kept.
            foreach (var dir in Directory.GetDirectories(root.Path, "*", new EnumerationOptions { AttributesToSkip = 0 }))
            {
                DirectoryInfo _dri = new DirectoryInfo(dir);
                
                MailroomTreeViewItemViewModel _cur = new MailroomTreeViewItemViewModel(dir, _dri.Name, _dri.CreationTime, MailroomTreeViewItemType.Folder, AnalyseSelection);
                AnalyseFolder(_cur, level+1);
                root.Items.Add(_cur);

            }

            foreach (var filedir in Directory.GetFiles(root.Path, "*", new EnumerationOptions { AttributesToSkip = 0 }))
            {
                FileInfo _fil = new FileInfo(filedir);

                root.Items.Add(new MailroomTreeViewItemViewModel(filedir, _fil.Name, _fil.CreationTime ,MailroomTreeViewItemType.File, AnalyseSelection));
            }
        }

        /// <summary>
        /// Needs a built tree, because First() throws on an empty collection. The Level and
        /// SeparateByFiles setters check for this before calling.
        /// </summary>
        public void TriggerGeneratePreview()
        {
            var root = _collection.First();
            // Clears the earlier selection from the root down before the current Level is applied,
            // so a smaller Level does not keep deeper marks.
            root.SetDirectoryCascadeToSelected(false);

            if (_level == 0)
            {
                root.SeteDirectoryToSelected(true);
            }
            else
            {
                SetLevels(_level, root);
            }

            UpdateTreeExpandedStatus(root);

            PreviewCollection = new ObservableCollection<Models.ImportFolderItemPreviewViewModel>();
            GeneratePreviews(root);
        }

        /// <summary>
        /// Walks every folder under directoryTarget. Each selected folder produces either one
        /// document whose attachments are its files plus those of its unselected subfolders, or one
        /// document per such file. Subject, body, date and a tag come from the folder or file name.
        /// The _totalMails and _totalAttachments counters are not reset here.
        /// </summary>
        public void GeneratePreviews(MailroomTreeViewItemViewModel directoryTarget)
        {

            foreach (var item in directoryTarget.Items.Where(q => q.Type == MailroomTreeViewItemType.Folder))
            {
                if (item.IsSelected && SeparateByFiles)
                {
                    // With SeparateByFiles, a selected folder holding 3 files, one of them inside
                    // an unselected subfolder, gives 3 single-attachment documents.
                    foreach (var thisFile in GetFileItemsForPreview(item))
                    {
                        _totalMails++;
                        ImportFolderItemPreviewViewModel preview = new ImportFolderItemPreviewViewModel();
                        preview.AttachPaths = new ObservableCollection<string>();
                        preview.AttachPaths.Add(thisFile.Path);
                        _totalAttachments += preview.AttachPaths.Count;
                        preview.Subject = thisFile.Name;
                        preview.Body = thisFile.Name;
                        preview.Date = thisFile.DateOfCreation;
                        if (MailType != null)
                        {
                            preview.MailType = MailType;
                        }
                        preview.lstMailType = lstMailType;
                        preview.TagPayload.AddTag(new mTag() { Name = thisFile.Name});
                        PreviewCollection.Add(preview);
                        
                    }
                }

                else
                {
                    
                    // Without SeparateByFiles, a selected folder becomes one document even when it
                    // has no files, unlike the root below, which needs at least one file.
                    if (item.IsSelected)
                    {

                        _totalMails++;
                        ImportFolderItemPreviewViewModel preview = new ImportFolderItemPreviewViewModel();
                        preview.AttachPaths = new ObservableCollection<string>(GetFilesForPreview(item));
                        _totalAttachments += preview.AttachPaths.Count;
                        preview.Subject = item.Name;
                        preview.Body = item.Name;
                        preview.Date = item.DateOfCreation;
                        if (MailType != null)
                        {
                            preview.MailType = MailType;
                        }
                        preview.lstMailType = lstMailType;
                        preview.TagPayload.AddTag(new mTag() { Name = item.Name });
                        PreviewCollection.Add(preview);
                    }
                }

                // Recursion happens whether or not the folder was selected, so selected folders
                // deeper down become documents of their own.
                GeneratePreviews(item);
                continue;
            }

            // Only the root's files, with those of its unselected subfolders, need handling here,
            // because selected subfolders were covered by the loop above. Without a file, the root
            // yields no document.
            if (directoryTarget.IsSelected && directoryTarget.Path == _localDirectory)
            {

                if (SeparateByFiles)
                {

                    var thisItems = GetFileItemsForPreview(directoryTarget);

                    foreach (var thisFile in thisItems)
                    {
                        ImportFolderItemPreviewViewModel preview = new ImportFolderItemPreviewViewModel();
                        preview.AttachPaths = new ObservableCollection<string>();
                        preview.AttachPaths.Add(thisFile.Path);
                        preview.Subject = thisFile.Name;
                        preview.Body = thisFile.Name;
                        preview.Date = thisFile.DateOfCreation;
                        if (MailType != null)
                        {
                            preview.MailType = MailType;
                        }
                        preview.lstMailType = lstMailType;
                        preview.TagPayload.AddTag(new mTag() { Name = thisFile.Name });
                        PreviewCollection.Add(preview);

                    }


                }
                else if (GetFilesForPreview(directoryTarget).Any())
                {
                    _totalMails++;
                    ImportFolderItemPreviewViewModel preview = new ImportFolderItemPreviewViewModel();
                    preview.AttachPaths = new ObservableCollection<string>(GetFilesForPreview(directoryTarget));
                    _totalAttachments += preview.AttachPaths.Count;
                    preview.Subject = directoryTarget.Name;
                    preview.Body = directoryTarget.Name;
                    preview.Date = directoryTarget.DateOfCreation;
                    if (MailType != null)
                    {
                        preview.MailType = MailType;
                    }
                    preview.lstMailType = lstMailType;
                    preview.TagPayload.AddTag(new mTag() { Name = directoryTarget.Name });
                    PreviewCollection.Add(preview);

                }

                
            }
        }

        /// <summary>
        /// The file items of a folder and of its unselected subfolders: unselected subfolders fold
        /// into the nearest selected ancestor, so each file lands in exactly one document.
        /// </summary>
        private IEnumerable<MailroomTreeViewItemViewModel> GetFileItemsForPreview(MailroomTreeViewItemViewModel dir)
        {
            return dir.Items.Where(q => q.Type == MailroomTreeViewItemType.File)
                .Concat(dir.Items.Where(q => q.Type == MailroomTreeViewItemType.Folder && q.IsSelected == false).SelectMany(GetFileItemsForPreview));
        }

        /// <summary>
        /// Flattens GetFileItemsForPreview to full paths, which become a preview's attachment
        /// paths.
        /// </summary>
        private List<string> GetFilesForPreview(MailroomTreeViewItemViewModel dir)
        {
            return GetFileItemsForPreview(dir).Select(q => q.Path).ToList();
        }

        /// <summary>
        /// The result arrives through GetAll's success callback, while errors reported through the
        /// error callback are ignored. Only an exception thrown by the call itself is shown.
        /// </summary>
        private void LoadMailType()
        {
            try
            {
                // Created before the request, so lstMailType is an empty list rather than null
                // until data arrives.
                lstMailType = new List<MailTypeViewModel>();
                MailTypeService service = ServiceProvider.GetService<MailTypeService>();

                service.GetAll(
                    delegate (List<mMailType> data)
                    {
                        data.ForEach(
                            delegate (mMailType o)
                            {
                                lstMailType.Add(new MailTypeViewModel(o));
                            }
                        );
                        // Raising MailType again makes its getter look up the stored selection in
                        // the list that has just been filled.
                        OnPropertyChanged("MailType");
                        OnPropertyChanged("lstMailType");
                    }, delegate (List<ApiErrorMessage> data) { }
                );
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        #endregion


        #region commands
        /// <summary>
        /// Stops with a warning when no mail type is chosen. Otherwise it resets progress,
        /// recomputes the totals from the final previews and starts the upload chain at index 0.
        /// </summary>
        private void ExecuteDirectoryImport()
        {
            if(MailType == null)
            {
                ApiErrorMessage temp = new ApiErrorMessage();
                temp.errorSeverity = ApiResultErrorSeverity.Warning;
                temp.errorMessage = "No mail type";
                ShowMessage(temp);

                return;
            }

            // All previews get the same three payload instances, so a change to one of them after
            // this point reaches every preview.
            foreach (var item in PreviewCollection)
            {
                item.FromPayload = MasterFromPayload;
                item.ToPayload = MasterToPayload;
                item.TagPayload = MasterTagPayload;
            }

            // Moving from -1 to 0 hides the ready panel and shows the upload panel through the
            // setter's notifications.
            ImportingToServerRate = 0;
            _uploadedMails = 0;
            _uploadedAttachments = 0;

            // The counts added up while building previews are replaced here, e.g. 4 previews with
            // 2, 0, 3 and 4 paths give 4 documents and 9 files.
            _totalMails = PreviewCollection.Count();
            _totalAttachments = PreviewCollection.Select(q => q.AttachPaths.Count).Sum();

            rec_ExecuteSaveMail(0);
        }



        /// <summary>
        /// Uploads previews strictly one at a time: the next save starts only from the completion
        /// callback of the current one. The chain ends when i reaches the count, and with no
        /// previews it ends at once, leaving the rate at 0.
        /// </summary>
        private void rec_ExecuteSaveMail(int i)
        {
            try
            {


                if (PreviewCollection.Count == i)
                {
                    return;
                }

                ImportFolderItemPreviewViewModel preview = PreviewCollection[i];

                // A preview without its own type falls back to the shared type, which
                // ExecuteDirectoryImport has checked is non-null.
                if (preview.MailType == null)
                {
                    preview.MailType = MailType;
                }

                preview.AttachmentProgressCallback = IndividualAttachmentProgressCallback;

                preview.ExecuteSaveNewMail(delegate
                {
                    // The next upload starts before this one is counted, so progress for document
                    // i is recorded after save i+1 has begun.
                    rec_ExecuteSaveMail(i + 1);
                    MailUploadedCallback();
                }, AttachmentUploadedCallback);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        #endregion


        /// <summary>
        /// Counts one more finished document on the UI side through ForceMainThreadAction. With no
        /// attachments at all, progress is per document, e.g. 3 of 4 gives 75. Otherwise it stays
        /// based on files.
        /// </summary>
        private void MailUploadedCallback()
        {
            ForceMainThreadAction(delegate
            {
                _uploadedMails++;
                // Progress is based on attachments, or on documents when there are none. Integer
                // division rounds down, e.g. 7 of 9 files gives 77.
                ImportingToServerRate = _totalAttachments == 0 ? (_uploadedMails * 100) / _totalMails : ((_uploadedAttachments * 100) / _totalAttachments);
                OnPropertyChanged("ImportingToServerRate");
                OnPropertyChanged("ProgressText");
            });
            
        }

        /// <summary>
        /// Recomputes progress from files alone, e.g. 1 of 3 gives 33. It is reached only when an
        /// attachment finishes, so _totalAttachments is at least 1 here.
        /// </summary>
        private void AttachmentUploadedCallback()
        {
            ForceMainThreadAction(delegate
            {
                _uploadedAttachments++;
                ImportingToServerRate = ((_uploadedAttachments * 100) / _totalAttachments);
                OnPropertyChanged("ImportingToServerRate");
                OnPropertyChanged("ProgressText");
            });
        }

        /// <summary>
        /// Unlike the two callbacks above, this one updates its fields and raises the notification
        /// without going through ForceMainThreadAction.
        /// </summary>
        private void IndividualAttachmentProgressCallback(int progres, string filename)
        {
            targetUploadingFile = filename;
            targetUploadingFileProgress = progres;
            OnPropertyChanged("ProgressText");
        }

        /// <summary>
        /// Runs the close callback before closing Dialog, which must have been set by the caller.
        /// </summary>
        private void CloseDialog()
        {
            ForceMainThreadAction(delegate
            {
                _closeCallback.Invoke();
                Dialog.Close();
            });
        }
    }
}
