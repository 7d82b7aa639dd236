/*
 * Dialog window that its view model closes by calling SetResult, which the constructor wires to
 * OnSetResult.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Mailroom.Contracts.Views;
using Mailroom.ViewModels;
using System.Windows;

namespace Mailroom.Views
{
	/// <summary>
	/// Lógica de interacción para ShellDialogWindow.xaml
	/// </summary>
	public partial class ShellDialogWindow : MetroWindow, IShellDialogWindow
    {
        public ShellDialogWindow(ShellDialogViewModel viewModel)
        {

			InitializeComponent();
            viewModel.SetResult = OnSetResult;
            DataContext = viewModel;
		}


		public Frame GetDialogFrame()
		{
			return dialogFrame;
		}

        /// <summary>
        /// Stores the result as DialogResult, the value ShowDialog returns to its caller, then
        /// closes the window.
        /// </summary>
        void OnSetResult(bool? result)
        {
            DialogResult = result;
            Close();
        }
    }
}
