/*
 * Loads the page markup, then sets the supplied view model as its data context, so bindings in the
 * markup resolve against it.
 */
using Mailroom.Core.Models;
using Mailroom.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Interaction logic for ContentGridDetailPage.xaml
	/// </summary>
	public partial class ContentGridDetailPage : Page
	{


		public ContentGridDetailPage(ContentGridDetailViewModel viewModel)
		{
			this.InitializeComponent();
			DataContext = viewModel;
		}
	}
}
