/*
 * Opens a user edit window bound to a UserViewModel and stores the window in the view model's
 * Dialog property, as UserDialog does.
 */
using Mailroom.ViewModels.Detail;
using MahApps.Metro.Controls;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Logica di interazione per EditUserDialog.xaml
    /// </summary>
    public partial class EditUserDialog : MetroWindow
    {
        public EditUserDialog(UserViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.Dialog = this;
        }
        
    }
}
