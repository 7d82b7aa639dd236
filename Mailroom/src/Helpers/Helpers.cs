using Mailroom.Core.Models.System;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

namespace Mailroom.Helpers
{
    /// <summary>
    /// Appends messages and exceptions, with the time, to a log file beside the program.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object sync = new object();

        public static string LogFile => Path.Combine(AppContext.BaseDirectory, "mailroom.log");

        public static void Log(string message)
        {
            lock (sync)
            {
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        public static void Log(ApiErrorMessage message)
        {
            Log($"[{message.errorSeverity}] {message.errorCode} {message.errorMessage}");
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }
    }

    public static class ImageHelper
    {
        /// <summary>
        /// The image scaled to the size; with preserveAspectRatio, to fit inside it.
        /// </summary>
        public static Image ResizeImage(Image image, System.Drawing.Size size, bool preserveAspectRatio)
        {
            int width = size.Width, height = size.Height;
            if (preserveAspectRatio)
            {
                float ratio = Math.Min((float)size.Width / image.Width, (float)size.Height / image.Height);
                width = Math.Max(1, (int)(image.Width * ratio));
                height = Math.Max(1, (int)(image.Height * ratio));
            }
            var resized = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return resized;
        }
    }

    public static class AttachStreamHelper
    {
        /// <summary>
        /// Writes the whole stream, from its start, to the file.
        /// </summary>
        public static void GetStream(Stream stream, string path)
        {
            stream.Seek(0, SeekOrigin.Begin);
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
        }
    }

    public static class StringExtensions
    {
        private static readonly string[] ocrExtensions = { ".pdf", ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".gif" };

        /// <summary>
        /// True for the file types OCR reads: pdf and images.
        /// </summary>
        public static bool IsOCR(this string fileName)
        {
            return ocrExtensions.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant());
        }
    }

    /// <summary>
    /// A view model that takes the files dropped on its view.
    /// </summary>
    public interface IFileDragDropTarget
    {
        void OnFileDrop(string[] filepaths);
    }

    /// <summary>
    /// FileDragDropHelper.IsFileDragDropEnabled="True" on an element hands the files dropped on it
    /// to its DataContext's IFileDragDropTarget.
    /// </summary>
    public static class FileDragDropHelper
    {
        public static readonly DependencyProperty IsFileDragDropEnabledProperty = DependencyProperty.RegisterAttached(
            "IsFileDragDropEnabled", typeof(bool), typeof(FileDragDropHelper), new PropertyMetadata(false, OnEnabledChanged));

        public static bool GetIsFileDragDropEnabled(DependencyObject element) => (bool)element.GetValue(IsFileDragDropEnabledProperty);

        public static void SetIsFileDragDropEnabled(DependencyObject element, bool value) => element.SetValue(IsFileDragDropEnabledProperty, value);

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element)) return;
            element.AllowDrop = (bool)e.NewValue;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue) element.Drop += OnDrop;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is IFileDragDropTarget target && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                target.OnFileDrop((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }
    }

    /// <summary>
    /// PasswordBoxCommand.Command on a PasswordBox runs the command with the PasswordBox itself
    /// each time its password changes, so the view model can read it without a binding.
    /// </summary>
    public static class PasswordBoxCommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(System.Windows.Input.ICommand), typeof(PasswordBoxCommand), new PropertyMetadata(null, OnCommandChanged));

        public static System.Windows.Input.ICommand GetCommand(DependencyObject element) => (System.Windows.Input.ICommand)element.GetValue(CommandProperty);

        public static void SetCommand(DependencyObject element, System.Windows.Input.ICommand value) => element.SetValue(CommandProperty, value);

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is System.Windows.Controls.PasswordBox box)
            {
                box.PasswordChanged -= OnPasswordChanged;
                box.PasswordChanged += OnPasswordChanged;
            }
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (System.Windows.Controls.PasswordBox)sender;
            GetCommand(box)?.Execute(box);
        }
    }
}
