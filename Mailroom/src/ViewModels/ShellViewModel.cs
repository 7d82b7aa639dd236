using MahApps.Metro.Controls;
using Mailroom.Contracts.Services;
using Mailroom.Helpers;
using Mailroom.Language;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// The shell's menu: each item navigates to the page that PageService keys by its view model.
    /// </summary>
    public class ShellViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private HamburgerMenuItem _selectedMenuItem;
        private HamburgerMenuItem _selectedOptionsMenuItem;

        public HamburgerMenuItem SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set { Set(ref _selectedMenuItem, value); }
        }

        public HamburgerMenuItem SelectedOptionsMenuItem
        {
            get { return _selectedOptionsMenuItem; }
            set { Set(ref _selectedOptionsMenuItem, value); }
        }

        /// <summary>
        /// Each TargetPageType is matched by its FullName, both here and in OnNavigated, so it must
        /// be the view model type whose full name keys its page. The list order is the menu order.
        /// </summary>
        public ObservableCollection<HamburgerMenuItem> MenuItems { get; } = new ObservableCollection<HamburgerMenuItem>()
        {
            new HamburgerMenuGlyphItem() { Label = Resources.MailPageTitle, Glyph = "\uE715", TargetPageType = typeof(MailViewModel) },
            new HamburgerMenuGlyphItem() { Label = Resources.DepartmentsPageTitle, Glyph = "\uE716", TargetPageType = typeof(DepartmentsViewModel) },
            new HamburgerMenuGlyphItem() { Label = Resources.OrganizationsPageTitle, Glyph = "\uE731", TargetPageType = typeof(OrganizationsViewModel) },
            new HamburgerMenuGlyphItem() { Label = Resources.JournalsPageTitle, Glyph = "\uE82D", TargetPageType = typeof(JournalsViewModel) },
            new HamburgerMenuGlyphItem() { Label = Resources.MailTypePageTitle, Glyph = "\uE8EC", TargetPageType = typeof(MailTypesViewModel) },
            new HamburgerMenuGlyphItem() { Label = Resources.AutomatismPageTitle, Glyph = "\uE945", TargetPageType = typeof(AutomationsViewModel) },
        };

        public ObservableCollection<HamburgerMenuItem> OptionMenuItems { get; } = new ObservableCollection<HamburgerMenuItem>()
        {
            new HamburgerMenuGlyphItem() { Label = Resources.SettingsPageTitle, Glyph = "\uE713", TargetPageType = typeof(SettingsViewModel) },
        };

        public RelayCommand GoBackCommand { get; }
        public RelayCommand<HamburgerMenuItem> MenuItemInvokedCommand { get; }
        public RelayCommand<HamburgerMenuItem> OptionsMenuItemInvokedCommand { get; }

        public ShellViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Selection follows every navigation, including back navigation and calls made from
            // code, not only menu clicks.
            _navigationService.Navigated += OnNavigated;
            // CanGoBack is read again only when GoBackCommand raises CanExecuteChanged, which
            // OnNavigated does after each navigation.
            GoBackCommand = new RelayCommand(() => _navigationService.GoBack(), () => _navigationService.CanGoBack);
            MenuItemInvokedCommand = new RelayCommand<HamburgerMenuItem>(NavigateTo);
            OptionsMenuItemInvokedCommand = new RelayCommand<HamburgerMenuItem>(NavigateTo);
        }

        private void NavigateTo(HamburgerMenuItem item)
        {
            // A null item or an item without a target page is ignored.
            if (item?.TargetPageType != null)
            {
                _navigationService.NavigateTo(item.TargetPageType.FullName);
            }
        }

        private void OnNavigated(object sender, string viewModelName)
        {
            // Both lists are searched on every navigation, and the list without the page gets
            // null. Navigating to SettingsViewModel gives SelectedMenuItem null and
            // SelectedOptionsMenuItem the settings item, so only one menu shows a selection.
            SelectedMenuItem = MenuItems.FirstOrDefault(i => i.TargetPageType?.FullName == viewModelName);
            SelectedOptionsMenuItem = OptionMenuItems.FirstOrDefault(i => i.TargetPageType?.FullName == viewModelName);
            GoBackCommand.OnCanExecuteChanged();
        }
    }
}
