/*
 * Sets the received view model as data context, then loads the page markup.
 */
using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	public partial class DepartmentsPage : Page
	{
		public DepartmentsPage(DepartmentsViewModel viewModel)
		{
			this.DataContext = viewModel;
			this.InitializeComponent();
		}
	}
}
