/*
 * Edits one folder-watch automation job: the view binds a designation, a folder picked through a
 * folder dialog, a mail type chosen from a list loaded by a callback-based service call, and three
 * tag selectors for tags, senders and recipients. The constructor without a job builds an empty
 * job with a fresh Id. The job constructor chains to it, then overwrites those values and replaces
 * the three tag selectors with ones seeded from the job. Saving packs the bound values back into
 * an AutomationJob and hands it to the automation service. On success it starts a folder watcher
 * for that job and runs the list-refresh callback.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.Automation;
using Mailroom.Core.Models.Data.Interfaces;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Services;
using Mailroom.ViewModels.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Language;
using Mailroom.Core.LocalModels.Type;
using System.Windows.Forms;

namespace Mailroom.ViewModels.Detail
{
    public class AutomationViewModel : BaseViewModel
    {
        private MailTypeViewModel _mailType;
        private MultipleTag2ViewModel _masterTagPayload;
        private MultipleTag2ViewModel _masterFromPayload;
        private MultipleTag2ViewModel _masterToPayload;

        private AutomationService _service;
        /// <summary>
        /// Invoked after a successful save so the owner can reload its list; it is not
        /// null-checked, so callers must pass a delegate.
        /// </summary>
        private Action _updateListCallback;

        /// <summary>
        /// Replaced with a new list on every LoadMailType call and filled when that call's reply
        /// arrives.
        /// </summary>
        public List<MailTypeViewModel> lstMailType { get; set; }

        public MailTypeViewModel MailType { get { return _mailType; } set { _mailType = value; OnPropertyChanged("MailType"); } }
        /// <summary>
        /// These three setters raise no change notification, so the constructors raise it by hand
        /// after assigning.
        /// </summary>
        public MultipleTag2ViewModel MasterTagPayload { get { return _masterTagPayload; } set { _masterTagPayload = value; } }
        public MultipleTag2ViewModel MasterFromPayload { get { return _masterFromPayload; } set { _masterFromPayload = value; } }
        public MultipleTag2ViewModel MasterToPayload { get { return _masterToPayload; } set { _masterToPayload = value; } }


        public Guid Id { get; set; }
        public string Designation { get; set; }
        public string FolderPath { get; set; }


        public RelayCommand Command_SetFolder { get; private set; }

        public RelayCommand Command_ExecuteSave { get; private set; }

        public AutomationViewModel(AutomationService service, Action updateListCallback)
        {
            _service = service;
            _updateListCallback = updateListCallback;
            // Each instance starts with a new Id; the job constructor overwrites it with the
            // stored job's Id, so saving an edited job reuses its Id while a new job saves under a
            // fresh Guid.
            Id = Guid.NewGuid();

            // No selection is made on this load; the job constructor starts a second load whose
            // callback selects the job's mail type.
            LoadMailType(() => { });

            MasterTagPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.Tags, () => { });
            MasterFromPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.From, () => { });
            MasterToPayload = new MultipleTag2ViewModel(new List<mTag>(), mMailTagCollectionType.To, () => { });

            OnPropertyChanged("MasterTagPayload");
            OnPropertyChanged("MasterFromPayload");
            OnPropertyChanged("MasterToPayload");


            Command_SetFolder = new RelayCommand(SetFolder, () => { return true; });
            Command_ExecuteSave = new RelayCommand(ExecuteSave, () => { return true; });
        }

        /// <summary>
        /// Because of the chained constructor, LoadMailType runs twice and the empty tag selectors
        /// are built and then replaced by the seeded ones below.
        /// </summary>
        public AutomationViewModel(AutomationJob job, AutomationService service, Action updateListCallback) : this(service, updateListCallback)
        {
            Id = job.Id;
            Designation = job.Designation;
            //Mailtype
            LoadMailType(() => {
                // Runs when the second load replies. Find returns null when no loaded type has the
                // job's MailTypeId, leaving MailType null; a later save then fails at MailType.Id
                // inside its try, and the exception is shown.
                MailType = lstMailType.Find(q => q.Id == job.MailTypeId);
                OnPropertyChanged("MailType");
            });

            FolderPath = job.Path;

            MasterTagPayload = new MultipleTag2ViewModel(job.Tags, mMailTagCollectionType.Tags, () => { });
            MasterFromPayload = new MultipleTag2ViewModel(job.From, mMailTagCollectionType.From, () => { });
            MasterToPayload = new MultipleTag2ViewModel(job.To, mMailTagCollectionType.To, () => { });
            
            OnPropertyChanged("MasterTagPayload");
            OnPropertyChanged("MasterFromPayload");
            OnPropertyChanged("MasterToPayload");

            OnPropertyChanged("FolderPath");
        }

        private void ExecuteSave()
        {
            try
            {
                // Built from the current bound values; the job type is always the folder-watch
                // constant, whatever the edited job held.
                var saveJob = new AutomationJob
                {
                    Id = Id,
                    Designation = Designation,
                    AutomationTypeJob = AutomationJob.FOLDERWATCHAUTOMATIONTYPEJOB,

                    Path = FolderPath,
                    MailTypeId = MailType.Id,
                    From = MasterFromPayload.GetTags(),
                    To = MasterToPayload.GetTags(),
                    Tags = MasterTagPayload.GetTags()
                };
                // The watcher is started and the list refreshed only when SaveJob returns true; on
                // false a cancel-severity message is shown and neither happens.
                if (_service.SaveJob(saveJob))
                {
                    // The watcher receives the same saveJob instance that was saved and reports
                    // through ShowMessages.
                    LocalFolderWatchManagerService.Start(new LocalFolderWatchService(saveJob, ShowMessages));
                    _updateListCallback.Invoke();
                }
                else
                {
                    ShowMessage(new ApiErrorMessage() { errorMessage = Resources.msg_UnableToSaveAutomationJob, errorSeverity = ApiResultErrorSeverity.Cancel });
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void SetFolder()
        {
            // The using declaration disposes the dialog when the method returns; any result other
            // than OK leaves FolderPath unchanged.
            using var browser = new System.Windows.Forms.FolderBrowserDialog();
            var result = browser.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                FolderPath = browser.SelectedPath;
                OnPropertyChanged("FolderPath");
            }
        }

        public void LoadMailType(Action callback)
        {
            try
            {
                // The list is replaced before the fetch, so bindings briefly see it empty; each
                // reply fills the list of its own call. Load errors are shown, and the callback
                // runs only when loading succeeds.
                var list = lstMailType = new List<MailTypeViewModel>();
                ServiceProvider.GetService<MailTypeService>().GetAll(
                    data =>
                    {
                        // The notifications are raised after the items are added, because List<T>
                        // raises no collection-change events of its own.
                        data.ForEach(o => { list.Add(new MailTypeViewModel(o)); });
                        OnPropertyChanged("MailType");
                        OnPropertyChanged("lstMailType");
                        callback();
                    }, ShowMessages
                );
            }catch(Exception ex)
            {
                // Catches exceptions thrown while starting the request; errors the service reports
                // go to ShowMessages instead, and in neither case does the callback run.
                ShowException(ex);
            }
        }
    }
}
