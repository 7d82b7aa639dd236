using Mailroom.ViewModels;
using Mailroom.ViewModels.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mailroom.Views.MailViews
{
    /// <summary>
    /// Interaction logic for CategoryNavigationPage.xaml
    /// </summary>
    public partial class CategoryNavigationPage : Page
    {
        public CategoryNavigationPage(MailViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// A click on an archive folder shows the mails filed in it, also when it is the folder
        /// already selected in its tree.
        /// </summary>
        private void ArchiveFolder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ArchiveTreeStructureViewModel folder)
                ((MailViewModel)DataContext).HandleSelected(folder.Id, MailViewModel.SelectedType.Archive);
        }

        /// <summary>
        /// The mail list's drag hands over the ids of the dragged mails, joined by '|', as "Id".
        /// Dropped on a department or organization they are filed under it; dropped on one of its
        /// archive folders, in that folder.
        /// </summary>
        private void SideNavigation_Drop(object sender, DragEventArgs e)
        {
            base.OnDrop(e);
            var target = FindTarget(e.OriginalSource as DependencyObject);
            if (e.Data.GetDataPresent("Id") && target.HasValue)
            {
                var viewModel = (MailViewModel)DataContext;
                foreach (var id in ((string)e.Data.GetData("Id")).Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (target.Value.isFolder)
                        viewModel.SetMailToArchivePath(Guid.Parse(id), target.Value.id);
                    else
                        viewModel.SetMailToArchiveEntity(Guid.Parse(id), target.Value.id);
                }
            }

            // Marking the drop handled stops it from bubbling further, whether or not mail ids
            // were present.
            e.Handled = true;
        }

        /// <summary>
        /// The archive folder (a TextBlock tagged with its id) or the department or organization
        /// (a StackPanel tagged with its id) under the drop point.
        /// </summary>
        private static (Guid id, bool isFolder)? FindTarget(DependencyObject element)
        {
            for (; element != null; element = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element))
            {
                if (element is FrameworkElement fe && fe.Tag is Guid id)
                {
                    return (id, fe is TextBlock);
                }
            }
            return null;
        }
    }
}
