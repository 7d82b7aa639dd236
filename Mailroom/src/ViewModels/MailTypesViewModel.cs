/*
 * Backs a screen that lists mail types with a search box and one selected item open for editing.
 * The constructor loads journals and SAF-T document classifications into lists that it hands to
 * every item view model, then loads the mail types through the service's callback-based GetAll.
 * Each item also receives this class's save and delete handlers, so those actions come back here,
 * and on success the whole list is reloaded. The full list is kept apart from the displayed
 * collection, which is filtered and sorted by tag name. Leaving an item that has unsaved edits
 * asks the user first.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels.SaftTDocumentClassification;
using Mailroom.Core.LocalModels.Type;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Detail;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels
{
    public class MailTypesViewModel : BaseViewModel
    {
        private MailTypeService _mailTypeService;

        private MailTypeViewModel _selected;

        public MailTypeViewModel Selected
        {
            get { return _selected; }
            set
            {
                // The flag is cleared before the alert is shown, so whichever choice the user
                // makes, the old item no longer counts as dirty.
                if (_selected != null && _selected.IsDirty)
                {   
                    _selected.IsDirty = false;

                    ShowDirtyWarningAlert(this,
                        () =>
                        {
                            // Keeps the edits as the item's new baseline and saves them. The
                            // selection does not change on this path, so the old item stays selected.
                            _selected.BaseEntity = _selected.ToBaseEntity();
                            ExecuteSaveMailType(_selected.ToBaseEntity());
                        },
                        () =>
                        {
                            // On the discard path, the old item's data is reverted before the
                            // selection moves to the requested item.
                            _selected.RevertData();

                            Set(ref _selected, value);
                        });
                }
                else
                {
                    Set(ref _selected, value);

                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        private string _mailTypeSearch;

        public string MailTypeSearch
        {
            get { return _mailTypeSearch; }
            set
            {
                // Filtering runs only when the text changes. The match ignores case by
                // upper-casing both sides and checks Designation or Tag.Name. For example, "inv"
                // becomes "INV" and matches a designation "Invoice" ("INVOICE"). The matches
                // replace MailTypes, sorted by tag name.
                if (_mailTypeSearch != value)
                {
                    var filtered = _mailTypesFull.Where(q =>
                        q.Designation.ToUpper().Contains(value.ToUpper()) ||
                        q.Tag.Name.ToUpper().Contains(value.ToUpper()));

                    MailTypes = new ObservableCollection<MailTypeViewModel>(filtered.OrderBy(q => q.Tag.Name));
                }

                // The text is stored and notified even when it is unchanged.
                _mailTypeSearch = value;

                OnPropertyChanged(nameof(MailTypeSearch));
            }
        }

        /// <summary>
        /// Holds the full, unfiltered list. It starts empty, so a search before the first load
        /// shows an empty list.
        /// </summary>
        private IEnumerable<MailTypeViewModel> _mailTypesFull = new List<MailTypeViewModel>();

        private ObservableCollection<MailTypeViewModel> _mailTypes;

        public ObservableCollection<MailTypeViewModel> MailTypes
        {   
            get => _mailTypes;
            set
            {
                _mailTypes = value;

                OnPropertyChanged(nameof(MailTypes));
            }
        }

        public RelayCommand Command_NewMailType { get; private set; }

        /// <summary>
        /// These lookup lists are passed to every item view model. The service callbacks in the
        /// constructor fill them.
        /// </summary>
        private List<JournalViewModel> lstJournal = new List<JournalViewModel>();
        private List<SaftDocumentClassificationViewModel> lstSaftDocumentClassification = new List<SaftDocumentClassificationViewModel>();

        public MailTypesViewModel(MailTypeService mailTypeService)
        {
            Command_NewMailType = new RelayCommand(ExecuteNewMailType, () => true);

            _mailTypeService = mailTypeService;

            // GetAll takes a success callback that wraps each record, and ShowMessages as the
            // error callback.
            ServiceProvider.GetService<JournalService>().GetAll((List<mJournal> data) =>
            {
                data.ForEach(q => { this.lstJournal.Add(new JournalViewModel(q)); });
            }, ShowMessages);

            ServiceProvider.GetService<SaftTDocumentClassificationService>().GetAll((List<mSaftTDocumentClassification> data) =>
            {
                data.ForEach(q => { this.lstSaftDocumentClassification.Add(new SaftDocumentClassificationViewModel(q)); });
            }, ShowMessages);
            
            LoadMailTypes();
        }

        public void LoadMailTypes()
        {
            _mailTypeService.GetAll(
                (List<mMailType> res) =>
                {
                    // The reload creates new item instances, so an existing selection is matched
                    // again by Designation. For example, if "Invoice" was selected before a save,
                    // the new "Invoice" item is selected after the reload.
                    if (res.Any())
                    {
                        _mailTypesFull = res.Select(
                            q => new MailTypeViewModel(q, this._mailTypeService, lstJournal, lstSaftDocumentClassification, ExecuteSaveMailType, ExecuteDeleteMailType)).ToList();

                        if (Selected == null)
                        {
                            Selected = _mailTypesFull.First();
                        }
                        else
                        {
                            Selected = _mailTypesFull.First(q => q.Designation == Selected.Designation);
                        }
                    }
                    else
                    {
                        _mailTypesFull = new List<MailTypeViewModel>();

                        // When no mail types exist, a blank new item becomes the selection, so the
                        // editor always has something to show.
                        ExecuteNewMailType();
                    }

                    MailTypes = new ObservableCollection<MailTypeViewModel>(_mailTypesFull.OrderBy(q => q.Tag.Name));

                    // A search still typed in filters the reloaded list too; the setter filters
                    // only a changed text, so the field is cleared and the text set again.
                    var search = _mailTypeSearch;
                    // The search text is restored only when it is non-empty.
                    if (!string.IsNullOrEmpty(search))
                    {
                        _mailTypeSearch = null;
                        MailTypeSearch = search;
                    }

                    // Both properties are notified after the list swap, so bound views pick up the
                    // new instances.
                    OnPropertyChanged(nameof(Selected));
                    OnPropertyChanged(nameof(MailTypes));
                },
                ShowMessages);
        }

        public void ExecuteNewMailType()
        {
            // The blank item gets the same lookups and handlers as the loaded items. It is
            // assigned through Selected, so unsaved edits on the current item trigger the prompt
            // first.
            Selected = new MailTypeViewModel(new mMailType(), _mailTypeService, lstJournal, lstSaftDocumentClassification, this.ExecuteSaveMailType, this.ExecuteDeleteMailType);
            Selected.SetStateTo(Core.Helpers.ModelState.New);
        }

        public void ExecuteDeleteMailType(mMailType mt)
        {
            if (Selected != null)
            {
                // The dialog names the selected item's Designation, while the delete acts on the
                // model passed in as mt.
                new YesNoDialog(
                    Resources.hint_MailType,
                    Resources.msg_MailTypeEliminationConfirmation + " [ " + Selected.Designation + " ] ?",
                    () =>
                    {
                        _mailTypeService.Delete(mt,
                            (bool data) =>
                            {
                                // The selection is cleared before the reload, so LoadMailTypes
                                // picks the first item instead of matching the deleted
                                // designation.
                                Selected = null;

                                LoadMailTypes();
                            },
                            (List<ApiErrorMessage> messages) =>
                            {
                                ShowMessages(messages);
                            });
                    }, null).ShowDialog();
            }
        }

        private void ExecuteSaveMailType(mMailType mailType)
        {
            try
            {
                _mailTypeService.Save(mailType,
                    (mMailType data) =>
                    {
                        // A successful save clears the current selection's dirty flag, then the
                        // list is reloaded through ForceMainThreadAction.
                        if (Selected.IsDirty)
                        {
                            Selected.IsDirty = false;
                        }

                        ForceMainThreadAction(() => LoadMailTypes());
                    },
                    (List<ApiErrorMessage> messages) =>
                    {
                        ShowMessages(messages);
                    });
            }
            catch (Exception ex)
            {
                // Exceptions thrown directly by Save are shown here, while errors the service
                // reports go through ShowMessages.
                ShowException(ex);
            }
        }
    }
}
