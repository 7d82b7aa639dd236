/*
 * Passes user actions on a mail list page to the ICommonMailViewModel set as DataContext: saving
 * an attachment to a folder the user picks, reporting the text selected in a text box, and
 * deleting all selected mails in one batch. Each handler reaches the view model through an
 * as-cast, so any other DataContext makes the action do nothing.
 */
using System;
using System.Windows;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using System.Windows.Controls;
using Mailroom.ViewModels;
using Mailroom.Core.Models.Runtime;
using System.Windows.Markup;
using System.Collections.Generic;
using Mailroom.ViewModels.MailViews;

namespace Mailroom.Views
{
    /// <summary>
    /// Lógica de interacción para HorizontalMailPage.xaml
    /// </summary>
    public partial class HorizontalMailPage : Page
    {
        public HorizontalMailPage(ICommonMailViewModel viewModel)
		{
            InitializeComponent();
            DataContext = viewModel;
            // Bound dates and numbers on this page are formatted in the culture named by the
            // stored language preference.
            Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
        }

        private void DownloadAttachment_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Guid id = (Guid)((Button)sender).Tag;
                var path = dlg.SelectedPath;
                (DataContext as ICommonMailViewModel)?.DownloadAttachTo(id, path);
            }
        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ICommonMailViewModel)?.SetSelectedText((sender as TextBox).SelectedText);
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, DeleteBatch is not called.
            if (MailView.SelectedItems.Count > 0)
            {
                List<DetailMailViewModel> selectedMails = new List<DetailMailViewModel>();
                foreach (DetailMailViewModel item in MailView.SelectedItems)
                {
                    selectedMails.Add(item);
                }
                (DataContext as ICommonMailViewModel)?.DeleteBatch(selectedMails);
            }
        }
    }
}
