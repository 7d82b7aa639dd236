/*
 * Backs the dialog that adds or edits a stored server connection. The first constructor prepares a
 * new entry with the delete button hidden; the second fills the fields from an existing
 * LocalConnection and wires the delete command. The handshake checks the URL and asks the area
 * service whether the area exists, keeping the returned id. Registering or deleting writes to the
 * local database, runs the reload callback and then closes Dialog, which the caller must set
 * beforehand.
 */
using System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System.Windows;
using Mailroom.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Mailroom.Language;
using Mailroom.Core.Services;
using Mailroom.Core.LocalModels;

namespace Mailroom.ViewModels
{
    public class NewConnectionViewModel : BlankViewModel
    {
        #region Fields

        private AreaService _areaService;

        private bool _connectionType;
        private System.Windows.Visibility _deleteVisiblity;

        /// <summary>
        /// False shows the local panel and true shows the remote one. Both visibility properties
        /// are raised on every set.
        /// </summary>
        public bool ConnectionType
        {
            get { return _connectionType; }
            set
            {
                _connectionType = value;
                this.OnPropertyChanged("ConnectionType");
                this.OnPropertyChanged("LocalPanelVisibility");
                this.OnPropertyChanged("RemotePanelVisibility");
            }
        }
        #endregion

        #region properties
        public Visibility DeleteVisiblity
        {
            get { return _deleteVisiblity; }
            set
            {
                Set(ref _deleteVisiblity, value);
                this.OnPropertyChanged("DeleteVisiblity");
            }
        }

        public Visibility LocalPanelVisibility
        {
            get
            {
                if (!_connectionType)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public Visibility RemotePanelVisibility
        {
            get
            {
                if (!_connectionType)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region Private Properties
        private string _statusMessage;
        private Action _reloadAction;
        #endregion

        #region commands
        public RelayCommand Command_ServerHandshake { get; private set; }
        public RelayCommand Command_RegisterConnection { get; private set; }
        public RelayCommand Command_DeleteConnection { get; private set; }

        #endregion

        #region Public properties
        public string LocalUrl { get; set; }
        public string Designation { get; set; }
        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Window closed after register or delete. It must be assigned before those commands run.
        /// </summary>
        public System.Windows.Window Dialog { get; set; }
        #endregion

        #region Constructor
        public NewConnectionViewModel(AreaService areaService, Action reloadAction)
            : base()
        {
            _areaService = areaService;
            _reloadAction = reloadAction;
            // Command_DeleteConnection is left unset in this constructor, since a new entry has
            // nothing to delete.
            Command_ServerHandshake = new RelayCommand(ServerHandshake, () => { return true; });
            Command_RegisterConnection = new RelayCommand(RegisterConnection, () => { return true; });
            _deleteVisiblity = Visibility.Hidden;
            OnPropertyChanged("DeleteVisiblity");
        }
        private LocalConnection _local;
        /// <summary>
        /// Area id from the last handshake. It stays Guid.Empty until a handshake finds the area.
        /// </summary>
        private Guid _areaId;

        /// <summary>
        /// Used when editing. The delete visibility keeps the enum's default of Visible, unless the
        /// URI equals the built-in default host string, which hides it.
        /// </summary>
        public NewConnectionViewModel(AreaService areaService, Action reloadAction, LocalConnection local)
            : base()
        {
            _areaService = areaService;
            _reloadAction = reloadAction;
            Command_ServerHandshake = new RelayCommand(ServerHandshake, () => { return true; });
            Command_RegisterConnection = new RelayCommand(RegisterConnection, () => { return true; });
            Command_DeleteConnection = new RelayCommand(DeleteConnection, () => { return true; });

            this.LocalUrl = local.Uri;
            this.Designation = local.Designation;
            _local = local;
            OnPropertyChanged("LocalUrl");
            if (this.LocalUrl == "https://default-host.example/")
                _deleteVisiblity = Visibility.Hidden;
        }
        #endregion

        #region command methods
        private async void ServerHandshake()
        {
            // Only absolute, well-formed URLs are sent to the server.
            if (!Uri.IsWellFormedUriString(LocalUrl, UriKind.Absolute))
            {
                StatusMessage = Resources.msg_InvalidUrl;
                return;
            }

            StatusMessage = Resources.msg_NewConnectionAttemptingHandshake;

            // The callback stores the id it receives. Guid.Empty means the area was not found, and
            // that empty id is still kept.
            await _areaService.ExistsArea(LocalUrl, Designation, (result) => 
            {
                _areaId = result;
                StatusMessage = (result != Guid.Empty) ? Resources.msg_NewConnectionHandshakeSuccessful : Resources.msg_NewConnectionAreaDoesNotExist;
            });
            
        }

        private void RegisterConnection()
        {
            StatusMessage = Resources.msg_NewConnectionAttemptingHandshake;
            if (!Uri.IsWellFormedUriString(LocalUrl, UriKind.Absolute))
            {
                StatusMessage = Resources.msg_InvalidUrl;
                return;
            }

            // Makes sure the connections table exists before writing.
            LocalDatabaseService.CreateTable<LocalConnection>();

            //Temos de verificar se o utilizador esta a editar um link
            if (_local != null)
            {
                _local.Designation = Designation;
                _local.Uri = LocalUrl;
                // An edit keeps the stored area id unless a handshake in this dialog returned a
                // non-empty one. A new entry takes _areaId as it is, which is Guid.Empty when no
                // handshake succeeded.
                if (_areaId != Guid.Empty) _local.AreaId = _areaId;
                LocalDatabaseService.Update(_local);
            }
            else
                LocalDatabaseService.Add<LocalConnection>(
                new LocalConnection() { Id = Guid.NewGuid(), Designation = Designation, Uri = LocalUrl, AreaId = _areaId });

            // The owner's reload runs before the window closes.
            _reloadAction();
            Dialog.Close();
        }
        private void DeleteConnection()
        {
            LocalDatabaseService.CreateTable<LocalConnection>();

            // Only reachable through the editing constructor, where _local is set.
            LocalDatabaseService.Delete(_local);

            _reloadAction();
            Dialog.Close();
        }


        #endregion
    }
}
