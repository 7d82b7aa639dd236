/*
 * Opens a document window bound to a ContactViewModel, the same view model type the contact dialog
 * uses, and registers the window as that view model's Dialog.
 */
using Mailroom.ViewModels.Detail;
using MahApps.Metro.Controls;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Logica di interazione per DocumentDialog.xaml
    /// </summary>
    public partial class DocumentDialog : MetroWindow
    {
        public DocumentDialog(ContactViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.Dialog = this;
        }
        
    }
}
