/*
 * Gives a shell dialog a close command that passes true to the SetResult delegate, which the
 * dialog's owner must assign before closing.
 */
using System;
using System.Windows.Input;
using Mailroom.Helpers;

namespace Mailroom.ViewModels
{
    public class ShellDialogViewModel : BaseViewModel
    {
        private ICommand _closeCommand;
        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(OnClose));

        public Action<bool?> SetResult { get; set; }

        public ShellDialogViewModel()
        {

        }

        private void OnClose()
        {
            bool result = true;
            SetResult(result);
        }
    }
}
