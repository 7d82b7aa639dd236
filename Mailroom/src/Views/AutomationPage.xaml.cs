/*
 * Binds the page to the view model it receives, set as its data context before the markup loads.
 */
using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	public partial class AutomationPage : Page
	{
		public AutomationPage(AutomationsViewModel viewModel)
		{
			this.DataContext = viewModel;
			this.InitializeComponent();
		}
	}
}
