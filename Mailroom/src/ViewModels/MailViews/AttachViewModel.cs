/*
 * A view model for one mail attachment, filled from an mAttach by the mapper. It tracks transfer
 * progress, and Status 0 means the attachment is still pending. Progress, Status, Label and
 * StatusOpacity are linked, so any progress report updates the percentage label and the dimming
 * together. Its actions go through AttachService: preview writes the file to the temp folder and
 * opens it, download saves it to a path the user picks, stream returns the raw bytes, delete
 * removes it, and OCR opens a dialog with suggested tags. Set ReloadCallback and
 * OcrSetTagsCallback before delete and OCR run, because both are invoked without a null check.
 */
using AutoMapper;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.Attach;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Detail;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace Mailroom.ViewModels.MailViews
{
    public class AttachViewModel : Detail.BaseDetailViewModel<mAttach>
    {
        #region Globalvariables

        private readonly AttachService _attachService;
        private int _attachmentBorderThickness;
        private int _progress;
        private short _status;

        #endregion Globalvariables

        public AttachViewModel(mAttach a, bool isSearchHit) : base()
        {
            _attachService = ServiceProvider.GetService<AttachService>();

            // The mapper copies Id, Status, FileName and Path from the model onto this instance,
            // so the Status check below sees the mapped value.
            NMapperConfig.Mapper.Map(a, this);

            AttachmentBorderThickness = isSearchHit ? 3 : 1;

            if (Status == 0)
            {
                // Registration keyed by Id lets the uploader push percentages into Progress while
                // an upload is pending; finished attachments (Status not 0) register nothing.
                FileUploaderService.RegisterProgressCallback(base.Id, (int pos) =>
                {
                    Progress = pos;
                });
            }
        }

        #region Properties

        public int AttachmentBorderThickness
        {
            get
            {
                return _attachmentBorderThickness;
            }

            set
            {
                _attachmentBorderThickness = value;
                base.OnPropertyChanged("BackgroundColor");
            }
        }

        #region Commands

        public RelayCommand Command_ExecutePreviewAttachment
        {
            get
            {
                // A new command is built on every get, and it can always execute.
                return new RelayCommand(ExecutePreviewAttachment, () => true);
            }
        }

        #endregion Commands

        public string FileName { get; set; }

        public bool IsLabelFileName { get; set; }

        /// <summary>
        /// IsLabelFileName picks FileName or Path as the text, and while pending a percentage is
        /// appended, e.g. FileName "a.pdf" with Progress 40 gives "a.pdf (40%)".
        /// </summary>
        public string Label
        {
            get
            {
                if (IsLabelFileName)
                {
                    if (Status == 0)
                    {
                        return string.Format("{0} ({1}%)", FileName, Progress);
                    }
                    else
                    {
                        return FileName;
                    }
                }
                else
                {
                    if (Status == 0)
                    {
                        return string.Format("{0} ({1}%)", Path, Progress);
                    }
                    else
                    {
                        return Path;
                    }
                }
            }
        }

        public Action<IEnumerable<TagViewModel>> OcrSetTagsCallback { get; set; }

        public string Path { get; set; }

        public int Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                // Notifications fire only when the value actually changes, so repeated identical
                // reports cause no UI refresh.
                if (_progress != value)
                {
                    _progress = value;
                    // Only exactly 100 marks the attachment done; any other value, including a
                    // later lower report, sets Status back to 0 and brings the percentage back
                    // into Label.
                    Status = (short)(value == 100 ? 1 : 0);

                    OnPropertyChanged("Label");
                    OnPropertyChanged("Status");
                    OnPropertyChanged("Progress");
                }
            }
        }

        public Action ReloadCallback { get; set; }

        public short Status
        {
            get
            {
                return _status;
            }

            set
            {
                // There is no equality check here, so assigning the same status still notifies,
                // and StatusOpacity is raised because it is derived from Status.
                _status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("StatusOpacity");
            }
        }

        public double StatusOpacity
        {
            get
            {
                // Pending attachments are drawn slightly transparent (0.8), and finished ones
                // fully opaque.
                if (Status == 0)
                {
                    return 0.8;
                }
                else
                {
                    return 1.0;
                }
            }
        }

        #endregion Properties

        #region Methods

        public void ExecuteDeleteAttachment()
        {
            // The result callback reports success as Info and failure as Warning, and then calls
            // ReloadCallback in both cases so the list refreshes either way.
            _attachService.Delete(ToBaseEntity(), (bool result) =>
            {
                if (result)
                {
                    ShowMessage(new ApiErrorMessage { errorMessage = Resources.msg_AttachmentDeleted, errorSeverity = ApiResultErrorSeverity.Info });
                }
                else
                {
                    ShowMessage(new ApiErrorMessage { errorMessage = Resources.msg_AttachmentUnableToDelete, errorSeverity = ApiResultErrorSeverity.Warning });
                }

                ReloadCallback();
            }, ShowMessages);
        }

        public void ExecuteDownloadAttachment()
        {
            // Uses the WinForms save dialog, prefilled with the attachment's file name.
            var dialog = new SaveFileDialog { FileName = FileName };

            var result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var newPath = dialog.FileName;

                // Any existing file at the chosen path is removed before the download starts, so
                // it is gone even if the download then fails.
                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                }

                // Progress reports flow through the Progress setter, which also updates Status and
                // Label while the download runs.
                _attachService.GetAttach(Id, (int progress) =>
                {
                    Progress = progress;
                }, (data) =>
                {
                    try
                    {
                        if (!Directory.Exists(RuntimePreferences.TempFilesPath))
                        {
                            Directory.CreateDirectory(RuntimePreferences.TempFilesPath);
                        }

                        // Write errors are caught and shown to the user rather than thrown out of
                        // the callback.
                        AttachStreamHelper.GetStream(data, newPath);
                    }
                    catch(Exception e)
                    {
                        ShowException(e);
                    }
                }, ShowMessages);
            }
        }

        public void ExecuteStreamAttachment(Action<byte[]> callback)
        {
            // The whole stream is copied into memory and passed to the caller as one byte array,
            // and no error handler is passed to the service here.
            _attachService.GetAttach(Id, (data) =>
            {
                using (var memoryStream = new MemoryStream())
                {
                    data.CopyTo(memoryStream);
                    callback(memoryStream.ToArray());
                }
            });
        }

        public void ExecuteEvaluateOCR()
        {
            // The file name decides whether OCR applies; if it does not, the method does nothing.
            if (FileName.IsOCR())
            {
                _attachService.GetOcrDataAndSuggestedTags(Id, (string text, List<mTag> tags) =>
                {
                    // Tags the user confirms in the dialog are forwarded to OcrSetTagsCallback.
                    var ocrVM = new OcrResultViewModel((IEnumerable<TagViewModel> a) =>
                    {
                        OcrSetTagsCallback(a);
                    });

                    // Each suggested tag is added with State 0 and carries only its name.
                    tags.ForEach(q => ocrVM.Tags.Add(new TagViewModel { Name = q.Name, State = 0 }));

                    ocrVM.OCRText = text;

                    var window = new OcrResultDialog(ocrVM);
                    window.WindowState = WindowState.Maximized;
                    // ShowDialog blocks until the user closes the OCR window.
                    window.ShowDialog();

                }, ShowMessages);
            }
        }

        private void ExecutePreviewAttachment()
        {
            try
            {
                // The finally block restores the default cursor on every exit path, including the
                // early return below.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // A pending attachment cannot be previewed yet, so the method returns quietly.
                if (Status == 0)
                    return;

                // GetLocalFileName may throw for a bad name, which the outer catch shows to the
                // user.
                var finalPath = RuntimePreferences.TempFilesPath + "\\" + GetLocalFileName(FileName);

                _attachService.GetAttach(Id, (int progress) =>
                {
                    Progress = progress;
                }, (data) =>
                {
                    try
                    {
                        // Ensure directory exists
                        if (!Directory.Exists(RuntimePreferences.TempFilesPath))
                        {
                            Directory.CreateDirectory(RuntimePreferences.TempFilesPath);
                        }

                        // Ensure old one is deleted
                        if (File.Exists(finalPath))
                        {
                            File.Delete(finalPath);
                        }

                        AttachStreamHelper.GetStream(data, finalPath);

                        // UseShellExecute opens the file with whatever application the system
                        // associates with its extension.
                        var f = new Process { StartInfo = new ProcessStartInfo(finalPath) { UseShellExecute = true } };
                        f.Start();
                    }
                    catch (Exception e)
                    {
                        ShowException(e);
                    }
                }, ShowMessages);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        private static string GetLocalFileName(string fileName)
        {
            // Slashes are normalised so directory parts are stripped, e.g. "docs/report.pdf"
            // becomes "docs\report.pdf" and then "report.pdf". A null name becomes empty and is
            // rejected below.
            var name = System.IO.Path.GetFileName((fileName ?? string.Empty).Replace('/', '\\'));

            // Names that are blank, made only of dots and spaces such as "..", or that contain
            // invalid file-name characters are rejected, so the result is always a bare file name
            // inside the temp folder.
            if (string.IsNullOrWhiteSpace(name) || name.Trim('.', ' ').Length == 0
                || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid attachment file name.", nameof(fileName));
            }

            return name;
        }

        #endregion Methods
    }
}
