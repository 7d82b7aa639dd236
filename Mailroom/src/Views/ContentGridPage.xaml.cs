using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
    public partial class ContentGridPage : Page
    {
        public ContentGridPage(ContentGridViewModel viewModel)
        {
            InitializeComponent();
            // Bindings in the page's XAML resolve against this view model.
            DataContext = viewModel;
        }
    }
}
