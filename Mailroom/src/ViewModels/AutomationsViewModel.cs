/*
 * Lists the saved automation jobs and links the list to an AutomationViewModel detail. Selecting a
 * job opens it for editing, and the new command opens an empty one. Each detail is handed LoadJobs
 * so it can refresh the list after a change. Removing deletes the job from the service and stops
 * its folder watcher before asking about its log files.
 */
using Mailroom.Core.LocalModels.Automation;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.Services;
using Mailroom.ViewModels.Detail;
using Mailroom.Views.Dialogs;
using System.Collections.ObjectModel;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// The automation page: the saved folder-watch jobs, with new, edit and remove.
    /// </summary>
    public class AutomationsViewModel : BaseViewModel
    {
        private readonly AutomationService _service;
        private AutomationJob _selected;
        private AutomationViewModel _detail;

        public ObservableCollection<AutomationJob> Jobs { get; } = new ObservableCollection<AutomationJob>();

        public AutomationJob Selected
        {
            get { return _selected; }
            set
            {
                Set(ref _selected, value);
                // The remove button's state is pushed at once instead of waiting for WPF's next
                // requery.
                Command_Remove.OnCanExecuteChanged();
                // Selecting null keeps the last detail open; only Remove clears it.
                if (value != null) Detail = new AutomationViewModel(value, _service, LoadJobs);
            }
        }

        public AutomationViewModel Detail
        {
            get { return _detail; }
            set { Set(ref _detail, value); }
        }

        public RelayCommand Command_New { get; }
        public RelayCommand Command_Remove { get; }

        public AutomationsViewModel(AutomationService service)
        {
            _service = service;
            Command_New = new RelayCommand(() => Detail = new AutomationViewModel(_service, LoadJobs));
            Command_Remove = new RelayCommand(Remove, () => Selected != null);
            LoadJobs();
        }

        private void LoadJobs()
        {
            // Runs on the UI thread, so a call from a detail on another thread still changes the
            // bound collection safely for the view.
            ForceMainThreadAction(() =>
            {
                Jobs.Clear();
                _service.GetJobs().ForEach(Jobs.Add);
                Command_Remove.OnCanExecuteChanged();
            });
        }

        /// <summary>
        /// Removes the selected job and stops its watcher; the user chooses whether its history
        /// (the log files in the folder) goes too.
        /// </summary>
        private void Remove()
        {
            // Captured so the dialog's callback deletes this job's logs even though Selected
            // changes when the list reloads.
            var job = Selected;
            _service.RemoveJob(job);
            LocalFolderWatchManagerService.Stop(job.Id);
            // The job is removed and its watcher stopped whatever the user answers; the Yes action
            // only deletes the log files.
            new YesNoDialog(Resources.msg_AutomaticJobDeleteHistoryTitle, Resources.msg_AutomaticJobDeleteHistoryMessage,
                () => new LocalFolderWatchService(job, ShowMessages).DeleteLogFiles()).ShowDialog();
            Detail = null;
            LoadJobs();
        }
    }
}
