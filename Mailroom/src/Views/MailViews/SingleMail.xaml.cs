/*
 * Shows a mail detail window bound to a DetailMailViewModel, with the window and its mail date
 * picker using the RuntimePreferences language. The attachment button picks a file with the
 * standard open-file dialog and passes that file's path to the view model.
 */
using Mailroom.Core.Models.Runtime;
using Mailroom.ViewModels.MailViews;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Markup;

namespace Mailroom.Views.MailViews
{
    /// <summary>
    /// Logica di interazione per SingleMail.xaml
    /// </summary>
    public partial class SingleMail : MetroWindow
    {
        public SingleMail(DetailMailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.Dialog = this;

            this.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
            dp_mail.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
        }

        private void btnAttachment_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            // ShowDialog returns a nullable bool. Only true, a confirmed pick, adds an attachment,
            // while a cancel returns false and adds nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;

                (DataContext as DetailMailViewModel)?.AddAttachment(filePath);
            }

        }

        private void ScanFile2_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
  
        }
    }
}
