/*
 * Shows the organizations returned by OrganizationService as a sorted, searchable list of
 * OrganizationViewModel items with one selected for editing. LoadOrganizations builds both the
 * master list and the bound collection, then reselects by designation after each save or delete.
 * The Selected setter guards unsaved edits: if the current item is dirty, it asks whether to save
 * or discard before the selection moves. Save and delete are passed into every item view model as
 * callbacks, so the item editors route through this class, which reloads the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mailroom.Contracts.ViewModels;
using Mailroom.Core.Contracts.Services;
using Mailroom.Helpers;
using Mailroom.ViewModels.Detail;
using Mailroom.Services;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Core.Models.System;
using System.Windows;
using Mailroom.Core.Services.Data;
using Mailroom.Views.Dialogs;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// Each navigation to the page reloads the organizations from the service.
    /// </summary>
    public class OrganizationsViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// Used for all reads, saves and deletes, and handed to every OrganizationViewModel created
        /// here.
        /// </summary>
        OrganizationService _organizationService;

        #region Organization
        private OrganizationViewModel _selected;
        public OrganizationViewModel Selected
        {
            get => _selected;
            set
            {
                // The guard reads _selected, not value, so it protects the item being left rather
                // than the one arriving.
                if (_selected != null && _selected.IsDirty)
                {
                    // Cleared before the alert, so any assignment made while it is open or from
                    // its callbacks takes the plain path instead of warning again.
                    _selected.IsDirty = false;
                    
                    // Si esta sucio (modificado) se muestra mensaje para guardar o cancelar
                    ShowDirtyWarningAlert(this,
                        () => {
                            // Si guarda refresca el objeto en ViewModel
                            _selected.BaseEntity = _selected.ToBaseEntity();
                            // On save the selection stays on the edited item; the reload that
                            // follows a successful save reselects it by designation, so the
                            // requested item is not selected.
                            ExecuteSaveOrganization(_selected.ToBaseEntity());
                        },
                        () => {
                            // Si cancela cambios, revierte cambios en el objeto del ViewModel y continua con el cambio de seleccion
                            _selected.RevertData();
                            // The selection moves only after reverting, so the old item is shown
                            // with its stored data before the new one takes over; reverting marks
                            // it dirty again, so that is cleared, and this setter loads the
                            // contacts of the new one.
                            _selected.IsDirty = false;
                            Selected = value;
                        }
                    );
                }
                else
                {
                    Set(ref _selected, value);
                    // A new organization has nothing stored yet, so contacts are loaded only for
                    // existing ones.
                    if (value != null && Selected.ModelState != Core.Helpers.ModelState.New)
                    {
                        Selected.LoadContactsFromOrganization();
                    }

                }
            }
        }
        public RelayCommand Command_NewOrganization { get; private set; }

        #endregion Organization

        #region OrganizationsList
        /// <summary>
        /// Assigning this rebuilds Organizations at once; there is no separate search command.
        /// </summary>
        private string _organizationSearch;
        public string OrganizationSearch
        {
            get => _organizationSearch;
            set
            {
                _organizationSearch = value;
                // Clears the collection the view is bound to before it is replaced by a new
                // instance below.
                Organizations.Clear();


                List<OrganizationViewModel> list;
                // A null or empty search shows every organization.
                if (String.IsNullOrEmpty(OrganizationSearch))
                {
                    list = OrganizationsToSearch;
                }
                else
                {
                    // Case-insensitive substring match on either the designation or the tag name;
                    // for example "acme" matches a designation of "ACME Ltd" or a tag named
                    // "Acme".
                    list = (from o in OrganizationsToSearch
                            where (o.Designation.Contains(OrganizationSearch, StringComparison.OrdinalIgnoreCase)
                                   || o.Tag.Name.Contains(OrganizationSearch, StringComparison.OrdinalIgnoreCase))
                            select o).ToList();
                }
                Organizations = new ObservableCollection<OrganizationViewModel>(list.OrderBy(q => q.Tag.Name));
                // The setter of Organizations raises no notification, so every replacement is
                // announced by hand.
                OnPropertyChanged(nameof(Organizations));
            }
        }
        public ObservableCollection<OrganizationViewModel> Organizations { get; private set; } = new ObservableCollection<OrganizationViewModel>();
        /// <summary>
        /// Unsorted master copy from the last load; searches filter this list, never the bound
        /// collection.
        /// </summary>
        public List<OrganizationViewModel> OrganizationsToSearch { get; private set; } = new List<OrganizationViewModel>();
        #endregion OrganizationsList

        public OrganizationsViewModel(OrganizationService OrganizationService)
        {
            try
            {
                _organizationService = OrganizationService;
                // The command can always run.
                Command_NewOrganization = new RelayCommand(ExecuteNewOrganization, () => { return true; });

            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public async void OnNavigatedTo(object parameter)
        {
            try
            {
                LoadOrganizations();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        public void OnNavigatedFrom()
        {
        }


        #region Organizaton_Methods
        /// <summary>
        /// Used by the new command and by LoadOrganizations when the service returns no
        /// organizations, so the form always has an item to edit.
        /// </summary>
        private void ExecuteNewOrganization()
        {
            try
            {

                var organization = new OrganizationViewModel(new mOrganization(), _organizationService,
                                                     ExecuteSaveOrganization, ExecuteDeleteOrganization);
                
                // State is set before assignment, so the setter loads no contacts for it.
                organization.SetStateTo(Core.Helpers.ModelState.New);
                Selected = organization;
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        /// <summary>
        /// Called from the dirty-warning save path and by each OrganizationViewModel through the
        /// callback passed at construction.
        /// </summary>
        private void ExecuteSaveOrganization(mOrganization organization)
        {
            try
            {
                _organizationService.Save(organization,
                                          (data) =>
                                          {
                                              // Clears the flag on whatever is selected when the
                                              // save completes.
                                              if (Selected.IsDirty)
                                                  Selected.IsDirty = false;
                                              // Runs the reload through ForceMainThreadAction, so
                                              // the collections are rebuilt on the main thread.
                                              ForceMainThreadAction(LoadOrganizations);
                                          },
                                          (List<ApiErrorMessage> messages) => { ShowMessages(messages); }
                                        );
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        /// <summary>
        /// Only acts when something is selected; the dialog names Selected, while the service
        /// deletes the entity passed in.
        /// </summary>
        private void ExecuteDeleteOrganization(mOrganization o)
        {
            try
            {
                if (Selected == null) return;

                new YesNoDialog(Language.Resources.lbl_Organization,
                    Language.Resources.msg_OrganizationEliminationConfirmation + " [ " + Selected.Designation + " ] ?", () =>
                {
                    _organizationService.Delete(o,
                        (bool data) =>
                        {
                            // Clearing the selection first makes the reload below select the first
                            // organization in the sorted list.
                            Selected = null;
                            LoadOrganizations();
                        },
                        (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
                }).ShowDialog();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        private void LoadOrganizations()
        {
            try
            {
                _organizationService.GetAll(
                (data) =>
                {
                    // An empty result skips list building and goes to the new-organization branch.
                    if (data.Any())
                    {
                        List<OrganizationViewModel> list = new List<OrganizationViewModel>();
                        foreach (mOrganization e in data)
                        {
                            list.Add(new OrganizationViewModel(e, _organizationService,
                                                               ExecuteSaveOrganization, ExecuteDeleteOrganization));
                        }
                        // Keeps an unsorted copy as the search source while the bound collection
                        // is sorted by tag name.
                        OrganizationsToSearch = new List<OrganizationViewModel>(list);
                        Organizations = new ObservableCollection<OrganizationViewModel>(list.OrderBy(q => q.Tag.Name));

                        // With no selection the first item by tag name is chosen; otherwise the
                        // previous item is found again by its designation, because the view models
                        // are new instances. The predicate form of First throws
                        // InvalidOperationException when no item matches.
                        if (Selected == null) Selected = Organizations.First();
                        else
                            Selected = Organizations.First(q => (q.Designation == Selected.Designation));
                    }
                    else
                    {
                        Organizations = new ObservableCollection<OrganizationViewModel>();
                        ExecuteNewOrganization();
                    }
                    // Both properties are announced, because the collection is replaced without
                    // notification.
                    OnPropertyChanged(nameof(Organizations));
                    OnPropertyChanged(nameof(Selected));
                },
                (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
        #endregion Organizaton_Methods


    }
}
