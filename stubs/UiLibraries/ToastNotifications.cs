// Stand-in for ToastNotifications, which NuGet doesn't serve here: only what the program's
// WindowsNotificationService calls. A message shows as a small toast window in the chosen corner
// of the parent window and closes when its lifetime ends; past the maximum count the oldest one
// closes first, and disposing the notifier closes the rest.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
    }

    public class MessageOptions
    {
        public bool FreezeOnMouseEnter { get; set; }
        public bool UnfreezeOnMouseLeave { get; set; }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public class WindowPositionProvider
    {
        private readonly Window parentWindow;
        private readonly Corner corner;
        private readonly double offsetX;
        private readonly double offsetY;

        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            this.parentWindow = parentWindow;
            this.corner = corner;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        /// <summary>
        /// The top-left point of a toast of the given size, the index-th one stacked from the
        /// corner.
        /// </summary>
        public Point GetPosition(Size size, int index)
        {
            bool left = corner == Corner.TopLeft || corner == Corner.BottomLeft;
            bool top = corner == Corner.TopLeft || corner == Corner.TopRight;
            double x = left ? parentWindow.Left + offsetX : parentWindow.Left + parentWindow.ActualWidth - size.Width - offsetX;
            double step = (size.Height + 5) * index;
            double y = top ? parentWindow.Top + offsetY + step : parentWindow.Top + parentWindow.ActualHeight - size.Height - offsetY - step;
            return new Point(x, y);
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public int Count { get; private set; }

        public static MaximumNotificationCount FromCount(int count)
        {
            return new MaximumNotificationCount { Count = count };
        }
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeSpan NotificationLifetime { get; }
        public MaximumNotificationCount MaximumNotificationCount { get; }

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }
    }
}

namespace ToastNotifications
{
    public class Notifier : IDisposable
    {
        private readonly NotifierConfiguration configuration = new NotifierConfiguration();
        private readonly List<Window> open = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure(configuration);
        }

        public void Show(string message, Brush background, MessageOptions options)
        {
            configuration.Dispatcher.Invoke(() =>
            {
                if (open.Count >= configuration.LifetimeSupervisor.MaximumNotificationCount.Count) open[0].Close();
                // Each message gets its own top-level window here, whereas ToastNotifications
                // shows all of a notifier's messages stacked in one shared window.
                var toast = new Window
                {
                    WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true,
                    Width = 300, Height = 70, Background = background,
                    Content = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) },
                };
                // The toast is placed once, from the number open at this moment. It stays put when
                // the parent window moves or an earlier toast closes, whereas in
                // ToastNotifications the stack follows its parent window and closes up.
                var position = configuration.PositionProvider.GetPosition(new Size(toast.Width, toast.Height), open.Count);
                toast.Left = position.X;
                toast.Top = position.Y;
                var timer = new DispatcherTimer { Interval = configuration.LifetimeSupervisor.NotificationLifetime };
                timer.Tick += (s, e) => toast.Close();
                toast.Closed += (s, e) => { timer.Stop(); open.Remove(toast); };
                if (options?.FreezeOnMouseEnter == true) toast.MouseEnter += (s, e) => timer.Stop();
                if (options?.UnfreezeOnMouseLeave == true) toast.MouseLeave += (s, e) => timer.Start();
                open.Add(toast);
                toast.Show();
                timer.Start();
            });
        }

        /// <summary>
        /// Closes the toasts still shown.
        /// </summary>
        public void Dispose()
        {
            configuration.Dispatcher.Invoke(() =>
            {
                foreach (var toast in open.ToArray()) toast.Close();
            });
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowError(this Notifier notifier, string message, MessageOptions options)
        {
            notifier.Show(message, Brushes.Firebrick, options);
        }

        public static void ShowInformation(this Notifier notifier, string message, MessageOptions options)
        {
            notifier.Show(message, Brushes.SteelBlue, options);
        }

        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions options)
        {
            notifier.Show(message, Brushes.SeaGreen, options);
        }
    }
}
