/*
 * Detail view model for a contact, adding a required Data value and an organization to the tagged
 * base. Its own edit command opens a contact dialog on a second view model built from the current
 * values, and that dialog's save is routed to this instance's save callback. Its delete command
 * passes the current values straight to the delete callback.
 */
using Mailroom.Attributes;
using Mailroom.Core.Models.Data.Contact;
using Mailroom.Core.Models.Data.Organization;
using Mailroom.Helpers;
using Mailroom.Views.Dialogs;
using System;
using System.Windows;

namespace Mailroom.ViewModels.Detail
{
    public class ContactViewModel : BaseDetailViewModelWithTag<mContact>
    {
        private string _data;
        private mOrganization _Organization;
        public RelayCommand Command_EditContact { get; private set; }
        public RelayCommand Command_DeleteContact { get; private set; }

        /// <summary>
        /// Kept so the edit dialog can route its save through the owner's save callback.
        /// </summary>
        private Action<mContact> _saveCallback;
        private Action<mContact> _editCallback;
        private Action<mContact> _deleteCallback;

        [stringRequired]
        public string Data { get => _data; set { _data = value; OnPropertyChanged("Data"); } }

        public mOrganization Organization { get => _Organization; set { _Organization = value; OnPropertyChanged("Organization"); } }

        public ContactViewModel() : base()
        {

        }

        /// <summary>
        /// The base constructor has already mapped u; mapping again here fills the fields this
        /// subclass adds after its own construction, and the unchanged contact is not dirty.
        /// </summary>
        public ContactViewModel(mContact u, Action<mContact> saveCallback, Action<mContact> editCallback, Action<mContact> deleteCallback) : base(u, saveCallback, editCallback, deleteCallback)
        {
            // Mapping runs the Designation setter again, which sets IsDirty, hence the reset that
            // follows.
            NMapperConfig.Mapper.Map(u, this);
            IsDirty = false;
            // Callbacks
            _saveCallback = saveCallback;
            _editCallback = editCallback;
            _deleteCallback = deleteCallback;

            // Calls the private overload without arguments, which creates the contact commands,
            // not the base method that stores callbacks.
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            Command_EditContact = new RelayCommand(EditContact, () => { return true; });
            Command_DeleteContact = new RelayCommand(DeleteContact, () => { return true; });
        }

        private void EditContact()
        {
            try
            {
                // The dialog's view model gets only a save callback; passing null for edit and
                // delete leaves those callbacks unset in it.
                var dialog = new ContactDialog(
                    new ContactViewModel(ToBaseEntity(), DialogContact =>
                    {
                        _saveCallback(DialogContact);
                    }, null, null
                    )
                );
                dialog.ShowDialog();
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        private void DeleteContact()
        {
            // Unlike EditContact, exceptions here are not caught inside this method.
            _deleteCallback(ToBaseEntity());
        }

        private void Messages(Core.Models.System.ApiResult<mContact> apiresult)
        {
            ShowMessages(apiresult.apiErrorMessages);
        }
    }
}
