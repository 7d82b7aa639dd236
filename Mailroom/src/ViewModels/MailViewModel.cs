/*
 * Drives the mail screen: it holds the navigation choice (inbox, department, organization or
 * archive folder), the filter selections and the search text, and turns each into a query for the
 * shared list view model. Navigation, filter and search handlers follow one path: write fields
 * into the shared SearchQueryViewModel (some call Reset first), set IsSearching, call GotoPage
 * with a query built from it, and clear IsSearching in the completion callback. Setting
 * IsSearching re-evaluates the search, new-mail and delete commands. The constructor must build
 * the list view model and both layout pages before ViewType is assigned, and it starts
 * asynchronous loads of the lookup lists.
 */
using AutoMapper;
using MaterialDesignExtensions.Model;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Models.Data.Mail;
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.ViewModels.Controls;
using Mailroom.ViewModels.Detail;
using Mailroom.ViewModels.MailViews;
using Mailroom.Views;
using Mailroom.Views.Dialogs;
using Mailroom.Views.MailViews;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Mailroom.Core.Models.Data.Tag;
using System.Collections.ObjectModel;

using Mailroom.Language;
using MaterialDesignThemes.Wpf;
using Mailroom.Core.Models.System;

namespace Mailroom.ViewModels
{
    public class MailViewModel : BaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Records which kind of navigation choice ran last; only Main, Dep, Org and Archive have a
        /// branch in the HandleSelected overloads and in the delete refresh.
        /// </summary>
        public enum SelectedType
        {
            Main,
            MailType,
            Dep,
            Org,
            Journal,
            Archive
        }

        /// <summary>
        /// The mail service is injected through the constructor; the other four services are
        /// resolved from ServiceProvider there.
        /// </summary>
        private MailService _mailService;
        private DepartmentService _departmentService;
        private OrganizationService _organizationService;
        private MailTypeService _mailtypeService;
        private JournalService _journalService;
        /// <summary>
        /// Set by the callback handed to CommonMailViewModel whenever its selection changes; delete
        /// reads it, while duplicate reads mailViewModel.Selected instead.
        /// </summary>
        private DetailMailViewModel _selectedMail;
        private MailViewModel _selected;
        public MailViewModel Selected
        {
            get => _selected;
            set => Set(ref _selected, value, nameof(MailViewModel.Selected));
        }

        /// <summary>
        /// Swapped by the ViewType setter between the two pages built in the constructor.
        /// </summary>
        private Page _viewPage;
        public Page ViewPage
        {
            get => _viewPage;
            set => _viewPage = value;
        }

        public RelayCommand Command_ExecuteImportEmail { get; private set; }
        public RelayCommand Command_ExecuteImportFolder { get; private set; }
        public RelayCommand Command_NewMail { get; private set; }
        public RelayCommand Command_DuplicateMail { get; private set; }
        public RelayCommand Command_DeleteMail { get; private set; }

        /// <summary>
        /// Both layout pages are built on this one instance, so they show the same list and
        /// selection; every reload in this class goes through its GotoPage.
        /// </summary>
        private ICommonMailViewModel mailViewModel;

        private Page _verticalViewPage;
        private Page _horizontalViewPage;

        private Guid droped = Guid.Empty;
        public Guid Droped
        {
            get => droped;
            set => droped = value;
        }

        /// <summary>
        /// The layout choice is persisted through the mail service on each set and read back in the
        /// constructor, so the setter needs both pages to exist before its first use.
        /// </summary>
        private bool _viewType;
        public bool ViewType
        {
            get => _viewType;
            set
            {
                _viewType = value;

                // The flag picks the page: true the horizontal one, false the vertical one.
                _viewPage = _viewType ? _horizontalViewPage : _verticalViewPage;
                _mailService.SetMailView(_viewType);

                OnPropertyChanged(nameof(ViewType));
                OnPropertyChanged(nameof(ViewPage));
            }
        }

        /// <summary>
        /// Each change refilters the department and organization lists at once; the property itself
        /// raises no change notification.
        /// </summary>
        private string categorySearch;
        public string CategorySearch
        {
            get => categorySearch;
            set
            {
                categorySearch = value;
                FilterMenuItems();
            }
        }

        private string _mailSearch;
        public string MailSearch
        {
            get => _mailSearch;
            set
            {
                // The equality check stops a binding that writes back the same text from starting
                // another search.
                if (_mailSearch == value)
                    return;

                _mailSearch = value;
                SimpleSearch(_mailSearch);
            }
        }

