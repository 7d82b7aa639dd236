/*
 * WPF settings page that builds its XAML-defined controls and binds them to a view model supplied
 * by the caller.
 */
using System.Windows;
using System.Windows.Controls;
using Mailroom.ViewModels;

namespace Mailroom.Views
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage(SettingsViewModel viewModel)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve their paths against this view model.
            DataContext = viewModel;
        }
    }
}
