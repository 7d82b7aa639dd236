using Mailroom.ViewModels;
using Mailroom.Views.MailViews;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para MailPage.xaml
	/// </summary>
	public partial class MailPage : Page
	{
		CategoryNavigationPage categoryNavigationPage;
		AdvanceSearchPage advanceSearchPage;

		public MailPage(MailViewModel viewModel)
		{
			InitializeComponent();
			this.DataContext = viewModel;
			
			// Both side pages share this page's view model, so navigation and search act on the
			// same state.
			categoryNavigationPage = new CategoryNavigationPage(viewModel);
			advanceSearchPage = new AdvanceSearchPage(viewModel);
			HandleSideBar();
		}

		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			HandleSideBar();
		}

		/// <summary>
		/// The side frame shows the advanced search while its toggle is on, the category
		/// navigation otherwise.
		/// </summary>
		private void HandleSideBar()
		{
			sideContent.Content = AdvancedSearchToggle.IsChecked == true ? advanceSearchPage : categoryNavigationPage;
		}

		private void ExtraActions_Click(object sender, RoutedEventArgs e)
		{
			var button = (Button)sender;

			// A context menu sits outside the page's visual tree, so it is handed the page's
			// DataContext explicitly. Handled keeps the click from bubbling further.
			button.ContextMenu.IsOpen = true;
			button.ContextMenu.DataContext = DataContext;

			e.Handled = true;
		}
	}
}
