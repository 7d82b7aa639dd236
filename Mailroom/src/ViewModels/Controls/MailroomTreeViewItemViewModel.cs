using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels.Controls
{
    public enum MailroomTreeViewItemType
    {
        Folder,
        File
    }

    /// <summary>
    /// A folder or file of the import dialog's tree; ticking one tells the dialog.
    /// </summary>
    public class MailroomTreeViewItemViewModel : BaseViewModel
    {
        private readonly Action _selectionChanged;
        private bool _isSelected;
        private bool _isExpanded;

        public string Path { get; }
        public string Name { get; }
        public DateTime DateOfCreation { get; }
        public MailroomTreeViewItemType Type { get; }
        public ObservableCollection<MailroomTreeViewItemViewModel> Items { get; } = new ObservableCollection<MailroomTreeViewItemViewModel>();

        public MailroomTreeViewItemViewModel(string path, string name, DateTime dateOfCreation, MailroomTreeViewItemType type, Action selectionChanged)
        {
            Path = path;
            Name = name;
            DateOfCreation = dateOfCreation;
            Type = type;
            _selectionChanged = selectionChanged;
        }

        /// <summary>
        /// Set by the user: the dialog recomputes its previews.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                Set(ref _isSelected, value);
                _selectionChanged?.Invoke();
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { Set(ref _isExpanded, value); }
        }

        /// <summary>
        /// Selects a folder without telling the dialog.
        /// </summary>
        public void SeteDirectoryToSelected(bool selected)
        {
            _isSelected = selected;
            OnPropertyChanged(nameof(IsSelected));
        }

        /// <summary>
        /// Selects a folder and everything under it without telling the dialog.
        /// </summary>
        public void SetDirectoryCascadeToSelected(bool selected)
        {
            SeteDirectoryToSelected(selected);
            foreach (var item in Items)
            {
                item.SetDirectoryCascadeToSelected(selected);
            }
        }

        private bool HasSelection => IsSelected || Items.Any(i => i.HasSelection);

        /// <summary>
        /// A folder is open when something under it is selected.
        /// </summary>
        public void UpdateExpandedStatus()
        {
            IsExpanded = Items.Any(i => i.HasSelection);
        }
    }
}
