/*
 * Backs the department detail screen: its member list with free-text search, the pool of all users
 * that can be linked, the archive structure keyed by the department tag, and the avatar image.
 * Department rows and available-user rows are UserViewModels whose callbacks route save, edit,
 * link and unlink back here. The handlers that add or remove members change DepartmentUsers and
 * UsersToSearch together, so searching stays consistent with what is shown. The constructor must
 * create ArchiveStructure before assigning EntityArchiveStructure. It loads the available users
 * and the avatar but not the department members, which LoadUsersFromDepartment fetches.
 */
using Mailroom.Core.Models.Data.Department;
using Mailroom.Core.Models.Data.EntityArchiveStructure;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.ViewModels.Controls;
using Mailroom.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mailroom.ViewModels.Detail
{
    public class DepartmentViewModel : BaseDetailViewModelWithTag<mDepartment>
    {

        #region Properties

        /// <summary>
        /// Unfiltered snapshot of the department's user rows, which UserSearch filters into
        /// DepartmentUsers; any member added or removed must also be applied here, or the row
        /// reappears or vanishes on the next search.
        /// </summary>
        public List<UserViewModel> UsersToSearch { get; private set; } = new List<UserViewModel>();

        private ObservableCollection<UserViewModel> _departmentusers;

        /// <summary>
        /// Rows currently shown. UserSearch replaces this collection wholesale with the filtered
        /// result, so code holding the old instance will not see later changes.
        /// </summary>
        public ObservableCollection<UserViewModel> DepartmentUsers
        {
            get => _departmentusers;
            set
            {
                _departmentusers = value;
                OnPropertyChanged("DepartmentUsers");
            }
        }

        private ObservableCollection<UserViewModel> _availableusers;


        /// <summary>
        /// Every user in the system, passed by reference to each department row and to the new-user
        /// dialog; IsChecked on each entry marks membership in this department.
        /// </summary>
        public ObservableCollection<UserViewModel> AvailableUsers
        {
            get => _availableusers;
            set
            {
                _availableusers = value;
                OnPropertyChanged(nameof(this.AvailableUsers));
            }
        }

        private readonly DepartmentService _DepartmentService;

        public RelayCommand Command_SaveUser { get; private set; }
        public RelayCommand Command_DeleteDepartment { get; private set; }

        private ImageSource _avatar { get; set; }

        public ImageSource Avatar
        {
            get => _avatar;
            set
            {
                _avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }


        private string _usersearch;

        /// <summary>
        /// Setting the text rebuilds DepartmentUsers from UsersToSearch. A non-empty term keeps
        /// rows whose Designation, tag name, Email or PhoneNumber contain it, ignoring case, so
        /// "sil" matches a Designation of "Ana Silva"; null or empty restores the whole snapshot.
        /// </summary>
        public string UserSearch
        {
            get => _usersearch;
            set
            {
                _usersearch = value;
                // Clearing empties the old instance before it is replaced below; UsersToSearch is
                // a separate list and keeps its entries.
                DepartmentUsers.Clear();

                var filter = !string.IsNullOrEmpty(UserSearch) ?
                UsersToSearch.Where(o => o.Designation.Contains(UserSearch, StringComparison.OrdinalIgnoreCase) ||
                o.Tag.Name.Contains(UserSearch, StringComparison.OrdinalIgnoreCase) ||
                o.Email.Contains(UserSearch, StringComparison.OrdinalIgnoreCase) ||
                o.PhoneNumber.Contains(UserSearch, StringComparison.OrdinalIgnoreCase)).ToList() : UsersToSearch;

                DepartmentUsers = new ObservableCollection<UserViewModel>(filter);

                OnPropertyChanged("Users");
            }
        }

        public ArchiveTreeStructureViewModel ArchiveStructure { get; set; }

        /// <summary>
        /// Reads and writes the archive structure for this department's tag through
        /// ArchiveStructure. With no tag the getter yields an empty list and the setter does
        /// nothing; the setter also needs ArchiveStructure to exist.
        /// </summary>
        public List<mEntityArchiveStructure> EntityArchiveStructure
        {
            get
            {
                if (ArchiveStructure == null || Tag == null)
                {
                    return new List<mEntityArchiveStructure>();
                }

                return ArchiveStructure.GetArchiveStructure(Tag.Id);
            }
            set
            {
                if (Tag != null)
                {
                    ArchiveStructure.SetArchiveStructure(value, Tag.Id, false);
                    OnPropertyChanged(nameof(ArchiveStructure));
                }
            }
        }

        /// <summary>
        /// A new command object is created on each read of these properties.
        /// </summary>
        public RelayCommand Execute_HandleAvatarUpload => new RelayCommand(HandleAvatarUpload);

        public RelayCommand Execute_DeleteAvatar => new RelayCommand(DeleteAvatar);

        #endregion

        public DepartmentViewModel(mDepartment d, DepartmentService departmentService, Action<mDepartment> saveCallback, Action<mDepartment> deleteCallback) : base(d, saveCallback, null, deleteCallback)
        {
            _DepartmentService = departmentService;
            DepartmentUsers = new ObservableCollection<UserViewModel>();//Observable list of Department Users     
            AvailableUsers = new ObservableCollection<UserViewModel>();

            // Must run before EntityArchiveStructure is assigned on the next line, because that
            // setter calls into ArchiveStructure; the reload callback lets the tree request a
            // fresh copy from the service.
            ArchiveStructure = new ArchiveTreeStructureViewModel(Id, ReloadArchiveStructure);

            EntityArchiveStructure = d.EntityArchiveStructure;

            IsEditVisibility = Visibility.Hidden;

            LoadAvailableUsers();//Get Avaliable users to add them at DepartmentUsers
            RegisterCommands();//Regists the functions to use by commands    
            HandleAvatarLoad();
        }

        /// <summary>
        /// Asks DepartmentService for this department again, pushes its archive structure through
        /// the EntityArchiveStructure setter, then notifies bindings.
        /// </summary>
        private void ReloadArchiveStructure()
        {
            var departmentWithArchiveStructure = _DepartmentService.GetOneById(Id, true);
            EntityArchiveStructure = departmentWithArchiveStructure.EntityArchiveStructure;

            OnPropertyChanged(nameof(EntityArchiveStructure));
        }

        private void RegisterCommands()
        {
            #region Department users Commands

            // Adding a user is enabled only once the department has a non-empty Id, since the new
            // user is linked to this department; deleting the department is always enabled.
            this.Command_SaveUser = new RelayCommand(this.SaveUser, () => this.Id != Guid.Empty);
            this.Command_DeleteDepartment = new RelayCommand(this.ExecuteDelete, () => true);

            #endregion Department users Command           
        }

        /// <summary>
        /// Each user row gets the shared AvailableUsers list and callbacks that route save, edit
        /// and unlink back to this department; it also joins the search snapshot.
        /// </summary>
        private void AddDepartmentUserToCollection(mUser User)
        {
            try
            {
                var userViewModel = new UserViewModel(User,
                    AvailableUsers, (mUser savedUser) => { this.SaveUser(); }, (mUser editedUser) => { this.EditUser(editedUser); }, (mUser disassociateduser) => { this.DisassociateUser(disassociateduser); });
                DepartmentUsers.Add(userViewModel);
                UsersToSearch.Add(userViewModel);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void LoadUsersFromDepartment()
        {
            try
            {
                DepartmentUsers.Clear();
                _DepartmentService.GetUsersByDepartment(
                    Id,
                    // Success
                    (List<mUser> data) =>
                    {
                        // Each row is added to both DepartmentUsers and UsersToSearch. The
                        // snapshot is then replaced by a copy of DepartmentUsers, which drops any
                        // entries left over from an earlier load.
                        data.ForEach(User =>
                        {
                            this.AddDepartmentUserToCollection(User);
                        });

                        UsersToSearch = new List<UserViewModel>(this.DepartmentUsers);
                    },
                    // Fail Response Arg
                    (List<ApiErrorMessage> message) => { this.ShowMessages(message); }
                );
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Sets IsChecked on every available user to whether a department row with the same Id
        /// exists, so dialogs listing AvailableUsers show current membership.
        /// </summary>
        private void UpdateAvailableUsersIsChecked()
        {
            try
            {
                using (var enumerator = AvailableUsers.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var user = enumerator.Current;

                        user.IsChecked = DepartmentUsers.Any(o => o.Id == user.Id);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Creates a New User in the Department
        /// </summary>
        private void SaveUser()
        {
            try
            {
                var _userservice = ServiceProvider.GetService<UserService>();
                // The dialog edits a fresh user built from this department's entity. Its save
                // callback adds this department to the user's Departments before saving, and on
                // success the returned user is added as a row through ForceMainThreadAction.
                var DialogService = new UserDialog(new UserViewModel(new mUser(this.BaseEntity), AvailableUsers, User =>
                {
                    User.Departments.Add(this.ToBaseEntity());

                    _userservice.Save(User, (u) =>
                    {
                        ForceMainThreadAction(() =>
                        {
                            this.AddDepartmentUserToCollection(u);
                        }
                        );
                    }, message => this.ShowMessages(message));
                }, null, null));

                // Refreshed before the dialog opens so its available-user list shows current
                // membership.
                UpdateAvailableUsersIsChecked();
                DialogService.ShowDialog();
                DialogService.Close();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }


        /// <summary>
        /// Edits department user
        /// </summary>
        /// <param name="DialogUser"></param>
        private void EditUser(mUser DialogUser)
        {
            try
            {                
                var _userservice = ServiceProvider.GetService<UserService>();
                // Finds the shown row for the user; the edit dialog works on that view model
                // directly.
                var Uservm = DepartmentUsers.FirstOrDefault(cnt => cnt.Id == DialogUser.Id);
                var EditDialog = new EditUserDialog(Uservm);                

                UpdateAvailableUsersIsChecked();
                EditDialog.ShowDialog();
                EditDialog.Close();
                // Reloads every member from the service after the dialog closes, so rows and the
                // search snapshot reflect the saved state.
                LoadUsersFromDepartment();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Delete a department user
        /// </summary>
        /// <param name="DialogUser"></param>
        private void DeleteUser(mUser DialogUser)
        {
            try
            {
                // Nothing happens unless the confirmation is accepted. The user record itself is
                // deleted through UserService, and the row leaves both lists only on success.
                new YesNoDialog(Resources.lbl_User, Resources.msg_UserEliminationConfirmation + " [ " + DialogUser.UserName + " ] ?", () =>
                {
                    var _userservice = ServiceProvider.GetService<UserService>();
                    var Uservm = DepartmentUsers.FirstOrDefault(cnt => cnt.Id == DialogUser.Id);
                    if (Uservm != null)
                    {
                        _userservice.Delete(
                            Uservm.ToBaseEntity(),
                            // Success
                            (bool u) =>
                            {
                                DepartmentUsers.Remove(Uservm);
                                UsersToSearch.Remove(Uservm);
                            },
                            // Fail Response Message
                            messaage => { this.ShowMessages(messaage); });
                    }
                }, null).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            } 
        }

        /// <summary>
        /// Desassociates a user from a department
        /// </summary>
        /// <param name="DialogUser"></param>
        private void DisassociateUser(mUser DialogUser)
        {
            try
            {
                // On confirmation only the link between this department and the user is removed,
                // not the user; on success the row leaves both the shown list and the search
                // snapshot.
                new YesNoDialog(Resources.lbl_User, Resources.msg_UserDisfellowshipConfirmation + " [ " + DialogUser.UserName + " ] ?", () =>
                {                    
                    var _departmentService = ServiceProvider.GetService<DepartmentService>();
                    var Uservm = DepartmentUsers.FirstOrDefault(cnt => cnt.Id == DialogUser.Id);
                    if (Uservm != null)
                    {
                        _departmentService.DisassociateUser(
                            Id,
                            Uservm.Id,
                            (User) =>
                            {
                                DepartmentUsers.Remove(Uservm);
                                UsersToSearch.Remove(Uservm);
                            }, messages => { this.ShowMessages(messages); });
                    }
                }, null).ShowDialog();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Associates a user to a department
        /// </summary>
        /// <param name="associateduser"></param>
        private void AssociateUser(mUser associateduser)
        {
            try
            {
                var _departmentService = ServiceProvider.GetService<DepartmentService>();
                _departmentService.Associate(
                    Id,
                    associateduser.Id,
                    (User) =>
                    {
                        // Prevents a duplicate row when the user is already a member, for example
                        // when the same user is associated twice.
                        if (!DepartmentUsers.Any(cnt => cnt.Id == associateduser.Id))
                        {
                            this.AddDepartmentUserToCollection(associateduser);
                        }
                    }, m => { this.ShowMessages(m); });

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }

        }

        public void LoadAvailableUsers()
        {
            try
            {
                // Refilling in place keeps current the instance already handed to department rows.
                AvailableUsers.Clear();
                var _userservice = ServiceProvider.GetService<UserService>();
                _userservice.GetAll(
                    // Success
                    (List<mUser> data) =>
                {
                    data.ForEach(User =>
                    {
                        // Available rows get no shared list and no edit callback; their link and
                        // unlink actions call AssociateUser and DisassociateUser for this
                        // department.
                        this.AvailableUsers.Add(
                        new UserViewModel(
                            User, null, a => { this.AssociateUser(a); },
                            null,
                            c => { this.DisassociateUser(c); }));
                    });

                    // Resets the search snapshot to the rows currently shown.
                    this.UsersToSearch = new List<UserViewModel>(this.DepartmentUsers);
                }, message => { this.ShowMessages(message); }
                );
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// A null stream shows DefaultIcon.png from the Assets folder under the application's
        /// startup path; otherwise the stream is decoded into a BitmapImage.
        /// </summary>
        public void PrintAvatar(System.IO.Stream avatar)
        {
            if (avatar == null)
            {
                this.Avatar = new BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + "/Assets/DefaultIcon.png"));
            }
            else
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = avatar;
                image.EndInit();
                this.Avatar = image;
            }
        }

        public void HandleAvatarLoad()
        {
            try
            {
                // The service hands the fetched stream to PrintAvatar. If the request throws, the
                // default icon is shown before the error.
                ServiceProvider.GetService<AvatarService>().GetAvatar(Id, this.PrintAvatar, m => { this.ShowMessages(m); });
            }
            catch (Exception ex)
            {
                this.PrintAvatar(null);
                ShowException(ex);
            }
        }

        public void HandleAvatarUpload()
        {
            try
            {
                // The open-file filter joins every installed GDI+ encoder's extension list, giving
                // something like "Image Files|*.BMP;*.DIB;*.RLE;*.JPG;...;" with a trailing
                // semicolon.
                var image_mime_types = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                var dlg_filter = "Image Files|";
                foreach (var codec in image_mime_types)
                {
                    dlg_filter += codec.FilenameExtension + ";";
                }

                using var dlg = new System.Windows.Forms.OpenFileDialog() { Filter = dlg_filter };
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var stream = new System.IO.MemoryStream();
                    using var image = new System.Drawing.Bitmap(dlg.FileName);
                    // The chosen file is resized to 200 by 200 and written to memory in the source
                    // image's own format before posting; after a successful post the avatar is
                    // fetched again.
                    using var resizedImage = Helpers.ImageHelper.ResizeImage(image, new System.Drawing.Size(200, 200), true);
                    resizedImage.Save(stream, image.RawFormat);
                    ServiceProvider.GetService<AvatarService>().PostAvatar(Id, stream,
                        () => this.HandleAvatarLoad(),
                        m => this.ShowMessages(m));
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public void DeleteAvatar()
        {
            try
            {
                // After deletion the avatar is reloaded, so Avatar shows whatever the service now
                // returns.
                ServiceProvider.GetService<AvatarService>().DeleteAvatar(Id, () => this.HandleAvatarLoad(), m => this.ShowMessages(m));
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

    }
}
