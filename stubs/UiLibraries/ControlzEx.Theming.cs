// Stand-in for ControlzEx.Theming, which NuGet doesn't serve here: only the members this program
// calls. A LibraryTheme loads its ResourceDictionary and takes its Name from the dictionary's
// "Theme.Name" entry; ChangeTheme swaps that dictionary into the application's merged
// dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ControlzEx.Theming
{
    public enum ThemeSyncMode
    {
        DoNotSync,
        SyncWithAppMode,
    }

    public class LibraryThemeProvider
    {
    }

    public class LibraryTheme
    {
        public ResourceDictionary Resources { get; }
        public string Name { get; }

        /// <summary>
        /// The provider argument is ignored here, whereas ControlzEx keeps it on the theme.
        /// </summary>
        public LibraryTheme(Uri resourceAddress, LibraryThemeProvider libraryThemeProvider)
        {
            Resources = new ResourceDictionary { Source = resourceAddress };
            Name = Resources["Theme.Name"] as string;
        }
    }

    public class Theme
    {
        public string Name => LibraryTheme.Name;
        public LibraryTheme LibraryTheme { get; }

        public Theme(LibraryTheme libraryTheme)
        {
            LibraryTheme = libraryTheme;
        }
    }

    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        private readonly List<Theme> themes = new List<Theme>();

        /// <summary>
        /// This stub only stores the mode, whereas in ControlzEx SyncWithAppMode makes the theme
        /// follow the Windows app mode.
        /// </summary>
        public ThemeSyncMode ThemeSyncMode { get; set; }

        public IEnumerable<Theme> Themes => themes;

        public Theme AddLibraryTheme(LibraryTheme libraryTheme)
        {
            var theme = themes.FirstOrDefault(t => t.Name == libraryTheme.Name);
            if (theme == null) themes.Add(theme = new Theme(libraryTheme));
            return theme;
        }

        public Theme ChangeTheme(Application app, Theme newTheme)
        {
            if (newTheme == null) return null;
            var dictionaries = app.Resources.MergedDictionaries;
            foreach (var old in dictionaries.Where(d => themes.Any(t => t.LibraryTheme.Resources == d)).ToList())
            {
                dictionaries.Remove(old);
            }
            dictionaries.Add(newTheme.LibraryTheme.Resources);
            return newTheme;
        }
    }
}