        /// <summary>
        /// Lookup lists bound to the filter boxes; each is replaced by a new list once its
        /// asynchronous load finishes.
        /// </summary>
        public List<JournalViewModel> listJournals { get; set; }
        public List<MailTypeViewModel> listMailTypes { get; set; }
        public List<DepartmentViewModel> listDepartments { get; set; }
        public List<OrganizationViewModel> listOrganizations { get; set; }
        /// <summary>
        /// Full sorted department and organization lists; FilterMenuItems derives listDepartments
        /// and listOrganizations from them.
        /// </summary>
        private List<DepartmentViewModel> _allDepartments = new List<DepartmentViewModel>();
        private List<OrganizationViewModel> _allOrganizations = new List<OrganizationViewModel>();
        public List<string> listYears { get; set; }
        public List<string> listMonths { get; set; }
        /// <summary>
        /// The selected filter values are auto-properties, so whoever sets them raises the
        /// notification by hand; HandleFilter copies them into the query.
        /// </summary>
        public string SelectedYear { get; set; }
        public string SelectedMonth { get; set; }
        public JournalViewModel SelectedJournal { get; set; }
        public MailTypeViewModel SelectedMailType { get; set; }
        public DepartmentViewModel SelectedDepartment { get; set; }
        public OrganizationViewModel SelectedOrganization { get; set; }

        /// <summary>
        /// Each clear command nulls one filter selection and notifies, since the auto-property
        /// raises nothing itself.
        /// </summary>
        public RelayCommand Command_ClearYear { get; private set; }
        public RelayCommand Command_ClearMonth { get; private set; }
        public RelayCommand Command_ClearJournal { get; private set; }
        public RelayCommand Command_ClearMailType { get; private set; }
        public RelayCommand Command_ClearDepartment { get; private set; }
        public RelayCommand Command_ClearOrganization { get; private set; }

        public RelayCommand Command_FilterData { get; private set; }


