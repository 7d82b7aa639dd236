/*
 * Connection settings window that gives its view model a reference to itself as Dialog before
 * binding to it.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Mailroom.ViewModels;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para NewConnection.xaml
	/// </summary>
	public partial class NewConnection : MetroWindow
	{
		public NewConnection(NewConnectionViewModel viewModel)
		{
			InitializeComponent();

			viewModel.Dialog = this;

			DataContext = viewModel;
		}
	}
}
