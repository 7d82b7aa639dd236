using System;
using System.Windows;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Asks a yes or no question; the chosen action runs when the dialog closes.
    /// </summary>
    public partial class YesNoDialog : Window
    {
        private readonly Action _onYes;
        private readonly Action _onNo;

        public YesNoDialog(string title, string message, Action onYes, Action onNo = null)
        {
            InitializeComponent();
            Title = title;
            this.message.Text = message;
            _onYes = onYes;
            _onNo = onNo;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            _onYes?.Invoke();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            _onNo?.Invoke();
        }
    }
}
