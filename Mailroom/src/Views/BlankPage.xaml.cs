using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Interaction logic for BlankPage.xaml
	/// </summary>
	public partial class BlankPage : Page
	{
		public BlankPage(TestViewModel viewModel)
		{
			// InitializeComponent runs first here; bindings see a null DataContext until the next
			// line assigns it.
			this.InitializeComponent();
			DataContext = viewModel;
		}
	}
}
