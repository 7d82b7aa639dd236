/*
 * Drives the login page: it picks a server connection, signs the user in through IdentityService,
 * and stores the last connection in a local database, plus the username when asked to. The
 * constructor sets runtime defaults, creates the local tables, builds the connection list and
 * restores saved preferences. Connections holds a fixed preset server first, then the stored
 * connections, then an entry with an empty Id that opens the new-connection dialog when selected.
 * OnLogin fills in a missing area, logs in, maps the result to a status message and saves
 * preferences.
 */
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Runtime;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Language;
using Mailroom.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.ViewModels
{
    public class LogInViewModel : BaseViewModel
    {
        // Properties -----

        private readonly IdentityService _identityService;

        private string _statusMessage;
        private bool _isBusy;
        private RelayCommand<object> _loginCommand;
        private LocalConnection _selected;
        private RelayCommand _LoginRememberPasswordCommand;
        private ObservableCollection<LocalConnection> _connections;

        /// <summary>
        /// Defaults are set before any connection is selected; selecting a real connection then
        /// overwrites BaseUri and AreaId. Temporary files go to a folder under the application base
        /// directory.
        /// </summary>
        public LogInViewModel(IdentityService identityService)
        {
            RuntimePreferences.BaseUri = "http://localhost";
            RuntimePreferences.AreaId = Guid.Empty;
            RuntimePreferences.TempFilesPath = AppContext.BaseDirectory + "dsTempFiles";
            _connections = new ObservableCollection<LocalConnection>();

            _identityService = identityService;

            ConfigureInitialDatabase();
            LoadConnections();

            // Load the last logged user and connection
            LocalDatabaseService.CreateTable<LocalPreferences>(false);
            LocalPreferences preferences = LocalDatabaseService.FindFirst<LocalPreferences>();

            if (preferences != null)
            {
                var con = _connections.FirstOrDefault(q => q.Id == preferences.LastUsedConnection);
                // The empty-Id check keeps the new-connection entry from being restored, since
                // selecting it would open the dialog during construction.
                if (con != null && con.Id != Guid.Empty) { Selected = con; }
                else { Selected = _connections.First(); } // First element will be the SERVER PRESET if none is selected

                IsRememberPassword = preferences.RememberUsername;
                // EmailLogin has no notifying setter, so the restored username is announced by
                // hand.
                if (preferences.RememberUsername)
                {
                    RuntimePreferences.UserName = preferences.Username;
                    EmailLogin = preferences.Username;
                    OnPropertyChanged("EmailLogin");
                }
            }
            else { Selected = _connections.First(); }
        }

        private void ConfigureInitialDatabase()
        {
            LocalDatabaseService.CreateTable<LocalPreferences>(false);
            LocalDatabaseService.CreateTable<LocalConnection>(false);
        }

        #region Login Command

        public ObservableCollection<LocalConnection> Connections 
        { 
            get => _connections;
            set { _connections = value; OnPropertyChanged("Connections"); }
            
        }

        public string EmailLogin { get; set; }

        public string StatusMessage { get => _statusMessage; set => Set(ref _statusMessage, value); }
        /// <summary>
        /// Each change re-evaluates LoginCommand, which is disabled while busy.
        /// </summary>
        public bool IsBusy { get => _isBusy; set { Set(ref _isBusy, value); LoginCommand.OnCanExecuteChanged(); } }
        public bool IsRememberPassword { get; set; }

        public RelayCommand<object> LoginCommand { 
            // The command is created on first access and reused afterwards.
            get => _loginCommand ?? (_loginCommand = new RelayCommand<object>(OnLogin, (parameter) => !IsBusy)); 
        }

        /// <summary>
        /// Expects the PasswordBox as parameter and does nothing without a selected connection. The
        /// username and the encrypted password go into RuntimePreferences before LoginAsync is
        /// awaited.
        /// </summary>
        private async void OnLogin(object parameter)
        {
            if (Selected == null) { return; }
            var passwordBox = parameter as PasswordBox;

            IsBusy = true;
            StatusMessage = string.Empty;

            Core.Models.Runtime.RuntimePreferences.UserName = EmailLogin;
            Core.Models.Runtime.RuntimePreferences.Password = ServerEncryptionService.Encrypt(passwordBox.Password);

            // A connection saved without Test has no area yet: it is looked up first, as Test does.
            if (Selected.AreaId == Guid.Empty)
            {
                // A failed lookup is ignored. AreaId then stays empty, but it is still copied into
                // RuntimePreferences and the connection is stored.
                try { await new AreaService().ExistsArea(Selected.Uri, Selected.Designation, id => Selected.AreaId = id); }
                catch (Exception) { }
                RuntimePreferences.AreaId = Selected.AreaId;
                LocalDatabaseService.Update(Selected);
            }

            LoginResultType loginResult = await _identityService.LoginAsync();

            // Turns the login result into the text shown to the user; an empty text means no
            // message.
            StatusMessage = GetStatusMessage(loginResult);

            // Save the last logged user and connection
            LocalPreferences preferences = LocalDatabaseService.FindFirst<LocalPreferences>();
            // Preferences are saved after every attempt, whatever its result. The row is created
            // on first use and updated after that.
            if (preferences == null) 
            {
                preferences = new LocalPreferences() { Id = Guid.NewGuid() };
                LocalDatabaseService.Add<LocalPreferences>(preferences);
            }

            preferences.RememberUsername = IsRememberPassword;
            // The username is kept only when remembering is chosen; otherwise it is stored as
            // null.
            preferences.Username = IsRememberPassword ? RuntimePreferences.UserName : null;

            preferences.LastUsedConnection = _selected.Id;

            LocalDatabaseService.Update<LocalPreferences>(preferences);

            IsBusy = false;
        }

        public RelayCommand LoginRememberPasswordCommand
        {
            get => _LoginRememberPasswordCommand ?? (_LoginRememberPasswordCommand = new RelayCommand(OnLoginRememberPassword, () => !IsBusy));
        }

        /// <summary>
        /// Sends a password recovery request for EmailLogin. Success shows nothing, failures are
        /// shown as messages, and the busy flag blocks both commands meanwhile.
        /// </summary>
        private async void OnLoginRememberPassword()
        {
            IsBusy = true;
            StatusMessage = string.Empty;

            await _identityService.RecoverPassword(EmailLogin, 
                () => {},
                (message) => { ShowMessages(message); });

            IsBusy = false;
        }

        /// <summary>
        /// Success, TenantNotFound and any unlisted result give an empty status, so no message
        /// appears. UnknownError is reported as no network being available.
        /// </summary>
        private string GetStatusMessage(LoginResultType loginResult)
        {
            switch (loginResult)
            {
                case LoginResultType.Unauthorized:
                    return Resources.msg_StatusUnauthorized;
                case LoginResultType.UnknownError:
                    return Resources.msg_StatusNoNetworkAvailable; 
                case LoginResultType.Fail:
                    return Resources.msg_StatusLoginFails;
                case LoginResultType.InvalidLicense:
                    return Resources.msg_StatusInvalidLicense;
                case LoginResultType.Success:
                case LoginResultType.TenantNotFound:
                default:
                    return string.Empty;
            }
        }

        #endregion Login Command

        #region Services

        /// <summary>
        /// Rebuilds the list from scratch. It is also passed to the connection dialog as its
        /// callback, so a saved connection shows up. The preset's fixed Id lets it be restored as
        /// the last used connection just like stored entries.
        /// </summary>
        private void LoadConnections()
        {
            _connections = new ObservableCollection<LocalConnection>();

            // Create the LocalConnection table
            LocalDatabaseService.CreateTable<LocalConnection>(false);

            // Creates the first preset entry -> default server
            _connections.Add(new LocalConnection() { Id = new Guid("b1b2321e-20dd-4cd8-bc80-15f92d03706a"), Designation = "talmeRel Server", Uri = "https://mailroom.example/", IsLocal = false });

            // Load Local Connections
            List<LocalConnection> _localConnections = LocalDatabaseService.FindAll<LocalConnection>();
            foreach (LocalConnection item in _localConnections) { _connections.Add(item); }

            // Create a final entry so the user can create a new connection
            _connections.Add(new LocalConnection() { Id = Guid.Empty, Designation = Resources.lbl_NewConnection, IsLocal = false });

            // _connections is replaced without going through the property setter, so the change is
            // announced here.
            OnPropertyChanged("Connections");
        }

        #endregion Services

        /// <summary>
        /// Null is ignored. Picking the entry with an empty Id stores it and opens the
        /// new-connection dialog; any other connection becomes the target for login.
        /// </summary>
        public LocalConnection Selected 
        { 
            get => _selected; 
            set
            {
                if (value != null)
                {
                    Set(ref _selected, value);

                   
                    if (_selected.Id == Guid.Empty) { OpenConnectionDialog(_selected); }
                    else { RuntimePreferences.BaseUri = _selected.Uri; RuntimePreferences.AreaId = _selected.AreaId; }
                }
            }
        }

        /// <summary>
        /// Shows the modal connection dialog for a new connection, passing LoadConnections so the
        /// list refreshes after a save. The call blocks until the dialog closes.
        /// </summary>
        private void OpenConnectionDialog(LocalConnection lc)
        {
            if (lc.Id == Guid.Empty)
            { 
                NewConnection newConnectionWindow = new NewConnection(new NewConnectionViewModel(new AreaService(), LoadConnections));
                newConnectionWindow.ShowDialog();
            }
            else 
            {
                NewConnection newConnectionWindow = new NewConnection(new NewConnectionViewModel(new AreaService(), LoadConnections));
                newConnectionWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Edits the currently selected connection
        /// </summary>
        public void EditConnection()
        {
            // Passing Selected makes the dialog edit that connection instead of creating one.
            NewConnection newConnectionWindow = new NewConnection(new NewConnectionViewModel(new AreaService(), LoadConnections, Selected));
            newConnectionWindow.ShowDialog();
        }

        /// <summary>
        /// True when EmailLogin already holds text, for example a username restored from
        /// preferences.
        /// </summary>
        internal bool IsFocusedOnPassword()
        {
            return !string.IsNullOrEmpty(EmailLogin);
        }
    }
}
