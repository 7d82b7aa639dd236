/*
 * Provides an advanced mail search page bound to a MailViewModel, with the page and its date
 * pickers set to the language in RuntimePreferences. Text selected in its text boxes is forwarded
 * to the view model through ICommonMailViewModel.
 */
using Mailroom.ViewModels;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Mailroom.Core.Models.Runtime;
using System.Windows.Markup;

namespace Mailroom.Views.MailViews
{
    /// <summary>
    /// Logica di interazione per AdvanceSearchPage.xaml
    /// </summary>
    public partial class AdvanceSearchPage : Page
    {
        public AdvanceSearchPage(MailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            // The page language is set first, then each of the four date pickers is set explicitly
            // to the same language so their dates follow that culture.
            this.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
            dp_from.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
            dp_to.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
            dp_fromRef.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
            dp_toRef.Language = XmlLanguage.GetLanguage(RuntimePreferences.Language);
        }

        /// <summary>
        /// Sends the current selection on every change; the null-conditional call skips it when
        /// DataContext does not implement ICommonMailViewModel.
        /// </summary>
        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ICommonMailViewModel)?.SetSelectedText((sender as TextBox).SelectedText);
        }

    }
}
