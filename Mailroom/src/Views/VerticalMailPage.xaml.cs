/*
 * Mail list page whose handlers save attachments, report selected text, delete the selected mails
 * as a batch and open an extra-actions menu, all through the ICommonMailViewModel set as
 * DataContext. It also starts drag and drop: the message view carries the selected mail id as a
 * string, the list carries every selected id under an "Id" format, and the feedback handler picks
 * the cursor from the effects the target allows.
 */
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using Mailroom.Core.Models;
using Mailroom.Core.Models.Runtime;
using Mailroom.ViewModels;
using Mailroom.ViewModels.MailViews;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Mailroom.Views
{
    /// <summary>
    /// Lógica de interacción para VerticalMailPage.xaml
    /// </summary>
    public partial class VerticalMailPage : Page
    {
        public VerticalMailPage(ICommonMailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Bound dates and numbers follow the culture of the stored language preference.
            Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
        }

        private void DownloadAttachment_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // Cancelling the folder picker skips the download; otherwise the clicked button's Tag
            // supplies the attachment id.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Guid id = (Guid)((Button)sender).Tag;
                var path = dlg.SelectedPath;
                (DataContext as ICommonMailViewModel)?.DownloadAttachTo(id, path);
            }
        }

        private void MailView_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Any exception while reading the selection or running the drag is discarded, so
                // the move ends without a drag.
                try
                {
                    var dataObject = new DataObject();

                    // The id of the Selected mail is taken from the sender's DataContext, not the
                    // page's, and travels as plain text.
                    dataObject.SetData(DataFormats.StringFormat, ((CommonMailViewModel)((FrameworkElement)sender).DataContext).Selected.Id);

                    DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                }
                catch (Exception)
                {
                }
            }
        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ICommonMailViewModel)?.SetSelectedText((sender as TextBox).SelectedText);
        }

        private void Mail_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var dataObject = new DataObject();

                List<Guid> selectedMails = new List<Guid>();
                foreach (DetailMailViewModel item in ((ListView)sender).SelectedItems)
                {
                    selectedMails.Add(item.Id);
                }

                // Ids are joined with '|', so two selected mails give one string "<id1>|<id2>"
                // that a receiver must split on '|'.
                dataObject.SetData("Id", string.Join('|', selectedMails));

                DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Copy wins over Move when both are allowed. Turning the default cursors off and Handled
        /// stop WPF from replacing the cursor set here.
        /// </summary>
        private void Mail_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);

            if (e.Effects.HasFlag(DragDropEffects.Copy))
            {
                Mouse.SetCursor(Cursors.Cross);
            }
            else if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(Cursors.Pen);
            }
            else
            {
                // When the target allows neither copy nor move, the No cursor shows that a drop
                // there is refused.
                Mouse.SetCursor(Cursors.No);
            }

            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Without selected mails, DeleteBatch is not called; otherwise every selected item is
            // copied into a list of DetailMailViewModel before the call.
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

        /// <summary>
        /// The menu gets the page's DataContext before it opens, so its bindings resolve against
        /// the mail view model.
        /// </summary>
        private void ExtraActions_Click(object sender, RoutedEventArgs e)
        {
            ((Control)sender).ContextMenu.DataContext = DataContext;
            ((Control)sender).ContextMenu.IsOpen = true;
        }
    }
}
