/*
 * Although named a page, this is a MetroWindow bound to an ImportFolderViewModel. It gives the
 * view model a reference to the window before setting the DataContext, the reverse of the order
 * the dialogs use.
 */
using System.Windows;
using Mailroom.ViewModels;
using Mailroom.ViewModels.MailViews;
using MahApps.Metro.Controls;

namespace Mailroom.Views.MailViews
{
    /// <summary>
    /// Logica di interazione per ImportFolderPage.xaml
    /// </summary>
    public partial class ImportFolderPage : MetroWindow
    {
        public ImportFolderPage(ImportFolderViewModel context)
        {
            InitializeComponent();
            context.Dialog = this;
            this.DataContext = context;
        }
    }
}
