/*
 * Mail types page whose view model becomes its DataContext before InitializeComponent builds the
 * XAML.
 */
using Mailroom.ViewModels;
using System.Windows.Controls;
using MailTypesViewModel = Mailroom.ViewModels.MailTypesViewModel;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para TypesPage.xaml
	/// </summary>
	public partial class TypesPage : Page
	{
		public TypesPage(MailTypesViewModel viewModel)
		{
			DataContext = viewModel;

			InitializeComponent();
		}
	}
}
