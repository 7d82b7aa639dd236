/*
 * Drives a paged, sorted mail list with one selected mail for a view. Every change of sort, order
 * or page writes the new state into the shared SearchQueryViewModel, sets IsSearching and calls
 * GotoPage. GotoPage's callback rebuilds the list, restores the selection and clears IsSearching.
 * Sort and order choices are saved to the stored LocalPreferences row, and the constructor reads
 * them back and runs the first load. Each DetailMailViewModel receives SaveMail and DeleteMail as
 * callbacks, and these reload the current page once the mail service reports success.
 */
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.ViewModels.Detail;
using Mailroom.ViewModels.MailViews;
using Mailroom.Helpers;
using Mailroom.Language;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Collections.Generic;
using Mailroom.Core.Models.Data.Mail;
using System.Linq;
using Mailroom.Core.Services;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Views.Dialogs;
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Models.Data.User;

namespace Mailroom.ViewModels
{
    public class CommonMailViewModel : BaseViewModel, ICommonMailViewModel
    {
        /// <summary>
        /// Id of the last mail selected. GotoPage reselects the mail with this id when it is on the
        /// reloaded page, so a selection survives saves, deletes and re-sorts.
        /// </summary>
        public Guid lastSelectedId { get; set; }
        /// <summary>
        /// Backing list filled by GotoPage. Mails is a separate copy of it, built once a load
        /// finishes, so clearing this list does not empty the bound one.
        /// </summary>
        private ObservableCollection<DetailMailViewModel> _allMails;
        private ObservableCollection<DetailMailViewModel> _mails;
        public ObservableCollection<DetailMailViewModel> Mails
        {
            get { return _mails; }
            set { _mails = value; }
        }

        /// <summary>
        /// Callback supplied by the owner and invoked with each non-null mail that becomes
        /// selected.
        /// </summary>
        private Action<DetailMailViewModel> _selectedMail;

        private DetailMailViewModel _selected;
        public DetailMailViewModel Selected
        {
            get { return _selected; }
            set
            {
                Set(ref _selected, value);
                // Setting null only hides the detail. A non-null mail is passed to the owner
                // callback, remembered for reselection and has its attachments loaded.
                if (value != null)
                {
                    _selectedMail(value);
                    lastSelectedId = value.Id;
                    if (Selected != null)
                    {
                        Selected.LoadAttaches();
                    }
                }
                OnPropertyChanged("IsDetailVisible");
            }
        }
        public SearchQueryViewModel AdvanceSearchQueryViewModel { get; set; }
        public string SearchResultsCountText { get; set; }

