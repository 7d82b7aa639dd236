// Stand-in for MahApps.Metro, which NuGet doesn't serve here: only the members this program
// calls. MetroWindow is a plain Window; HamburgerMenu is a list of items and a list of option
// items beside its content, raising ItemInvoked / OptionsItemInvoked (and running ItemCommand /
// OptionsItemCommand) when the user picks one.
using ControlzEx.Theming;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Empty here, so this is a plain Window without the custom title bar and window commands that
    /// MahApps' MetroWindow adds.
    /// </summary>
    public class MetroWindow : Window
    {
    }

    public class HamburgerMenuItemInvokedEventArgs : EventArgs
    {
        public object InvokedItem { get; set; }
        public bool IsItemOptions { get; set; }
    }

    public class HamburgerMenuItem : DependencyObject
    {
        /// <summary>
        /// These are plain properties here, so a Binding set on them in XAML fails; in MahApps they
        /// are dependency properties and can be bound.
        /// </summary>
        public string Label { get; set; }
        public Type TargetPageType { get; set; }
        public object Tag { get; set; }
    }

    public class HamburgerMenuGlyphItem : HamburgerMenuItem
    {
        public string Glyph { get; set; }
    }

    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty OptionsItemsSourceProperty = DependencyProperty.Register(nameof(OptionsItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(HamburgerMenu), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedOptionsItemProperty = DependencyProperty.Register(nameof(SelectedOptionsItem), typeof(object), typeof(HamburgerMenu), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ItemCommandProperty = DependencyProperty.Register(nameof(ItemCommand), typeof(ICommand), typeof(HamburgerMenu));
        public static readonly DependencyProperty OptionsItemCommandProperty = DependencyProperty.Register(nameof(OptionsItemCommand), typeof(ICommand), typeof(HamburgerMenu));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IEnumerable OptionsItemsSource { get => (IEnumerable)GetValue(OptionsItemsSourceProperty); set => SetValue(OptionsItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object SelectedOptionsItem { get => GetValue(SelectedOptionsItemProperty); set => SetValue(SelectedOptionsItemProperty, value); }
        public ICommand ItemCommand { get => (ICommand)GetValue(ItemCommandProperty); set => SetValue(ItemCommandProperty, value); }
        public ICommand OptionsItemCommand { get => (ICommand)GetValue(OptionsItemCommandProperty); set => SetValue(OptionsItemCommandProperty, value); }

        public event EventHandler<HamburgerMenuItemInvokedEventArgs> ItemInvoked;
        public event EventHandler<HamburgerMenuItemInvokedEventArgs> OptionsItemInvoked;

        /// <summary>
        /// The stub builds a fixed 200-wide pane with no hamburger button and no way to open or
        /// close it, whereas MahApps' HamburgerMenu collapses its pane behind a toggle button.
        /// </summary>
        public HamburgerMenu()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var menu = new FrameworkElementFactory(typeof(DockPanel));
            menu.SetValue(DockPanel.DockProperty, Dock.Left);
            menu.SetValue(WidthProperty, 200.0);
            menu.AppendChild(List(OptionsItemsSourceProperty, SelectedOptionsItemProperty, Dock.Bottom, true));
            menu.AppendChild(List(ItemsSourceProperty, SelectedItemProperty, Dock.Top, false));
            panel.AppendChild(menu);
            panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(HamburgerMenu)) { VisualTree = panel };
        }

        private FrameworkElementFactory List(DependencyProperty items, DependencyProperty selected, Dock dock, bool options)
        {
            var list = new FrameworkElementFactory(typeof(ListBox));
            list.SetValue(DockPanel.DockProperty, dock);
            list.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(HamburgerMenuItem.Label));
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(items.Name) { RelativeSource = RelativeSource.TemplatedParent });
            list.SetBinding(Selector.SelectedItemProperty, new Binding(selected.Name) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            list.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => Invoke(((ListBox)s).SelectedItem, options)));
            return list;
        }

        private void Invoke(object item, bool options)
        {
            if (item == null) return;
            var args = new HamburgerMenuItemInvokedEventArgs { InvokedItem = item, IsItemOptions = options };
            (options ? OptionsItemInvoked : ItemInvoked)?.Invoke(this, args);
            var command = options ? OptionsItemCommand : ItemCommand;
            if (command?.CanExecute(item) == true) command.Execute(item);
        }
    }
}

namespace MahApps.Metro.Theming
{
    /// <summary>
    /// Stand-in for MahApps' theme provider: library themes need one, it does nothing more here.
    /// </summary>
    public class MahAppsLibraryThemeProvider : LibraryThemeProvider
    {
        public static MahAppsLibraryThemeProvider DefaultInstance { get; } = new MahAppsLibraryThemeProvider();
    }
}
