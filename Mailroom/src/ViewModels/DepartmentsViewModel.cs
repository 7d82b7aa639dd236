/*
 * Manages the department list on a page: it loads departments from DepartmentService, filters them
 * by a search text, and creates, saves and deletes them. LoadDepartments wraps each record in a
 * DepartmentViewModel that receives ExecuteSaveDepartment and ExecuteDeleteDepartment as
 * callbacks, so each detail item calls back here. Every successful save or delete reloads the
 * whole list. DepartmentsToSearch keeps the full loaded list, while Departments holds what is
 * displayed. The Selected setter guards unsaved edits by asking whether to save or discard before
 * the selection moves.
 */
using Mailroom.Contracts.ViewModels;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Detail;
using Mailroom.Views;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Mailroom.ViewModels
{
    public class DepartmentsViewModel : BaseViewModel, INavigationAware
    {
        #region Properties

        private DepartmentService _departmentService;

        private DepartmentViewModel _selected;
        public DepartmentViewModel Selected
        {
            get => _selected;
            set {
                // The dirty flag is cleared before the prompt, so a later assignment does not
                // prompt again for the same edits, such as the reselection LoadDepartments does
                // after a save.
                if (_selected != null && _selected.IsDirty)
                {
                    _selected.IsDirty = false;
                    // Choosing save copies the edits into BaseEntity and saves them, and the
                    // current department stays selected because value is never applied. Choosing
                    // discard reverts the edits and then assigns value again.
                    ShowDirtyWarningAlert(this, () => {
                        _selected.BaseEntity = _selected.ToBaseEntity();
                        ExecuteSaveDepartment(_selected.ToBaseEntity());
                    }, () => {
                        _selected.RevertData();
                        // Reverting maps the designation back, which marks it dirty again; the
                        // selection then moves through this setter, loading the users.
                        _selected.IsDirty = false;
                        Selected = value;
                    });
                }
                else
                {
                    // With no unsaved edits the value is stored and, for a department that already
                    // exists, its users are loaded. A null selection or a department in the New
                    // state loads nothing.
                    Set(ref _selected, value);
                    if (value != null)
                    {
                        if (Selected.ModelState != Core.Helpers.ModelState.New)
                        {
                            Selected.LoadUsersFromDepartment();
                        }
                    }
                }
            }
        }

        public RelayCommand Command_NewDepartment { get; private set; }
        
        private string _departmentSearch;
        /// <summary>
        /// Each assignment rebuilds Departments from DepartmentsToSearch. A null or empty text
        /// shows everything; otherwise a department stays when its Designation or Tag name contains
        /// the text, ignoring case, so "fin" keeps a department tagged "Finance". The result is
        /// ordered by Tag name and placed in a new collection, which is announced by name.
        /// </summary>
        public string DepartmentSearch
        { 
            get => _departmentSearch; 
            set {
                _departmentSearch = value;

                Departments.Clear();
                List<DepartmentViewModel> temp = string.IsNullOrEmpty(DepartmentSearch) ?
                    DepartmentsToSearch :
                    DepartmentsToSearch.Where(
                        o => o.Designation.Contains(DepartmentSearch, System.StringComparison.OrdinalIgnoreCase) ||
                        o.Tag.Name.Contains(DepartmentSearch, System.StringComparison.OrdinalIgnoreCase))
                        .ToList();

                Departments = new ObservableCollection<DepartmentViewModel>(temp.OrderBy(q => q.Tag.Name));
                OnPropertyChanged("Departments");

            }
        }

        /// <summary>
        /// Departments is what the view shows; DepartmentsToSearch holds every loaded department,
        /// so a search can be narrowed and widened again.
        /// </summary>
        public ObservableCollection<DepartmentViewModel> Departments { get; private set; } = new ObservableCollection<DepartmentViewModel>();
        public List<DepartmentViewModel> DepartmentsToSearch { get; private set; } = new List<DepartmentViewModel>();

        #endregion Properties

        public DepartmentsViewModel(DepartmentService departmentService, UserService userService)
        {
            try
            {
                _departmentService = departmentService;
            }
            catch (Exception e) { ShowException(e); }

            Command_NewDepartment = new RelayCommand(ExecuteNewDepartment, () => true);
        }

        /// <summary>
        /// Every navigation to the page reloads the departments from the service.
        /// </summary>
        public async void OnNavigatedTo(object parameter)
        {
            try
            {
                LoadDepartments();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public void OnNavigatedFrom()
        {
            
        }

        #region Execution of Command Methods

        /// <summary>
        /// Creates a blank department and selects it; if the current one has unsaved edits, the
        /// Selected setter prompts first and the save choice keeps the old selection.
        /// </summary>
        private void ExecuteNewDepartment()
        {
            try
            {
                // State is set before assignment, so the setter loads no users for it.
                var department = new DepartmentViewModel(new mDepartment(), _departmentService, ExecuteSaveDepartment, ExecuteDeleteDepartment);
                department.SetStateTo(Core.Helpers.ModelState.New);
                Selected = department;

            }
            catch (Exception e) { ShowException(e); }
        }

        /// <summary>
        /// Saves through the service. On success the selection's dirty flag is cleared and the list
        /// is reloaded, which reselects the department by designation. Failures are shown as
        /// messages.
        /// </summary>
        private void ExecuteSaveDepartment(mDepartment d)
        {
            try
            {
                _departmentService.Save(d, (data) =>
                {
                    // If saved on server, we set the Dirty flag to false, so we can away from the page without any warning pop-up
                    if (_selected.IsDirty == true) { _selected.IsDirty = false; }
                    // The reload replaces collections bound to the view and is handed to
                    // ForceMainThreadAction.
                    ForceMainThreadAction(() => {
                        LoadDepartments();
                    });
                },
                (messages) => { ShowMessages(messages); });
            }
            catch (Exception e) { ShowException(e); }
        }

        /// <summary>
        /// Asks for confirmation with the selected designation in the text, and deletes the entity
        /// d handed in by the detail item only when the user confirms. The decline action is null.
        /// After a deletion the list reloads and, with no selection left, the first department is
        /// chosen.
        /// </summary>
        private void ExecuteDeleteDepartment(mDepartment d)
        {
            try
            {
                if (Selected == null) { return; }

                YesNoDialog yesNoDialog = new YesNoDialog(Resources.lbl_Department, Resources.msg_DepartmentEliminationConfirmation + " [ " + Selected.Designation + " ] ?", 
                    () => {
                        _departmentService.Delete(d, (data) => {
                                // Clearing the selection first, past its setter, skips the
                                // unsaved-changes prompt for a record that is already gone.
                                _selected = null;
                                LoadDepartments();
                            }, 
                            (messages) => { 
                                ShowMessages(messages); });
                        }, null);
                yesNoDialog.ShowDialog();
            }
            catch (Exception e) { ShowException(e); }
        }

        #endregion Execution of Command Methods

        #region Data and Loading

        /// <summary>
        /// Fetches every department and rebuilds both lists; it runs after navigation, save and
        /// delete.
        /// </summary>
        private void LoadDepartments()
        {
            try
            {
                _departmentService.GetAll((data) => {
                    List<DepartmentViewModel> res = new List<DepartmentViewModel>();
                    if (data.Count > 0)
                    {
                        // Each item gets the save and delete handlers, so its own commands route
                        // back to this view model.
                        foreach (var item in data) { res.Add(new DepartmentViewModel(item, _departmentService, ExecuteSaveDepartment, ExecuteDeleteDepartment)); }

                        DepartmentsToSearch = new List<DepartmentViewModel>(res);

                        Departments = new ObservableCollection<DepartmentViewModel>(res.OrderBy(q => q.Tag.Name));
                        if (_selected == null)
                        {
                            // First always finds an element here, because data.Count was checked
                            // above.
                            Selected = Departments.First();
                        }
                        else
                        {
                            // When no reloaded department has that designation, for example after
                            // it was renamed or deleted elsewhere, the first one is selected.
                            Selected = Departments.FirstOrDefault(q => q.Designation == Selected.Designation) ?? Departments.First();
                        }

                        // A search still typed in filters the reloaded list too.
                        if (!string.IsNullOrEmpty(DepartmentSearch)) DepartmentSearch = DepartmentSearch;

                    }
                    else
                    {
                        // With no departments at all, a blank new department is selected so the
                        // page opens ready for input, and both lists are emptied.
                        ExecuteNewDepartment();

                        DepartmentsToSearch = new List<DepartmentViewModel>(res);

                        Departments = new ObservableCollection<DepartmentViewModel>(res.OrderBy(q => q.Tag.Name));
                    }

                    // Departments has no notifying setter, so its change is announced here along
                    // with Selected.
                    OnPropertyChanged("Departments");
                    OnPropertyChanged("Selected");
                },
                (messages) => {
                    // Load failures are shown as messages, and the lists stay as they were.
                    ShowMessages(messages);
                });
            }
            catch (Exception e) { ShowException(e); }
        }

        #endregion Data and Loading
    }
}
