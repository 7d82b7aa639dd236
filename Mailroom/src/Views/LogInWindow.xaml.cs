/*
 * Login window that puts the first focus on the password box when the view model asks for it,
 * otherwise on the email box. Enter moves focus from email to password to the login button, and F2
 * asks the view model to edit the connection.
 */
using System.Windows;
using System.Windows.Input;
using Mailroom.Contracts.Views;
using Mailroom.ViewModels;
using MahApps.Metro.Controls;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para LogInWindow.xaml
	/// </summary>
	public partial class LogInWindow : MetroWindow, ILogInWindow
	{
		public LogInWindow(LogInViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;

			if (viewModel.IsFocusedOnPassword())
				PWDLogin.Focus();
			else
				EmailLogin.Focus();
		}

		public void ShowWindow()
		{
			Show();
		}

		public void CloseWindow()
		{
			Close();
		}

		private void EmailLogin_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				PWDLogin.Focus();
		}

		private void PWDLogin_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				LoginButton.Focus();
		}

		private void MetroWindow_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F2)
			{
				((LogInViewModel)DataContext).EditConnection();
			}
		}
	}
}