        private bool _isSearching;
        public bool IsSearching
        {
            get => _isSearching;
            set
            {
                _isSearching = value;

                OnPropertyChanged(nameof(IsSearching));
                OnPropertyChanged(nameof(IconSearch));

                // The search, new-mail and delete commands can run only while no search is
                // running, so each change of the flag re-evaluates them; duplicate and the imports
                // stay enabled.
                Command_ExecuteAdvanceSearch.OnCanExecuteChanged();
                Command_NewMail.OnCanExecuteChanged();
                Command_DeleteMail.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Derived from IsSearching and notified from its setter, e.g. false gives "Search" and
        /// true gives "CloudSearch".
        /// </summary>
        public string IconSearch
        {
            get
            {
                if (!IsSearching)
                    return "Search";
                return "CloudSearch";
            }
        }


        /// <summary>
        /// Shared with CommonMailViewModel through its constructor; each handler writes its fields
        /// here and then builds a query from them.
        /// </summary>
        public SearchQueryViewModel AdvanceSearchQueryViewModel { get; set; }

        public RelayCommand Command_ExecuteAdvanceSearch { get; private set; }
        public RelayCommand Command_ExecuteClearFilters { get; private set; }


        private BaseNavigationItem _selectedMain;
        public BaseNavigationItem SelectedMain
        {
            get => _selectedMain;
            set
            {
                // Clearing every navigation choice first means only one of inbox, department and
                // organization is selected at a time.
                resetSelected();
                Set(ref _selectedMain, value, nameof(MailViewModel.SelectedMain));
                // A null value only clears the choice and runs no query.
                if (value != null)
                    HandleSelected(_selectedMain, SelectedType.Main);
            }
        }

        /// <summary>
        /// Writes the backing fields, not the properties, so clearing does not re-enter
        /// HandleSelected; year, month and journal are only re-announced, not cleared, and any
        /// exception from a notification handler is swallowed.
        /// </summary>
        void resetSelected()
        {
            try
            {
                _selectedMain = null;
                _selectedMailType = null;
                _selectedDep = Guid.Empty;
                _selectedOrg = Guid.Empty;

                OnPropertyChanged(nameof(SelectedMain));
                OnPropertyChanged(nameof(SelectedYear));
                OnPropertyChanged(nameof(SelectedMonth));
                OnPropertyChanged(nameof(SelectedMailType));
                OnPropertyChanged("SelectedDep");
                OnPropertyChanged("SelectedOrg");
                OnPropertyChanged(nameof(SelectedJournal));
            }
            catch {

            }
        }

        /// <summary>
        /// Guid.Empty stands for no department or organization chosen.
        /// </summary>
        private Guid _selectedDep = Guid.Empty;
        private Guid _selectedOrg = Guid.Empty;

        /// <summary>
        /// The tag id of the department chosen in the category page; the mails are filtered by it.
        /// </summary>
        public Guid SelectedDep
        {
            get => _selectedDep;
            set
            {
                resetSelected();
                Set(ref _selectedDep, value, nameof(MailViewModel.SelectedDep));
                // Guid.Empty means the choice was cleared, so no query runs.
                if (value != Guid.Empty)
                    HandleSelected(_selectedDep, SelectedType.Dep);
            }
        }

        /// <summary>
        /// The tag id of the organization chosen in the category page; the mails are filtered by it.
        /// </summary>
        public Guid SelectedOrg
        {
            get => _selectedOrg;
            set
            {
                resetSelected();
                Set(ref _selectedOrg, value, nameof(MailViewModel.SelectedOrg));
                if (value != Guid.Empty)
                    HandleSelected(_selectedOrg, SelectedType.Org);
            }
        }

        /// <summary>
        /// Maps each main navigation item to its tag id; the inbox maps to Guid.Empty.
        /// </summary>
        private Dictionary<BaseNavigationItem, Guid> _navigationItemTag;
        private Dictionary<Guid, Guid> _navigationItemIdTag;
        private List<string> _navigationItemsDepFull;
        private ObservableCollection<ArchiveTreeStructureViewModel> _navigationItemsDep;
        public ObservableCollection<ArchiveTreeStructureViewModel> NavigationItemsDep { get => _navigationItemsDep; }
        private List<string> _navigationItemsOrgFull;
        private ObservableCollection<ArchiveTreeStructureViewModel> _navigationItemsOrg;
        public ObservableCollection<ArchiveTreeStructureViewModel> NavigationItemsOrg { get => _navigationItemsOrg; }
        /// <summary>
        /// LoadMenuItems fills this with the single inbox item, preselected.
        /// </summary>
        private List<BaseNavigationItem> _navigationItemsMain;
        public List<BaseNavigationItem> NavigationItemsMain { get => _navigationItemsMain; }

        private List<string> _navigationItemsMailTypeFull;
        private List<BaseNavigationItem> _navigationItemsMailType;
        public List<BaseNavigationItem> NavigationItemsMailType { get => _navigationItemsMailType; }

        private BaseNavigationItem _selectedMailType;

        private List<string> _navigationItemsJournalFull;
        private ObservableCollection<ArchiveTreeStructureViewModel> _navigationItemsJournal;
        public ObservableCollection<ArchiveTreeStructureViewModel> NavigationItemsJournal { get => _navigationItemsJournal; }
        /// <summary>
        /// Filled by LoadMailType, which starts from a new empty list on each call, so clearing
        /// filters reloads it without duplicates.
        /// </summary>
        public List<MailTypeViewModel> lstMailType { get; set; }

        public MailViewModel(MailService mailService)
        {
            AdvanceSearchQueryViewModel = new SearchQueryViewModel();

            Command_ExecuteAdvanceSearch = new RelayCommand(ExecuteAdvanceSearch, () => !IsSearching);
            Command_ExecuteClearFilters = new RelayCommand(ExecuteClearFilters, () => !IsSearching);

            _mailService = mailService;

            // IsSearching is a bool, so the list view model receives its value at this moment; the
            // callback keeps the selected mail for delete.
            mailViewModel = new CommonMailViewModel(_mailService, AdvanceSearchQueryViewModel, IsSearching, (selmail) =>
            {
                _selectedMail = selmail;
            });

            // Both pages must exist before ViewType is assigned, because its setter picks one of
            // them.
            _verticalViewPage = new VerticalMailPage(mailViewModel);
            _horizontalViewPage = new HorizontalMailPage(mailViewModel);

            ViewType = _mailService.GetMailView();

            OnPropertyChanged(nameof(ViewType));
            OnPropertyChanged(nameof(ViewPage));

            // Resolved after the pages, so nothing above may touch these services.
            _departmentService = ServiceProvider.GetService<DepartmentService>();
            _organizationService = ServiceProvider.GetService<OrganizationService>();
            _mailtypeService = ServiceProvider.GetService<MailTypeService>();
            _journalService = ServiceProvider.GetService<JournalService>();


            Command_NewMail = new RelayCommand(ExecuteNewMail, () => !IsSearching);
            // Duplicate and the imports are always enabled; duplicate checks for a selected mail
            // itself.
            Command_DuplicateMail = new RelayCommand(ExecuteDuplicateMail, () => true);
            Command_DeleteMail = new RelayCommand(ExecuteDeleteMail, () => !IsSearching);

            Command_ExecuteImportFolder = new RelayCommand(ExecuteImportFolder, () => true);
            Command_ExecuteImportEmail = new RelayCommand(ExecuteImportEmail, () => true);

            Command_ClearYear = new RelayCommand(() =>
            {
                SelectedYear = null;
                OnPropertyChanged(nameof(SelectedYear));
            }, () => true);

            Command_ClearMonth = new RelayCommand(() =>
            {
                SelectedMonth = null;
                OnPropertyChanged(nameof(SelectedMonth));
            }, () => true);

            Command_ClearJournal = new RelayCommand(() =>
            {
                SelectedJournal = null;
                OnPropertyChanged(nameof(SelectedJournal));
            }, () => true);

            Command_ClearMailType = new RelayCommand(() =>
            {
                SelectedMailType = null;
                OnPropertyChanged(nameof(SelectedMailType));
            }, () => true);

            Command_ClearDepartment = new RelayCommand(() =>
            {
                SelectedDepartment = null;
                OnPropertyChanged(nameof(SelectedDepartment));
            }, () => true);

            Command_ClearOrganization = new RelayCommand(() =>
            {
                SelectedOrganization = null;
                OnPropertyChanged(nameof(SelectedOrganization));
            }, () => true);

            // Applies the six filter selections only when this command runs, not when a selection
            // changes.
            Command_FilterData = new RelayCommand(HandleFilter, () => true);

            // Both calls only start asynchronous loads; the lists fill later in their callbacks.
            LoadMenuItems();
            LoadMailType();

        }

        /// <summary>
        /// The mail types are added in the service callback and announced from there, without being
        /// handed to the UI thread as LoadMenuItems does.
        /// </summary>
        private void LoadMailType()
        {
            try
            {
                lstMailType = new List<MailTypeViewModel>();
                var mailTypeService = ServiceProvider.GetService<MailTypeService>();
                mailTypeService.GetAll((data) =>
                {
                    data.ForEach(
                        o =>
                        {
                            lstMailType.Add(new MailTypeViewModel(o));
                        }
                        );
                    OnPropertyChanged("MailType");
                    OnPropertyChanged(nameof(lstMailType));

                }, ShowMessages);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }

        /// <summary>
        /// Builds the main navigation and starts one load each for organizations, departments, mail
        /// types, journals and years; the month list is built locally.
        /// </summary>
        private void LoadMenuItems()
        {
            _navigationItemsMain = new List<BaseNavigationItem>();
            _navigationItemTag = new Dictionary<BaseNavigationItem, Guid>();

            var mainInbox = new FirstLevelNavigationItem()
            {
                Label = "Inbox",
                Icon = PackIconKind.FileDocument,
                IsSelected = true
            };

            // Guid.Empty marks the inbox as carrying no tag.
            _navigationItemTag.Add(mainInbox, Guid.Empty);
            _navigationItemsMain.Add(mainInbox);



            // Each list is filled in a callback after the category page has bound it, so it is then
            // handed on as a new list on the UI thread: a binding reads only another list again.
            // Departments and organizations are kept whole and shown through the category search.
            listOrganizations = new List<OrganizationViewModel>();
            _organizationService.GetAll((data) =>
            {
                // Sorted by designation before being kept whole, so the filtered lists keep
                // alphabetical order.
                foreach (var organization in data.OrderBy(q => q.Designation))
                {
                    _allOrganizations.Add(new OrganizationViewModel(organization, _organizationService, null, null));
                }
                ForceMainThreadAction(FilterMenuItems);
            }, ShowMessages);

            listDepartments = new List<DepartmentViewModel>();
            _departmentService.GetAll((data) =>
            {
                foreach (var dep in data.OrderBy(q => q.Designation))
                {
                    _allDepartments.Add(new DepartmentViewModel(dep, _departmentService, null, null));
                }
                ForceMainThreadAction(FilterMenuItems);
            }, ShowMessages);

            listMailTypes = new List<MailTypeViewModel>();
            // Mail types and journals keep the order the service returns.
            _mailtypeService.GetAll((data) =>
            {
                data.ForEach((q) =>
                {
                    listMailTypes.Add(new MailTypeViewModel(q));
                });
                ForceMainThreadAction(() => { listMailTypes = listMailTypes.ToList(); OnPropertyChanged(nameof(listMailTypes)); });
            }, ShowMessages);

            listJournals = new List<JournalViewModel>();
            _journalService.GetAll((data) =>
            {
                data.ForEach((q) =>
                {
                    listJournals.Add(new JournalViewModel(q));
                });
                ForceMainThreadAction(() => { listJournals = listJournals.ToList(); OnPropertyChanged(nameof(listJournals)); });
            }, ShowMessages);
            listYears = new List<string>();
            // The years come from the mail service as strings and go into the query unchanged when
            // filtering.
            _mailService.GetAvailableYears((data) =>
            {
                data.ForEach((q) =>
                {
                    listYears.Add(q);
                });
                ForceMainThreadAction(() => { listYears = listYears.ToList(); OnPropertyChanged(nameof(listYears)); });
            }, ShowMessages);

            // Each entry is a two-digit month number, " - " and the localized name, e.g. "03 - "
            // followed by March; HandleFilter passes the whole string to the query.
            listMonths = new List<string>()
            {
                "01 - " + Resources.Month_January,
                "02 - " + Resources.Month_February,
                "03 - " + Resources.Month_March,
                "04 - " + Resources.Month_April,
                "05 - " + Resources.Month_May,
                "06 - " + Resources.Month_June,
                "07 - " + Resources.Month_July,
                "08 - " + Resources.Month_August,
                "09 - " + Resources.Month_September,
                "10 - " + Resources.Month_October,
                "11 - " + Resources.Month_November,
                "12 - " + Resources.Month_December,
            };

            OnPropertyChanged(nameof(NavigationItemsMain));
        }

        /// <summary>
        /// The import callback gets a bool; only true reloads the list with an empty search, and
        /// false leaves it as it is.
        /// </summary>
        private void ExecuteImportEmail()
        {
            try
            {
                _mailService.GetEmails((result) =>
                {
                    if (result)
                    {
                        IsSearching = true;
                        mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToEmptySearch(), () =>
                        {
                            IsSearching = false;
                        });
                    }
                }, ShowMessages);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ExecuteImportFolder()
        {
            try
            {
                // A Windows Forms folder browser; anything but OK leaves the method without
                // importing.
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The import dialog gets the chosen path and a callback that reloads the list
                    // with an empty search; ShowDialog blocks until it closes.
                    new ImportFolderPage(new ImportFolderViewModel(dialog.SelectedPath, () =>
                    {
                        IsSearching = true;
                        mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToEmptySearch(), () =>
                        {
                            IsSearching = false;
                        });
                    })).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ExecuteNewMail()
        {
            try
            {
                // The detail dialog calls back with the new mail's id; after the reload that mail
                // is selected if it is on the loaded page, otherwise FirstOrDefault gives null and
                // the selection is cleared.
                new SingleMail(new DetailMailViewModel(newMailId =>
                {
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToEmptySearch(), () =>
                    {
                        IsSearching = false;
                        mailViewModel.Selected = mailViewModel.Mails.FirstOrDefault(q => q.Id == newMailId);
                    });
                })).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        private void ExecuteDuplicateMail()
        {
            // Duplicating needs a template, so with no selected mail a warning is shown and no
            // dialog opens.
            if (mailViewModel.Selected == null)
            {
                ShowMessage(new ApiErrorMessage()
                {
                    errorSeverity = ApiResultErrorSeverity.Warning,
                    errorMessage = Resources.msg_NoTemplateTarget
                });
                return;
            }

            try
            {
                // The selected mail is passed as the template; the callback reloads and selects
                // the copy by id, as a new mail does.
                new SingleMail(new DetailMailViewModel(mailViewModel.Selected, newMailId =>
                {
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToEmptySearch(), () =>
                    {
                        IsSearching = false;
                        mailViewModel.Selected = mailViewModel.Mails.FirstOrDefault(q => q.Id == newMailId);
                    });
                })).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void ExecuteDeleteMail()
        {
            try
            {
                // With nothing selected the method returns before the confirmation dialog.
                if (_selectedMail == null) return;
                // The confirmation text ends with the mail's subject in brackets; the delete runs
                // only from the yes callback.
                new YesNoDialog(Resources.lbl_Mail, Resources.msg_MailtEliminationConfirmation + " [ " + _selectedMail.Subject + " ] ?, ", () =>
                {
                    // A new MailService is created for this one delete and disposed when the using
                    // statement ends.
                    using (var client = new MailService())
                        client.Delete(_selectedMail.Id, (sucess) =>
                        {

                            // The list is refreshed by replaying the last navigation choice (a
                            // filter does not change it); a folder's id stays the query's
                            // ArchiveId until the next Reset.
                            switch (_lastSelectedtype)
                            {
                                case SelectedType.Main:
                                    HandleSelected(_selectedMain, _lastSelectedtype);
                                    break;

                                case SelectedType.Dep:
                                    HandleSelected(_selectedDep, _lastSelectedtype);
                                    break;

                                case SelectedType.Org:
                                    HandleSelected(_selectedOrg, _lastSelectedtype);
                                    break;

                                case SelectedType.Archive:
                                    HandleSelected(AdvanceSearchQueryViewModel.ArchiveId, _lastSelectedtype);
                                    break;
                            }
                        }, (messages) =>
                        {
                            ShowMessages(messages);
                        });
                }, null).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Shows the departments and organizations whose designation holds the category search
        /// text, ignoring case; an empty text shows them all.
        /// </summary>
        private void FilterMenuItems()
        {
            // A null designation counts as empty, so it matches only an empty search; e.g. "ar"
            // matches "Harbour" and "ARCHIVE" but not "Port".
            Func<string, bool> matches = designation => string.IsNullOrEmpty(categorySearch) || (designation ?? string.Empty).Contains(categorySearch, StringComparison.OrdinalIgnoreCase);
            // New lists are built on each call, so the bindings see new references and refresh.
            listDepartments = _allDepartments.Where(q => matches(q.Designation)).ToList();
            listOrganizations = _allOrganizations.Where(q => matches(q.Designation)).ToList();
            OnPropertyChanged(nameof(listDepartments));
            OnPropertyChanged(nameof(listOrganizations));
        }

        /// <summary>
        /// Set by both HandleSelected overloads and read by the delete refresh; HandleFilter leaves
        /// it unchanged.
        /// </summary>
        SelectedType _lastSelectedtype = SelectedType.Main;

        private void HandleFilter()
        {

            // Reset runs before the six filter selections are copied, so the query holds only what
            // is selected in the filter boxes.
            AdvanceSearchQueryViewModel.Reset();

            AdvanceSearchQueryViewModel.Year = SelectedYear;
            AdvanceSearchQueryViewModel.Month = SelectedMonth;
            AdvanceSearchQueryViewModel.Journal = SelectedJournal;
            AdvanceSearchQueryViewModel.Type = SelectedMailType;

            AdvanceSearchQueryViewModel.Department = SelectedDepartment;
            AdvanceSearchQueryViewModel.Organization = SelectedOrganization;
            IsSearching = true;

            // The filter boxes keep their values, so running the command again repeats the same
            // query.
            mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToContabQuery(), () =>
            {
                IsSearching = false;
            });
        }

        /// <summary>
        /// For Main, every filter selection and the tag are cleared and page 0 of the simple query
        /// is loaded; other types only reset the query and record the type.
        /// </summary>
        private void HandleSelected(BaseNavigationItem item, SelectedType type)
        {
            AdvanceSearchQueryViewModel.Reset();

            _lastSelectedtype = type;
            switch (type)
            {
                case SelectedType.Main:


                    SelectedYear = null;
                    OnPropertyChanged(nameof(SelectedYear));
                    SelectedMonth = null;
                    OnPropertyChanged(nameof(SelectedMonth));
                    SelectedJournal = null;
                    OnPropertyChanged(nameof(SelectedJournal));
                    SelectedMailType = null;
                    OnPropertyChanged(nameof(SelectedMailType));
                    SelectedDepartment = null;
                    OnPropertyChanged(nameof(SelectedDepartment));
                    SelectedOrganization = null;
                    OnPropertyChanged(nameof(SelectedOrganization));

                    AdvanceSearchQueryViewModel.TagId = null;
                    AdvanceSearchQueryViewModel.Page = 0;
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                    {
                        IsSearching = false;
                    });
                    break;
            }
        }

        /// <summary>
        /// Dep and Org differ only in the recorded type: each sets TagId and loads page 0; Archive
        /// sets ArchiveId instead.
        /// </summary>
        public void HandleSelected(Guid item, SelectedType type)
        {
            AdvanceSearchQueryViewModel.Reset();
            _lastSelectedtype = type;
            switch (type)
            {
                case SelectedType.Dep:
                    AdvanceSearchQueryViewModel.TagId = item;
                    AdvanceSearchQueryViewModel.Page = 0;
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                    {
                        IsSearching = false;
                    });
                    break;

                case SelectedType.Org:
                    AdvanceSearchQueryViewModel.TagId = item;
                    AdvanceSearchQueryViewModel.Page = 0;
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                    {
                        IsSearching = false;
                    });
                    break;

                case SelectedType.Archive:
                    // A folder choice clears the other choices, as a department or organization does.
                    resetSelected();
                    AdvanceSearchQueryViewModel.ArchiveId = item;
                    AdvanceSearchQueryViewModel.Page = 0;
                    IsSearching = true;
                    mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                    {
                        IsSearching = false;
                    });
                    break;
            }
        }

        /// <summary>
        /// No Reset here: the query keeps whatever the advanced search form wrote into it, and only
        /// the page goes back to 0.
        /// </summary>
        private void ExecuteAdvanceSearch()
        {
            IsSearching = true;
            AdvanceSearchQueryViewModel.Page = 0;

            mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToAdvanceSearchQuery(), () =>
            {
                IsSearching = false;
            });
        }

        /// <summary>
        /// Resets the query, reloads the mail types and runs the advanced search again on the
        /// cleared query.
        /// </summary>
        private void ExecuteClearFilters()
        {
            AdvanceSearchQueryViewModel.Reset();
            LoadMailType();
            ExecuteAdvanceSearch();
        }

        /// <summary>
        /// The id of the newest simple search; each keystroke's search compares its own id against
        /// it when it finishes.
        /// </summary>
        private Guid simpleSearchId = Guid.Empty;

        private void SimpleSearch(string strToSearch)
        {
            // E.g. typing "a" then "ab" starts two searches; the second id overwrites this field,
            // so the "a" search finishing first leaves IsSearching true until "ab" finishes.
            var currentSearchId = Guid.NewGuid();
            simpleSearchId = currentSearchId;
            // Only the text and page are set, so the search runs within the navigation and filter
            // fields already in the query.
            AdvanceSearchQueryViewModel.Query = strToSearch;
            AdvanceSearchQueryViewModel.Page = 0;
            IsSearching = true;

            mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToContabQuery(), () =>
            {
                // Only the latest keystroke's search may clear the busy flag; an older search
                // finishing leaves IsSearching as it is.
                if (currentSearchId == simpleSearchId) IsSearching = false;
            });
        }

        /// <summary>
        /// Marks the mail with the archive entity as a tag of the ArchiveEntity collection; on
        /// success the list reloads with the current query, page unchanged.
        /// </summary>
        internal void SetMailToArchiveEntity(Guid mailId, Guid archiveEntityId)
        {
            _mailService.SetTags(mailId, new List<mTagsActions>()
            {
                new mTagsActions()
                {
                    mailtagcollectiontype = mMailTagCollectionType.ArchiveEntity,
                    tagid = archiveEntityId,
                    action = TagAction.Mark
                }
            }, (res) =>
            {
                mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                {
                    IsSearching = false;
                });
            }, ShowMessages);
        }

        /// <summary>
        /// Links the mail to the archive folder through the archive structure service, then reloads
        /// the list the same way as SetMailToArchiveEntity.
        /// </summary>
        internal void SetMailToArchivePath(Guid mailId, Guid archiveId)
        {
            ServiceProvider.GetService<EntityArchiveStructureService>().SetMailToArchivePath(mailId, archiveId, (res) =>
            {
                mailViewModel.GotoPage(AdvanceSearchQueryViewModel.ToSimpleQuery(), () =>
                {
                    IsSearching = false;
                });
            }, ShowMessages);
        }
    }
}
