/*
 * Manages the journal list, shown under mail-type names. It loads the journals from JournalService
 * on construction and lets the user filter, create, save and delete them. LoadMailTypes wraps each
 * record in a JournalViewModel that gets ExecuteSaveJournal and ExecuteDeleteJournal as callbacks,
 * so each detail item routes back here. Every successful save or delete reloads the list.
 * _journaslFull keeps the full list, while Journals holds what the view shows. The Selected setter
 * prompts before leaving a journal with unsaved edits.
 */
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Detail;
using Mailroom.Views;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.ViewModels
{
    public class JournalsViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region Properties

        private JournalService _journalService;

        // SELECTED MAILTYPE -----

        private JournalViewModel _selected;
        /// <summary>
        /// With unsaved edits, the save choice copies the edits into BaseEntity and saves them,
        /// keeping the current selection.
        /// </summary>
        public JournalViewModel Selected
        {
            get => _selected;
            set {
                // The flag is cleared before the prompt, so later assignments such as the
                // reselection after a save do not prompt again. Discarding reverts the edits and
                // stores value through Set directly, skipping this check.
                if (_selected != null && _selected.IsDirty)
                {
                    _selected.IsDirty = false;
                    ShowDirtyWarningAlert(this,
                        () => { _selected.BaseEntity = _selected.ToBaseEntity(); ExecuteSaveJournal(_selected.ToBaseEntity()); },
                        () => { _selected.RevertData(); Set(ref _selected, value); });
                }
                else { Set(ref _selected, value); OnPropertyChanged("Selected"); }
            }
        }

        // MAILTYPE PROPERTIES -----

        public RelayCommand Command_NewMailType { get; private set; }

        private string _mailTypeSearch;
        /// <summary>
        /// A changed text refilters _journaslFull by Designation or Tag name and orders the result
        /// by Tag name. Both sides are uppercased, so case is ignored. Assigning the same text
        /// again only re-announces it. An empty text matches every journal, because every string
        /// contains the empty string.
        /// </summary>
        public string MailTypeSearch
        {
            get => _mailTypeSearch;
            set {
                if (_mailTypeSearch != value)
                {
                    IEnumerable<JournalViewModel> filteredTypes = _journaslFull.Where(q => 
                                q.Designation.ToUpper().Contains(value.ToUpper()) ||
                                q.Tag.Name.ToUpper().Contains(value.ToUpper()));
                    Journals = new ObservableCollection<JournalViewModel>(filteredTypes.OrderBy(q => q.Tag.Name));
                }
                _mailTypeSearch = value;
                OnPropertyChanged("MailTypeSearch");
            }
        }

        /// <summary>
        /// _journaslFull is the full list filled by LoadMailTypes; Journals is the displayed
        /// subset, and its setter announces each new collection.
        /// </summary>
        private IEnumerable<JournalViewModel> _journaslFull;
        private ObservableCollection<JournalViewModel> _journals;
        public ObservableCollection<JournalViewModel> Journals { get => _journals; set { _journals = value; OnPropertyChanged("Journals"); } }

        #endregion Properties

        /// <summary>
        /// The command is created and the service assigned before loading starts, because
        /// LoadMailTypes uses both.
        /// </summary>
        public JournalsViewModel(JournalService journalService)
        {
            Command_NewMailType = new RelayCommand(ExecuteNewMailType, () => true);
            _journalService = journalService;

            LoadMailTypes();
        }

        /// <summary>
        /// Fetches all journals. If any exist, the previous selection is restored by matching
        /// designation, or the first journal is selected when there was none. With no journals, the
        /// full list is emptied and a blank journal is selected. Journals is then rebuilt from the
        /// full list ordered by Tag name, and failures go to ShowMessages.
        /// </summary>
        public void LoadMailTypes()
        {
            _journalService.GetAll((res) => {
                if (res.Any())
                {
                    _journaslFull = res.Select(q => new JournalViewModel(q, _journalService, ExecuteSaveJournal, ExecuteDeleteJournal)).ToList();
                    if (Selected == null) { Selected = _journaslFull.First(); }
                    else { Selected = _journaslFull.First(q => q.Designation == Selected.Designation); }
                }
                else
                {
                    _journaslFull = new List<JournalViewModel>();
                    ExecuteNewMailType();
                }
                
                Journals = new ObservableCollection<JournalViewModel>(_journaslFull.OrderBy(q => q.Tag.Name));

                OnPropertyChanged("Selected");
                OnPropertyChanged("MailTypes");
            }, ShowMessages);
        }

        // COMMANDS ------

        public void ExecuteNewMailType()
        { Selected = new JournalViewModel(new Core.Models.Data.Journal.mJournal(), _journalService, ExecuteSaveJournal, ExecuteDeleteJournal); }

        /// <summary>
        /// Acts only with a selection. The confirmation names the selected designation, and on
        /// confirm the entity j is deleted. A successful delete clears the selection and reloads
        /// the list, so the first journal becomes selected.
        /// </summary>
        public void ExecuteDeleteJournal(Core.Models.Data.Journal.mJournal j)
        {
            if (Selected != null)
            {
                YesNoDialog yesNoDialog = new YesNoDialog(Resources.hint_Journal, Resources.msg_MailTypeEliminationConfirmation + " [ " + Selected.Designation + " ] ?",
                    () => {
                        _journalService.Delete(j,
                            (data) => {
                                Selected = null; // Prevents showing the "dirtyFlag" warning that she uses on the setter of property
                                LoadMailTypes();
                            }, 
                            (messages) => { ShowMessages(messages); });
                        }, null);
                yesNoDialog.ShowDialog();
            }
        }

        /// <summary>
        /// A successful save clears the selection's dirty flag before the reload, so reselecting by
        /// designation does not prompt. Failures are shown as messages.
        /// </summary>
        private void ExecuteSaveJournal(Core.Models.Data.Journal.mJournal j)
        {
            try
            {
                _journalService.Save(j, 
                    (data) => { 
                        if (Selected.IsDirty == true) Selected.IsDirty = false; 
                        LoadMailTypes();
                        }, 
                    (messages) => 
                    { ShowMessages(messages); });
            }
            catch (Exception e) { ShowException(e); }
        }
    }
}
