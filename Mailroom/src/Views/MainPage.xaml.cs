using Mailroom.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para MainPage.xaml
	/// </summary>
	public partial class MainPage : Page
	{
		/// <summary>
		/// The page only binds to the view model given by the caller.
		/// </summary>
		public MainPage(MainViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
		}
	}
}
