/*
 * Main window bound to the shell view model; it exposes its frame for page navigation and lets
 * callers show or close it through IShellWindow.
 */
using Mailroom.ViewModels;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using Mailroom.Contracts.Views;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para ShellWindow.xaml
	/// </summary>
	public partial class ShellWindow : MetroWindow, IShellWindow
	{
		public ShellWindow(ShellViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
		}

		public Frame GetNavigationFrame()
		{
			return shellFrame;
		}

		public void ShowWindow()
		{
			Show();
		}

		public void CloseWindow()
		{
			Close();
		}
	}
}