        public Visibility IsDetailVisible
        {
            get
            {
                if (Selected == null)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        private MailOrder _orderMode;
        private MailSort _sortMode;
        private bool _isSearching;

        /// <summary>
        /// Toggling this re-evaluates the five sort commands, which are disabled while a search is
        /// running: the commands the buttons hold are asked again through the command manager.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            set
            {
                _isSearching = value;

                OnPropertyChanged("IsSearching");
                OnPropertyChanged("IsSearchingVisibility");

                Command_SetOrderToReferenceDate.OnCanExecuteChanged();
                Command_SetOrderToInsertionDate.OnCanExecuteChanged();
                Command_SetOrderToUpdateDate.OnCanExecuteChanged();
                Command_SetOrderToReference.OnCanExecuteChanged();
                Command_SetOrderToSubject.OnCanExecuteChanged();
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }
        public Visibility IsSearchingVisibility
        {
            get
            {
                if (IsSearching)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        /// <summary>
        /// True means ascending. Setting either value saves it to the local preferences, returns to
        /// the first page and reloads, even when the value is unchanged.
        /// </summary>
        public bool OrderMode
        {
            get { return _orderMode == MailOrder.Ascending; }
            set
            {
                if (value)
                    _orderMode = MailOrder.Ascending;
                else
                    _orderMode = MailOrder.Descending;

                _localPreferences.MailOrder = (short)_orderMode;
                LocalDatabaseService.Update(_localPreferences);
                AdvanceSearchQueryViewModel.Page = 0;
                AdvanceSearchQueryViewModel.Order = _orderMode;

                IsSearching = true;
                GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
            }
        }

        private string _orderTypeStr;
        public string OrderTypeStr
        {
            get { return _orderTypeStr; }
            set
            {
                _orderTypeStr = value;
                OnPropertyChanged("OrderTypeStr");
            }
        }

        /// <summary>
        /// A new command is built on every get, so the CanExecuteChanged calls in IsSearching reach
        /// a fresh instance; the bound one is asked again when IsSearching requeries the commands.
        /// </summary>
        public RelayCommand Command_SetOrderToReferenceDate
        {
            get
            {
                return new RelayCommand(
                    () => { SortMail(MailSort.ReferenceDate); },
                    () => { return !IsSearching; });
            }
        }
        public RelayCommand Command_SetOrderToInsertionDate
        {
            get
            {
                return new RelayCommand(
                    () => { SortMail(MailSort.InsertionDate); },
                    () => { return !IsSearching; });
            }
        }
        public RelayCommand Command_SetOrderToUpdateDate
        {
            get
            {
                return new RelayCommand(
                    () => { SortMail(MailSort.UpdateDate); },
                    () => { return !IsSearching; });
            }
        }
        public RelayCommand Command_SetOrderToReference
        {
            get
            {
                return new RelayCommand(
                    () => { SortMail(MailSort.Reference); },
                    () => { return !IsSearching; });
            }
        }
        public RelayCommand Command_SetOrderToSubject
        {
            get
            {
                return new RelayCommand(
                    () => { SortMail(MailSort.Subject); },
                    () => { return !IsSearching; });
            }
        }

        public RelayCommand Command_ShowAdvancedSearchMap
        {
            get
            {
                return new RelayCommand(
                    () => { ShowAdvancedSearchMap(); });
            }
        }


        private string _currentFilter { get; set; }
        private Guid? _currentTag { get; set; }
        public short _currentpage { get; set; }
        /// <summary>
        /// A page typed in loads that page when it differs from the shown one; GotoPage adopts the
        /// server's page through _currentpage, without another load.
        /// </summary>
        public short CurrentPage
        {
            get { return _currentpage; }
            set
            {
                if (_currentpage != value)
                {
                    _currentpage = value;
                    AdvanceSearchQueryViewModel.Page = value;
                    IsSearching = true;
                    GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
                }
            }
        }

        public RelayCommand Execute_GotoFirstPage
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        AdvanceSearchQueryViewModel.Page = 0;
                        IsSearching = true;
                        GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
                    },
                    () => { return true; });
            }
        }
        /// <summary>
        /// Previous and next only shift the page number by one, with no bound check here. The page
        /// the server reports back in GotoPage is the one that ends up shown.
        /// </summary>
        public RelayCommand Execute_GotoPreviousPage
        {
            get
            {
                return new RelayCommand(
                    () => { AdvanceSearchQueryViewModel.Page--; IsSearching = true; GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; }); },
                    () => { return true; });
            }
        }
        public RelayCommand Execute_GotoNextPage
        {
            get
            {
                return new RelayCommand(
                    () => { AdvanceSearchQueryViewModel.Page++; IsSearching = true; GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; }); },
                    () => { return true; });
            }
        }
        public RelayCommand Execute_GotoLastPage
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // -1 asks for the last page. The real page number comes back from the
                        // server and is adopted in GotoPage.
                        AdvanceSearchQueryViewModel.Page = -1;
                        IsSearching = true;
                        GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
                    },
                    () => { return true; });
            }
        }

        public mMailType MailType { get; set; }
        /// <summary>
        /// Preferences row read once in the constructor. Sort and order changes are written back
        /// through LocalDatabaseService.Update on this same instance.
        /// </summary>
        public LocalPreferences _localPreferences { get; set; }

        #region constructor
        public CommonMailViewModel(MailService mailService, SearchQueryViewModel advanceSearchQueryViewModel, bool isSearching, Action<DetailMailViewModel> SelectedMail)
        {
            // Assigned to the field rather than the property, so no change notification or command
            // requery happens during construction.
            _isSearching = isSearching;
            AdvanceSearchQueryViewModel = advanceSearchQueryViewModel;

            _mailService = mailService;

            _allMails = new ObservableCollection<DetailMailViewModel>();
            // Copy of the still-empty backing list. It is replaced on every successful load.
            _mails = new ObservableCollection<DetailMailViewModel>(_allMails);

            _selectedMail = SelectedMail;

            // The mail types are requested before the first load because each DetailMailViewModel
            // built in GotoPage receives lstMailType.
            LoadMailType();
            // Expects a LocalPreferences row to exist, since its values are used directly below.
            _localPreferences = LocalDatabaseService.FindFirst<LocalPreferences>();

            // The stored order is placed on the query before SortMail, because SortMail starts the
            // first load with whatever order the query holds.
            _orderMode = (MailOrder)_localPreferences.MailOrder;
            AdvanceSearchQueryViewModel.Order = _orderMode;
            SortMail((MailSort)_localPreferences.MailSort);
        }
        #endregion
        #region uiActions
        public void DownloadAttachTo(Guid id, string filePath)
        {
            AttachService attachService = ServiceProvider.GetService<AttachService>();
            // For a folder F and an id, the path is F\<id>.pdf. An existing file at that path is
            // deleted first, so the download writes a new one.
            string completeFilePath = $"{filePath}\\{id}.pdf";

            if (System.IO.File.Exists(completeFilePath))
                System.IO.File.Delete(completeFilePath);

            attachService.GetAttach(id, data => { AttachStreamHelper.GetStream(data, completeFilePath); });
        }

        public void SetSelectedText(string text)
        {
            // Null or empty text is ignored. Otherwise a mail must be selected.
            if (!string.IsNullOrEmpty(text))
                Selected.SelectedText = text;
        }

        public void SortMail(MailSort sortType)
        {
            _sortMode = sortType;
            // A sort value outside these five cases leaves the previous label in place, but it is
            // still saved and used for the query.
            switch (sortType)
            {
                case MailSort.ReferenceDate:
                    _orderTypeStr = Resources.order_ReferenceDate;
                    break;
                case MailSort.InsertionDate:
                    _orderTypeStr = Resources.order_InsertionDate;
                    break;
                case MailSort.UpdateDate:
                    _orderTypeStr = Resources.order_UpdateDate;
                    break;
                case MailSort.Reference:
                    _orderTypeStr = Resources.order_Reference;
                    break;
                case MailSort.Subject:
                    _orderTypeStr = Resources.order_Subject;
                    break;
            }
            OnPropertyChanged("OrderTypeStr");
            _localPreferences.MailSort = (short)sortType;
            LocalDatabaseService.Update(_localPreferences);
            // A new sort always starts again at the first page.
            AdvanceSearchQueryViewModel.Page = 0;
            AdvanceSearchQueryViewModel.Sort = sortType;

            IsSearching = true;
            GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
        }

        public void GotoPage(mSearchQuery query, Action finishSeach)
        {
            try
            {
                // Only the backing list is cleared here. The bound Mails copy keeps showing the
                // previous page until the callback replaces it.
                _allMails.Clear();
                OnPropertyChanged("Mails");
                // The service call is started from the UI dispatcher. Its results callback adds to
                // the backing list and sets Selected, and both raise UI notifications.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _mailService.GetMails(query, mailList =>
                    {
                        try
                        {
                            // Each mail gets the shared mail type list, with this class's SaveMail
                            // and DeleteMail as its save and delete callbacks.
                            mailList.mails.ForEach(entry => _allMails.Add(new DetailMailViewModel(entry, lstMailType, SaveMail, null, DeleteMail)));
                            _mails = new ObservableCollection<DetailMailViewModel>(_allMails);
                            // An empty page clears the selection, which hides the detail.
                            // Otherwise the previously selected id is looked up, falling back to
                            // the first mail.
                            if (_mails.Count == 0)
                                Selected = null;
                            else
                            {
                                var newSel = _allMails.FirstOrDefault(o => o.Id == lastSelectedId);
                                Selected = newSel ?? _allMails.First();
                            }
                            // Adopts the server's page (for example after -1) without another load.
                            _currentpage = AdvanceSearchQueryViewModel.Page = mailList.actualpage;
                            // With no results the no-count message is shown; with 42 results the
                            // text is "42 <count text>.".
                            SearchResultsCountText = mailList.numberofmails == 0 ? Resources.msg_searchresultsNoCount : string.Format("{0} {1}.", mailList.numberofmails, Resources.msg_searchresultsCount);
                            OnPropertyChanged("Selected");
                            OnPropertyChanged("Mails");
                            OnPropertyChanged("CurrentPage");
                            OnPropertyChanged("SearchResultsCountText");
                            // finishSeach, which clears IsSearching in every call in this class,
                            // is marshalled to the main thread.
                            ForceMainThreadAction(() =>
                            {
                                finishSeach();
                            });
                        }
                        catch (Exception ex)
                        {
                            ShowException(ex);
                        }
                    }, (data) => { ShowMessages(data); }, () => { });
                });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public List<MailTypeViewModel> lstMailType { get; set; }
        private MailTypeViewModel _selMailType;
        public MailTypeViewModel selMailType
        {
            get { return _selMailType; }
            set
            {
                _selMailType = value;
                // The value must not be null. It is also converted to the base entity held in
                // MailType.
                MailType = value.ToBaseEntity();
                OnPropertyChanged("selMailType");
            }
        }
        
        private void LoadMailType()
        {
            try
            {
                // The list is created at once and filled by the service callback. Failures,
                // whether reported to the error callback or thrown, are ignored and leave the list
                // as filled so far.
                lstMailType = new List<MailTypeViewModel>();

                ServiceProvider.GetService<MailTypeService>().GetAll(
               (List<mMailType> data) => { data.ForEach(o => { lstMailType.Add(new MailTypeViewModel(o)); }); },
               (errors) =>
               {
               });
            }
            catch (Exception)
            {

            }
        }
        #endregion

        private MailService _mailService { get; set; }

        #region saveDeleteBlock
        public void SaveMail(mMail m)
        {
            // The editor text of the selected mail is analysed and copied onto m, so m is expected
            // to be the selected mail's entity.
            Selected.RichTextBody.AnalizeText();
            m.Body = Selected.RichTextBody.Body;
            m.BodyFormatted = Selected.RichTextBody.BodyFormatted;

            // After a successful save, the current page is reloaded on the main thread, and
            // lastSelectedId reselects the saved mail if it is still on the page.
            _mailService.Save(m, (mail) =>
            {
                ForceMainThreadAction(() => { GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; }); });
            }, ShowMessages);
        }

        public void DeleteMail(mMail m)
        {
            // Nothing is deleted unless the user confirms. Declining runs an empty action.
            YesNoDialog dlg = new YesNoDialog(Resources.msg_DeleteMailTitle, Resources.msg_DeleteMailTitleMessage, () =>
            {
                _mailService.Delete(m, (mail) =>
                {
                    GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
                }, ShowMessages);
            }, () => { });

            dlg.ShowDialog();
        }

        public void DeleteBatch(List<DetailMailViewModel> mails)
        {
            YesNoDialog dlg = new YesNoDialog(Resources.msg_DeleteMailTitle, Resources.msg_DeleteMailTitleMessage, () =>
            {
                rec_DeleteBatch(0, mails);
            }, () => { });

            dlg.ShowDialog();
        }

        /// <summary>
        /// Deletes one mail at a time. The next delete starts only from the success callback of the
        /// previous one, and the page reloads once after the last. The list must hold at least one
        /// item, since index 0 is read directly. Errors go to ShowMessages, and the chain continues
        /// only from the success callback.
        /// </summary>
        public void rec_DeleteBatch(int i, List<DetailMailViewModel> mails)
        {
            _mailService.Delete(mails[i].ToBaseEntity(), (mail) =>
            {
                if (i == mails.Count - 1)
                    GotoPage(AdvanceSearchQueryViewModel.ToPaginationSearchQuery(), () => { IsSearching = false; });
                else
                    rec_DeleteBatch(i + 1, mails);
            }, ShowMessages);
        }
        #endregion

        #region AdvancedSearch
        void ShowAdvancedSearchMap()
        {
            // Opens a modal map window, fed with a query built from the current search criteria
            // and the loaded mail types.
            Mailroom.Views.Maps.AdvancedSearchMap d = new Views.Maps.AdvancedSearchMap(new ViewModels.Maps.AdvancedSearchMapViewModel(AdvanceSearchQueryViewModel.ToContabQuery(), lstMailType));
            d.ShowDialog();
        }
        #endregion
    }
}
