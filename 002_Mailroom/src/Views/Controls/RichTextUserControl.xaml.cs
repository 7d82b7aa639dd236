using Mailroom.ViewModels.Controls;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Mailroom.Views.Controls
{
    /// <summary>
    /// The body editor of a RichTextUserControlViewModel: shows its document, keeps its texts when
    /// the editor loses focus, quotes the selection as a tag and hands pasted images on.
    /// </summary>
    public partial class RichTextUserControl : UserControl
    {
        public RichTextUserControl()
        {
            InitializeComponent();
            DataObject.AddPastingHandler(editor, OnPaste);
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue is RichTextUserControlViewModel viewModel) editor.Document = viewModel.Document;
            };
        }

        private RichTextUserControlViewModel ViewModel => DataContext as RichTextUserControlViewModel;

        private void Editor_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel?.AnalizeText();
        }

        private void QuoteToTag_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.QuoteSelection(editor.Selection.Text);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (ViewModel == null || !e.DataObject.GetDataPresent(DataFormats.Bitmap)) return;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)e.DataObject.GetData(DataFormats.Bitmap)));
            using (var png = new MemoryStream())
            {
                encoder.Save(png);
                ViewModel.AddImage(png.ToArray());
            }
            e.CancelCommand();
        }
    }
}
