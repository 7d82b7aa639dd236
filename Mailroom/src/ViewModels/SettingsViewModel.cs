/*
 * Backs a settings screen covering theme, language, version text, the signed-in user and avatar,
 * the mail account, the VAT number, password change and temp-file cleanup. The constructor wires
 * the commands and asks AreaService for the user's areas. Its callback copies the single area's
 * VAT and mail values into the bound properties. It then reads local preferences for the
 * purge-days value and starts an avatar load. Password boxes are encrypted into private fields by
 * their own commands before ChangePassword compares and sends them. OnNavigatedTo subscribes to
 * logout and user-data events, which OnNavigatedFrom or a logout removes again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Microsoft.Extensions.Options;
using System.Collections.Generic;

using Mailroom.Core.LocalModels;
using Mailroom.Core.LocalModels.Area;
using Mailroom.Core.Models.System;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Models.Data.User;
using Mailroom.Core.Models.Data.Area;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Contracts.Services;
using Mailroom.Contracts.ViewModels;
using Mailroom.Models;
using Mailroom.Helpers;
using Mailroom.Services;

namespace Mailroom.ViewModels
{
    public class SettingsViewModel : BaseViewModel, INavigationAware
    {
        private readonly AppConfig _appConfig;
        private readonly IUserDataService _userDataService;
        private readonly IdentityService _identityService;
        private readonly IThemeSelectorService _themeSelectorService;
        private readonly ISystemService _systemService;
        private readonly IApplicationInfoService _applicationInfoService;

        private LanguageService _langService;
        private AppTheme _theme;
        private AppLanguage _language;
        private string _versionDescription;
        private UserViewModel _user;
        private ICommand _setThemeCommand;
        private ICommand _setLanguageCommand;
        private ICommand _privacyStatementCommand;
        private ICommand _logOutCommand;

        #region PROPERTIES
        public AppTheme Theme
        {
            get { return _theme; }
            set { Set(ref _theme, value); }
        }

        public AppLanguage Language
        {
            get { return _language; }
            set { Set(ref _language, value); }
        }

        public string VersionDescription
        {
            get { return _versionDescription; }
            set { Set(ref _versionDescription, value); }
        }

        public UserViewModel User
        {
            get { return _user; }
            set { Set(ref _user, value); }
        }

        /// <summary>
        /// These are plain auto-properties that raise no change notification themselves, so every
        /// place that assigns them in code calls OnPropertyChanged with the property name
        /// afterwards.
        /// </summary>
        public string EmailServer { get; set; }
        public string EmailPort { get; set; }
        public string EmailUsername { get; set; }
        public string EmailFolder { get; set; }
        public string MailConnectionCheckResult { get; set; }
        public string MailFolderCheckResult { get; set; }
        public string VatNumber { get; set; }
        public RelayCommand<object> Execute_SaveFiscalSettings { get; private set; }
        #endregion PROPERTIES

        /// <summary>
        /// The Avatar setter writes this backing property and raises "Avatar" on every assignment,
        /// without going through Set.
        /// </summary>
        private ImageSource _avatar { get; set; }
        public ImageSource Avatar
        {
            get { return _avatar; }
            set
            {
                _avatar = value;
                OnPropertyChanged("Avatar");
            }
        }

        public ICommand SetThemeCommand {
            // The command is built on first access and cached, so the view always binds to the
            // same instance.
            get { return _setThemeCommand ?? (_setThemeCommand = new RelayCommand<string>(OnSetTheme)); }
        }

        // email-setting related
        public RelayCommand<object> Execute_MailConnectionCheck { get; private set; }
        public RelayCommand<object> Execute_MailFolderCheck { get; private set; }
        public RelayCommand<object> Execute_SaveEmailSettings { get; private set; }

        public RelayCommand Execute_ChangePassword { get; private set; }
        /// <summary>
        /// Each of these three holds the encrypted text stored by its matching Set command and is
        /// null until that command has run.
        /// </summary>
        private string encOldPassword { get; set; }
        public RelayCommand<object> Execute_SetOldPass { get; private set; }
        private string encNewPassword { get; set; }
        public RelayCommand<object> Execute_SetNewPass { get; private set; }
        private string encNewPasswordConfirmation { get; set; }
        public RelayCommand<object> Execute_SetNewPassConfirmation { get; private set; }


        public ICommand SetLanguageCommand {
            get { return _setLanguageCommand ?? (_setLanguageCommand = new RelayCommand<string>(OnSetLanguage)); }
        }

        public ICommand PrivacyStatementCommand {
            get { return _privacyStatementCommand ?? (_privacyStatementCommand = new RelayCommand(OnPrivacyStatement)); }
        }

        public ICommand LogOutCommand {
            get { return _logOutCommand ?? (_logOutCommand = new RelayCommand(OnLogOut)); }
        }

        // cleaning tab
        public string PurgeFilesDays { get; set; }
        public string PurgeFilesStr { get; set; }

        /// <summary>
        /// Unlike the cached commands above, this getter and the three after it return a new
        /// RelayCommand on each access.
        /// </summary>
        public ICommand Execute_SavePurge
        {
            get
            {
                return new RelayCommand(() => SavePurge());
            }
        }

        public ICommand Execute_PurgeFiles
        {
            get
            {
                return new RelayCommand(() => PurgeFiles());
            }
        }

        public RelayCommand Execute_HandleAvatarUpload
        {
            get
            {
                return new RelayCommand(() => HandleAvatarUpload());
            }
        }

        public RelayCommand Execute_DeleteAvatar
        {
            get
            {
                return new RelayCommand(() => DeleteAvatar());
            }
        }

        private LocalPreferences _localPreferences;

        public SettingsViewModel(IOptions<AppConfig> appConfig, IThemeSelectorService themeSelectorService, ISystemService systemService, IApplicationInfoService applicationInfoService, IUserDataService userDataService, IdentityService identityService, LanguageService langService)
        {
            _appConfig = appConfig.Value;
            _themeSelectorService = themeSelectorService;
            _systemService = systemService;
            _applicationInfoService = applicationInfoService;
            _userDataService = userDataService;
            _identityService = identityService;
            _langService = langService;

            // Each can-execute predicate returns true, so these commands are never disabled by the
            // view model.
            Execute_MailConnectionCheck = new RelayCommand<object>(MailConnectionCheck, o => true);
            Execute_MailFolderCheck = new RelayCommand<object>(MailFolderCheck, o => true);
            Execute_SaveEmailSettings = new RelayCommand<object>(SaveEmailSettings, o => true);
            Execute_ChangePassword = new RelayCommand(() => ChangePassword(), () => true);
            // The first argument selects the field EncryptPassword fills: 0 is the old password, 1
            // the new one and 2 the confirmation.
            Execute_SetOldPass = new RelayCommand<object>(passwordBox => EncryptPassword(0, passwordBox), o => true);
            Execute_SetNewPass = new RelayCommand<object>(passwordBox => EncryptPassword(1, passwordBox), o => true);
            Execute_SetNewPassConfirmation = new RelayCommand<object>(passwordBox => EncryptPassword(2, passwordBox), o => true);
            Execute_SaveFiscalSettings = new RelayCommand<object>(vatnumber => UpdateVatNumber(vatnumber), o => true);

            // Results arrive through the callback, so the mail and VAT fields stay at their
            // defaults until AreaService answers. Errors go to ShowMessages.
            ServiceProvider.GetService<AreaService>().GetAll(delegate(List<mArea> areas)
            {
                // More than one area shows error -92 and returns before any field is filled.
                if (areas.Count > 1)
                {
                    // There are too many areas set for this user!
                    ShowMessage(new ApiErrorMessage()
                    {
                        errorMessage = Mailroom.Language.Resources.msg_ErrorTooManyAreas,
                        errorCode = -92,
                        errorSeverity = ApiResultErrorSeverity.Error
                    });
                    return;
                }

                mArea firstArea = areas.First();
                VatNumber = firstArea.VatNumber;

                // Handle email connection settings
                EmailServer = firstArea.EmailServer;
                // The port is kept as text for binding and turned back into an int with
                // Convert.ToInt32 wherever it is sent.
                EmailPort = firstArea.EmailPort.ToString();
                EmailUsername = firstArea.EmailUserName;
                EmailFolder = firstArea.EmailFolder;

                // Handle UI component properties bounded to view
                OnPropertyChanged("VatNumber");
                OnPropertyChanged("EmailServer");
                OnPropertyChanged("EmailPort");
                OnPropertyChanged("EmailUsername");
                OnPropertyChanged("EmailPassword");
                OnPropertyChanged("EmailFolder");
            }, ShowMessages);

            // The preferences record is kept in a field so SavePurge can change and write back the
            // same object.
            _localPreferences = LocalDatabaseService.FindFirst<LocalPreferences>();
            PurgeFilesDays = _localPreferences.PurgeDays.ToString();
            // Computed once here. PurgeFiles recomputes it and raises the notification.
            PurgeFilesStr = UpdateFilesToPurgeCountStr();

            HandleAvatarLoad();
        }

        /// <summary>
        /// The parameter is the view's PasswordBox. Its text is encrypted right away, so only
        /// encrypted values are stored on the view model. A passwordField outside 0 to 2 matches no
        /// case and stores nothing.
        /// </summary>
        private void EncryptPassword(int passwordField, object parameter)
        {
            PasswordBox passwordBox = parameter as PasswordBox;
            switch (passwordField)
            {
                case 0:
                    encOldPassword = ServerEncryptionService.Encrypt(passwordBox.Password);
                    break;
                case 1:
                    encNewPassword = ServerEncryptionService.Encrypt(passwordBox.Password);
                    break;
                case 2:
                    encNewPasswordConfirmation = ServerEncryptionService.Encrypt(passwordBox.Password);
                    break;
            }
        }

        private void ChangePassword()
        {
            // The two new values are decrypted and compared as plain text. On a mismatch a message
            // is shown and the method returns before any request is sent.
            if (ServerEncryptionService.Decrypt(encNewPassword) != ServerEncryptionService.Decrypt(encNewPasswordConfirmation))
            {
                ShowMessage(new ApiErrorMessage {  errorMessage = "password mismatch", errorSeverity = ApiResultErrorSeverity.Error });
                return;
            }

            // All three values are sent in their encrypted form. The old password is not checked
            // here.
            mChangePassword changePasswordPayload = new mChangePassword
            {
                OldPassword = encOldPassword,
                NewPassword = encNewPassword,
                NewPasswordConfirmation = encNewPasswordConfirmation,
            };

            var service = ServiceProvider.GetService<UserService>();
            service.ChangeUserPassword(changePasswordPayload, delegate(bool res)
            {
                if (res)
                {
                    // Only on a true result does the runtime password become the new encrypted
                    // value, so later requests keep working with the changed password.
                    RuntimePreferences.Password = changePasswordPayload.NewPassword;
                }
            }, ShowMessages);
        }

        /// <summary>
        /// The parameter is ignored. The value sent is the bound VatNumber property.
        /// </summary>
        private void UpdateVatNumber(object parameter)
        {
            try
            {
                AreaService service = ServiceProvider.GetService<AreaService>();
                // Only VatNumber is set on this area object, and the other members keep their
                // default values.
                mArea applicationArea = new mArea
                {
                    VatNumber = VatNumber
                };

                // Server-side errors reach ShowMessages, while exceptions thrown before the
                // request is sent are caught below.
                service.Update(applicationArea, delegate (mArea success)
                {
                    // note that nothing is done here, but it requires a callback anyway
                    return;
                }, ShowMessages);
            } catch (Exception e) {
                ShowException(e);
            }
        }

        #region EMAIL ACCOUNT SERVICE
        /// <summary>
        /// The password is read from the PasswordBox passed as the command parameter at the moment
        /// of the check, then encrypted, and sent with the current server, port and user name
        /// fields.
        /// </summary>
        private void MailConnectionCheck(object parameter)
        {
            try
            {
                var passwordBox = parameter as PasswordBox;
                string encryptedUserPassword = ServerEncryptionService.Encrypt(passwordBox.Password);

                AreaService service = ServiceProvider.GetService<AreaService>();
                service.MailConnectionCheck(
                    EmailUsername,
                    encryptedUserPassword,
                    EmailServer,
                    Convert.ToInt32(EmailPort),
                    delegate (bool result)
                    {
                        // The result text is set in the callback and announced by name, because
                        // the property raises no notification itself.
                        MailConnectionCheckResult = result ?
                            Mailroom.Language.Resources.msg_EmailConnectionOk :
                            Mailroom.Language.Resources.msg_EmailConnectionNotOk;

                        OnPropertyChanged("MailConnectionCheckResult");
                    }
                );
            } catch (Exception e)
            {
                // Failures before the request is sent are shown inline in the check result text
                // rather than as a dialog.
                MailConnectionCheckResult = e.Message;
                OnPropertyChanged("MailConnectionCheckResult");
            }
        }

        /// <summary>
        /// Works like MailConnectionCheck but also sends EmailFolder and writes to
        /// MailFolderCheckResult.
        /// </summary>
        private void MailFolderCheck(object parameter)
        {
            try
            {
                var passwordBox = parameter as PasswordBox;
                string encryptedUserPassword = ServerEncryptionService.Encrypt(passwordBox.Password);

                AreaService service = ServiceProvider.GetService<AreaService>();
                service.MailFolderCheck(EmailUsername, encryptedUserPassword, EmailServer, Convert.ToInt32(EmailPort), EmailFolder, delegate (bool result)
                {
                    MailFolderCheckResult = result ? Mailroom.Language.Resources.msg_EmailFolderOk : Mailroom.Language.Resources.msg_EmailFolderNotOk;
                    OnPropertyChanged("MailFolderCheckResult");
                });
            }
            catch (Exception e)
            {
                MailFolderCheckResult = e.Message;
                OnPropertyChanged("MailFolderCheckResult");
            }
        }

        private void SaveEmailSettings(object parameter)
        {
            try
            {
                var passwordBox = parameter as PasswordBox;
                string encryptedUserPassword = ServerEncryptionService.Encrypt(passwordBox.Password);

                AreaService service = ServiceProvider.GetService<AreaService>();
                // Only the mail members are filled, with the password taken from the PasswordBox
                // parameter, so VatNumber is not part of this update.
                mArea applicationArea = new mArea
                {
                    EmailServer = EmailServer,
                    EmailPort = Convert.ToInt32(EmailPort),
                    EmailUserName = EmailUsername,
                    EmailPassword = encryptedUserPassword,
                    EmailFolder = EmailFolder
                };

                service.Update(applicationArea, delegate(mArea success)
                {
                    // note that nothing is done here, but it requires a callback anyway
                    return;
                }, ShowMessages);

            }
            catch (Exception e)
            {
                // Exceptions here, such as a non-numeric port, are shown as a dialog, unlike the
                // two check methods.
                ShowException(e);
            }
        }
        #endregion EMAIL ACCOUNT SERVICE

        public void OnNavigatedTo(object parameter)
        {
            VersionDescription = $"{_applicationInfoService.GetBuildName()} - {_applicationInfoService.GetVersion()}";
            Theme = _themeSelectorService.GetCurrentTheme();
            Language = _langService.GetLanguage();

            // Handlers are added on each navigation to this page and removed in OnNavigatedFrom.
            // Without that pairing, a second visit would add each handler twice.
            _identityService.LoggedOut += OnLoggedOut;
            _userDataService.UserDataUpdated += OnUserDataUpdated;
            // Loads the current user immediately. Later changes arrive through OnUserDataUpdated.
            User = _userDataService.GetUser();
        }

        public void OnNavigatedFrom()
        {
            UnregisterEvents();
        }

        private void UnregisterEvents()
        {
            _identityService.LoggedOut -= OnLoggedOut;
            _userDataService.UserDataUpdated -= OnUserDataUpdated;
        }

        private void OnSetTheme(string themeName)
        {
            // Enum.Parse throws ArgumentException unless the command parameter names an AppTheme
            // member. The match is case-sensitive.
            var theme = (AppTheme)Enum.Parse(typeof(AppTheme), themeName);
            _themeSelectorService.SetTheme(theme);
        }

        private void OnSetLanguage(string languageName)
        {
            _langService.SetLanguage(languageName);
        }

        private void OnPrivacyStatement()
        {
            _systemService.OpenInWebBrowser(_appConfig.PrivacyStatement);
        }

        private async void OnLogOut()
        {
            await _identityService.LogoutAsync();
        }

        private void OnUserDataUpdated(object sender, UserViewModel userData)
        {
            User = userData;
        }

        /// <summary>
        /// After a logout the handlers are removed, so this view model stops following user
        /// updates. A later OnNavigatedFrom removing them again does nothing, because removing a
        /// handler that is not attached has no effect.
        /// </summary>
        private void OnLoggedOut(object sender, EventArgs e)
        {
            UnregisterEvents();
        }

        private void SavePurge()
        {
            // PurgeFilesDays is text from the view, so "30" stores 30 days in the preferences
            // record, which is then written back.
            _localPreferences.PurgeDays = Convert.ToInt32(PurgeFilesDays);
            LocalDatabaseService.Update(_localPreferences);
        }

        private void PurgeFiles()
        {
            // A missing temp folder holds nothing to delete. Only top-level files are deleted;
            // subfolders are left alone.
            string[] files = Directory.Exists(RuntimePreferences.TempFilesPath) ? Directory.GetFiles(RuntimePreferences.TempFilesPath) : new string[0];

            foreach(string file in files)
            {
                File.Delete(file);
            }

            // The count is taken again after deleting, so it shows 0 unless files remained or new
            // ones appeared.
            PurgeFilesStr = UpdateFilesToPurgeCountStr();
            OnPropertyChanged("PurgeFilesStr");
        }

        private string UpdateFilesToPurgeCountStr()
        {
            // A missing folder counts as 0, so the label reads "0 " followed by the localized
            // temp-files text. Three files give "3 " plus the same text.
            int filesToPurgeCount = Directory.Exists(RuntimePreferences.TempFilesPath) ? Directory.GetFiles(RuntimePreferences.TempFilesPath).Count() : 0;
            return $"{filesToPurgeCount} {Mailroom.Language.Resources.lbl_TempFiles}";
        }

        /// <summary>
        /// Used as the success callback of GetUserAvatar. A null stream shows the default icon from
        /// the application's startup folder. Otherwise the stream is decoded into a BitmapImage.
        /// </summary>
        public void PrintAvatar(Stream avatar)
        {
            if (avatar == null) {
                Avatar = new System.Windows.Media.Imaging.BitmapImage(new Uri(System.Windows.Forms.Application.StartupPath + @"/Assets/DefaultIcon.png"));
            } else {
                System.Windows.Media.Imaging.BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = avatar;
                bitmapimage.EndInit();
                Avatar = bitmapimage;
            }
        }

        /// <summary>
        /// Does a new HTTP request for stream and (if valid) sets Avatar (returns via callback)
        /// </summary>
        public void HandleAvatarLoad()
        {
            try
            {
                AvatarService service = ServiceProvider.GetService<AvatarService>();
                service.GetUserAvatar(PrintAvatar, ShowMessages);
            }
            catch (Exception e)
            {
                // A failure before the request falls back to the default icon before the error is
                // reported.
                PrintAvatar(null);
                ShowException(e);
            }
        }

        /// <summary>
        /// Handles image selection, resizing to stream, service call to upload stream to server, and reloads Avatar
        /// </summary>
        public void HandleAvatarUpload()
        {
            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

                // The open-file filter lists every installed image encoder's extension pattern,
                // each followed by ";", under one "Image Files" entry.
                string imageFilterString = "Image Files|";
                foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
                    imageFilterString += codec.FilenameExtension + ";";

                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog()
                {
                    Filter = imageFilterString
                };

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // This stream receives the resized image and is handed to the upload.
                    MemoryStream outputStream = new MemoryStream();
                    using System.Drawing.Bitmap orginalBitmap = new System.Drawing.Bitmap(ofd.FileName);

                    // The selected file is scaled toward a 200 by 200 size before upload.
                    using var resizedBitmap = ImageHelper.ResizeImage(orginalBitmap, new System.Drawing.Size(200, 200), true);
                    // The resized image is saved in the original file's format, so the upload
                    // keeps the source encoding.
                    resizedBitmap.Save(outputStream, orginalBitmap.RawFormat);

                    AvatarService service = ServiceProvider.GetService<AvatarService>();
                    // After a successful upload, the Avatar here is reloaded from the server and
                    // the user view model is asked to refresh its own copy of the avatar.
                    service.PostUserAvatar(outputStream, delegate () {
                        HandleAvatarLoad();
                        _user.GetUserAvatar();
                    }, ShowMessages);
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Service call to delete image on server, ands reloads Avatar
        /// </summary>
        public void DeleteAvatar()
        {
            try
            {
                AvatarService service = ServiceProvider.GetService<AvatarService>();
                // On success, both avatar views are refreshed the same way as after an upload.
                service.DeleteUserAvatar(delegate () {
                    HandleAvatarLoad();
                    _user.GetUserAvatar();
                }, ShowMessages);
            }
            catch (Exception e)
            {
                ShowException(e);
            }
        }
    }
}
