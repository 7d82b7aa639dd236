using Mailroom.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para MasterDetailPage.xaml
	/// </summary>
	public partial class MasterDetailPage : Page
	{
		/// <summary>
		/// The page only binds to the view model given by the caller, which owns the master and
		/// detail state.
		/// </summary>
		public MasterDetailPage(MasterDetailViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
		}
	}
}
