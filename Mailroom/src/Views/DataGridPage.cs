/*
 * Loads its markup, then binds the page to the view model it receives.
 */
using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	public partial class DataGridPage : Page
	{
		public DataGridPage(DataGridViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
		}
	}
}
