/*
 * Loads the page markup, then uses the received view model as data context.
 */
using Mailroom.ViewModels;
using System.Windows.Controls;

namespace Mailroom.Views
{
	public partial class DocumentsPage : Page
	{
		public DocumentsPage(DocumentsViewModel viewModel)
		{
			this.InitializeComponent();
			DataContext = viewModel;
		}
	}
}
