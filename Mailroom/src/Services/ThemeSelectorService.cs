/*
 * Registers four extra high-contrast library themes with the ControlzEx ThemeManager and switches
 * the application between themes by AppTheme value. The chosen value is stored as text in
 * Application.Current.Properties, where GetCurrentTheme reads it back, and ThemeChanged tells
 * listeners after each switch.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ControlzEx.Theming;
using MahApps.Metro.Theming;
using Mailroom.Contracts.Services;
using Mailroom.Models;

namespace Mailroom.Services
{
    public class ThemeSelectorService : IThemeSelectorService
    {
        private const string HcDarkTheme = "pack://application:,,,/Styles/Themes/HC.DarkBlue.xaml";
        private const string HcLightTalmelorPurpleTheme = "pack://application:,,,/Styles/Themes/HC.LightTalmelorPurple.xaml";
        private const string HcLightTalmelorBlueTheme = "pack://application:,,,/Styles/Themes/HC.LightTalmelorBlue.xaml";
        private const string HcLightTalmelorTealTheme = "pack://application:,,,/Styles/Themes/HC.LightTalmelorTeal.xaml";
        public event EventHandler ThemeChanged;

        public ThemeSelectorService()
        {
        }
        public SolidColorBrush GetColor(string colorKey)
        {
            // Returns null when the resource exists but is not a SolidColorBrush; a missing key
            // makes FindResource throw.
            return Application.Current.FindResource(colorKey) as SolidColorBrush;
        }

        public void InitializeTheme()
        {
            // Themes must be registered before SetTheme, which finds them by name.
            ThemeManager.Current.AddLibraryTheme(new LibraryTheme(new Uri(HcDarkTheme), MahAppsLibraryThemeProvider.DefaultInstance));
            ThemeManager.Current.AddLibraryTheme(new LibraryTheme(new Uri(HcLightTalmelorBlueTheme), MahAppsLibraryThemeProvider.DefaultInstance));
            ThemeManager.Current.AddLibraryTheme(new LibraryTheme(new Uri(HcLightTalmelorPurpleTheme), MahAppsLibraryThemeProvider.DefaultInstance));
            ThemeManager.Current.AddLibraryTheme(new LibraryTheme(new Uri(HcLightTalmelorTealTheme), MahAppsLibraryThemeProvider.DefaultInstance));

            var theme = GetCurrentTheme();
            SetTheme(theme);
        }

        public void SetTheme(AppTheme theme)
        {            
            if (theme == AppTheme.Default)
            {
                ThemeManager.Current.ThemeSyncMode = ThemeSyncMode.SyncWithAppMode;
                // Default maps to the theme named "TalmelorTeal"; the lookup is by exact name.
                var result = ThemeManager.Current.Themes.FirstOrDefault(q => q.Name == "TalmelorTeal");
                ThemeManager.Current.ChangeTheme(Application.Current, result);
            }
            else
            {
                ThemeManager.Current.ThemeSyncMode = ThemeSyncMode.SyncWithAppMode;
                // Any other value is matched to the theme whose name equals the enum member's
                // text.
                var namedTheme = ThemeManager.Current.Themes.FirstOrDefault(q => q.Name == $"{theme}");
                ThemeManager.Current.ChangeTheme(Application.Current, namedTheme);
            }

            // Stored before ThemeChanged fires, so handlers calling GetCurrentTheme already see
            // the new value.
            Application.Current.Properties["Theme"] = theme.ToString();

            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        public AppTheme GetCurrentTheme()
        {
            if (Application.Current.Properties.Contains("Theme"))
            {
                // A stored string that fails to parse leaves theme at default(AppTheme), the
                // enum's zero value.
                Enum.TryParse(Application.Current.Properties["Theme"].ToString(), out AppTheme theme);
                return theme;
            }

            // When nothing has been stored yet, as before the first SetTheme, this yields Default.
            return AppTheme.Default;
        }
    }
}
