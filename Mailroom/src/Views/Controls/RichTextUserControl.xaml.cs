using Mailroom.ViewModels.Controls;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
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
            DataContextChanged += (s, e) => ShowDocument();
            Loaded += (s, e) => ShowDocument();
        }

        /// <summary>
        /// Both mail pages show the same mail, and a document stands in one editor only: the shown
        /// editor takes it, and the one that holds it (the other page's) is handed an empty one.
        /// </summary>
        private void ShowDocument()
        {
            if (ViewModel == null || !IsLoaded || editor.Document == ViewModel.Document) return;
            if (ViewModel.Document.Parent is RichTextBox owner) owner.Document = new FlowDocument();
            editor.Document = ViewModel.Document;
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
