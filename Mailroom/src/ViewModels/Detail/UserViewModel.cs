/*
 * Represents one user in lists and dialogs: the shared mapper copies the model onto this instance,
 * and its fields bind to the view with change notifications. The three role flags are views over
 * the Roles list. Toggling one edits the list and sends it to UserService.SetRoles, and on success
 * Roles is replaced with the list the service returns. IsChecked drives UserChecked, which hands
 * the user to the save or delete callback. The remaining commands send a password reset or an
 * update for this user to UserService.
 */
using Mailroom.Attributes;
using Mailroom.Core.Models.Data;
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Mailroom.ViewModels.Detail
{
    public class UserViewModel : BaseDetailViewModelWithTag<mUser>
    {
        private string _email;
        private string _phoneNumber;
        private string _username;
        private string _designation;
        #region manyToMany
        public Guid Id { get; set; }
        public String AspNetUserId { get; set; }
        public mTag Tag { get; set; }
        public List<mTag> Tags { get; set; }
        public Guid AreaId { get; set; }
        #endregion
        public bool _ischecked { get; set; }
        private List<mDepartment> _Departments;

        /// <summary>
        /// Collection supplied by the caller; this class only stores it and hands it on when it
        /// builds a dialog view model.
        /// </summary>
        public ObservableCollection<UserViewModel> Users { get; set; }

        [stringRequired]
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        [stringRequired]
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        [stringRequired]
        public string UserName
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged(nameof(UserName));
            }
        }
        public bool IsChecked
        {
            get { return this._ischecked; }
            set
            {
                this._ischecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
        /// <summary>
        /// Read directly by the three role flags, so it must be non-null before any of them is read
        /// or bound.
        /// </summary>
        public List<mUserRoles> Roles { get; set; }

        public bool IsUser
        {
            get => Roles.Contains(mUserRoles.User);
            // Adds or removes the role only when that changes the list, but calls SetNewRoles on
            // every write. For example, with Roles [User], setting IsAdministrator to true sends
            // [User, Administrator].
            set
            {
                if (Roles.Contains(mUserRoles.User) && value == false)
                {
                    Roles.Remove(mUserRoles.User);
                }
                else if (!Roles.Contains(mUserRoles.User) && value)
                {
                    Roles.Add(mUserRoles.User);
                }
                SetNewRoles();
            }
        }
        public bool IsMailHandler
        {
            get => Roles.Contains(mUserRoles.MailHandler);
            // Same add, remove and send pattern as IsUser, for the MailHandler role.
            set
            {
                if (Roles.Contains(mUserRoles.MailHandler) && value == false)
                {
                    Roles.Remove(mUserRoles.MailHandler);
                }
                else if (!Roles.Contains(mUserRoles.MailHandler) && value)
                {
                    Roles.Add(mUserRoles.MailHandler);
                }
                SetNewRoles();
            }
        }
        public bool IsAdministrator
        {
            get => Roles.Contains(mUserRoles.Administrator);
            // Same add, remove and send pattern as IsUser, for the Administrator role.
            set
            {
                if (Roles.Contains(mUserRoles.Administrator) && value == false)
                {
                    Roles.Remove(mUserRoles.Administrator);
                }
                else if (!Roles.Contains(mUserRoles.Administrator) && value)
                {
                    Roles.Add(mUserRoles.Administrator);
                }
                SetNewRoles();
            }
        }
        public List<mDepartment> Departments
        {
            get
            {
                return this._Departments;
            }
            set
            {
                this._Departments = value;
                OnPropertyChanged(nameof(Departments));
            }
        }

        public RelayCommand Command_ExecuteAdminResetPasswordlDialog { get; private set; }
        public RelayCommand Command_ExecuteEditDialog { get; private set; }
        public UserViewModel()
        {

        }
        public string Designation
        {
            get { return _username; }
            set { _username = value; }
        }


        public RelayCommand Command_UserChecked { get; private set; }

        public UserViewModel(mUser u, ObservableCollection<UserViewModel> users, Action<mUser> saveCallback, Action<mUser> editCallback, Action<mUser> deleteCallback) :
           base(u, saveCallback, editCallback, deleteCallback)
        {
            // Copies the model's members onto this instance through the shared mapper before the
            // commands are built.
            NMapperConfig.Mapper.Map(u, this);
            Users = users;

            // Opens the view on tab index 0.
            HasSelectedTabIndex = true;
            SelectedTabIndex = 0;

            Command_UserChecked = new RelayCommand(UserChecked, () => { return true; });
            // The reset command uses u.Id captured here, not the Id property, so it targets the
            // model given to the constructor.
            Command_ExecuteAdminResetPasswordlDialog = new RelayCommand(() => ExecuteAdminResetPasswordDialog(u.Id), () => { return true; });
            Command_ExecuteEditDialog = new RelayCommand(() => ExecuteUpdate(), () => { return true; });

            // Raised after mapping so that bindings read the role flags from the roles now in
            // place.
            OnPropertyChanged(nameof(IsUser));
            OnPropertyChanged(nameof(IsMailHandler));
            OnPropertyChanged(nameof(IsAdministrator));
        }

        /// <summary>
        /// Sends this user's whole current role list, with the Id as a string. The callback swaps
        /// in a copy of the service's list and refreshes all three flags, so bindings show what the
        /// service returned.
        /// </summary>
        private void SetNewRoles()
        {
            var UserService = ServiceProvider.GetService<UserService>();
            UserService.SetRoles(Id.ToString(), Roles,
                delegate (List<mUserRoles> obj)
                {
                    Roles = new List<mUserRoles>(obj);
                    OnPropertyChanged(nameof(IsUser));
                    OnPropertyChanged(nameof(IsMailHandler));
                    OnPropertyChanged(nameof(IsAdministrator));

                }, ShowMessages);
        }
        /// <summary>
        /// A checked user goes to the save callback and an unchecked one to the delete callback,
        /// each as a model built by ToBaseEntity.
        /// </summary>
        private void UserChecked()
        {
            try
            {
                if (IsChecked)
                {
                    SaveCallbackWithEntity(ToBaseEntity());

                }
                else
                {
                    DeleteCallbackWithEntity(ToBaseEntity());
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        private void EditUser()
        {
            try
            {
                new UserDialog(new UserViewModel(ToBaseEntity(), Users, delegate (mUser DialogUser)
                {
                    SaveCallbackWithEntity(DialogUser);
                }, null, delegate (mUser DialogUser)
                {
                    DeleteCallbackWithEntity(DialogUser);
                })).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The success callback is empty, so a successful reset changes nothing in the view;
        /// failures go to ShowMessages.
        /// </summary>
        private void ExecuteAdminResetPasswordDialog(Guid userid)
        {
            try
            {
                var UserService = ServiceProvider.GetService<UserService>();

                UserService.AdminResetPassword(userid, delegate (bool resp) { }, ShowMessages);

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        /// <summary>
        /// Maps this view model back into an mUser and sends it. The reply is ignored, so the view
        /// keeps its own values.
        /// </summary>
        private void ExecuteUpdate()
        {
            try
            {
                var UserService = ServiceProvider.GetService<UserService>();

                UserService.Update(NMapperConfig.Mapper.Map<mUser>(this), delegate (mUser resp) {}, ShowMessages);
              
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
    }
}
