// Stand-in for MaterialDesignThemes and MaterialDesignExtensions, which NuGet doesn't serve
// here: only the navigation item types and the icon names this program uses.
using System.ComponentModel;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        FileDocument,
    }
}

namespace MaterialDesignExtensions.Model
{
    using MaterialDesignThemes.Wpf;

    public abstract class BaseNavigationItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public string Label { get; set; }
        public PackIconKind Icon { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class FirstLevelNavigationItem : BaseNavigationItem
    {
    }
}
