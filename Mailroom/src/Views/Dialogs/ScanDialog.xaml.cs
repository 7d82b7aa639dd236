/*
 * Binds a scan window to a ScanViewModel but, unlike the other dialogs, never gives the view model
 * a reference to the window.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Mailroom.Core.Models.Runtime;
using Mailroom.ViewModels;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Logica di interazione per ScanDialog.xaml
    /// </summary>
    public partial class ScanDialog : MetroWindow
    {
        public ScanDialog(ScanViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Closing is handled here in code-behind, since the constructor passes no window reference
        /// to the view model.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
