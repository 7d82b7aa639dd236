using Mailroom.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.Views.MailViews
{
    /// <summary>
    /// Interaction logic for CategoryNavigationPage.xaml
    /// </summary>
    public partial class CategoryNavigationPage : Page
    {
        public CategoryNavigationPage(MailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void SideNavigation_Drop(object sender, DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                var guid = (Guid)e.Data.GetData(DataFormats.StringFormat);
            }

            // Marking the drop handled stops it from bubbling further, whether or not string data
            // was present.
            e.Handled = true;
        }
    }
}
