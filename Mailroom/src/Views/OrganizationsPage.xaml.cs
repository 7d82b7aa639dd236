using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para OrganizationsPage.xaml
	/// </summary>
	public partial class OrganizationsPage : Page
	{
		/// <summary>
		/// The page only binds to the view model given by the caller.
		/// </summary>
		public OrganizationsPage(OrganizationsViewModel viewModel)
		{
			InitializeComponent();

			DataContext = viewModel;
		}
	}
}
