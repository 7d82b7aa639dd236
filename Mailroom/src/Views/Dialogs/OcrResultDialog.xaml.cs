using MahApps.Metro.Controls;
using Mailroom.ViewModels.MailViews;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mailroom.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for OcrResultDialog.xaml
    /// </summary>
    public partial class OcrResultDialog : MetroWindow
    {
        public OcrResultDialog(OcrResultViewModel dataContext)
        {
            InitializeComponent();
            DataContext = dataContext;
            // The view model keeps a reference to this window so it can act on the dialog itself.
            dataContext.Dialog = this;
            t_searchQuery.Focus();
        }

        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ((OcrResultViewModel)DataContext).SelectedText = ((TextBox)sender).SelectedText;
        }

        /// <summary>
        /// Start offsets of every match, found in the upper-cased OCR text.
        /// </summary>
        private List<int> hitList = new List<int>();
        /// <summary>
        /// One-based ordinal of the current match, so 0 means no match is selected.
        /// </summary>
        private int hitIndex = 0;

        private void search_KeyUp(object sender, KeyEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(t_searchQuery.Text))
            {
                // Enter jumps to the next match
                if (e.Key == Key.Enter)
                {
                    if (hitList.Count > 0)
                    {
                        // For example, with three hits Enter moves the ordinal 1, 2, 3 and then
                        // back to 1.
                        hitIndex++;
                        // So Enter can cycle back to the first match
                        if (hitIndex > hitList.Count)
                        {
                            hitIndex = 1;
                        }
                        ProcessHitToIndex(hitIndex);
                    }
                    return;
                }

                // Search matches only if key not Enter
                hitList.Clear();
                // Both sides are upper-cased so matching ignores case, and escaping makes the
                // query literal. For example, searching "bc" in "abcABC" gives [1, 4] and the
                // label "1/2".
                hitList.AddRange(Regex.Matches(t_ocrResult.Text.ToUpper(), Regex.Escape(t_searchQuery.Text.ToUpper())).Cast<Match>().Select(m => m.Index));
                if (hitList.Count > 0)
                {
                    // Always jump to first match ordinal 1
                    hitIndex = 1;
                    ProcessHitToIndex(1);
                }
                else // no results
                {
                    lbl_searchResults.Text = "";
                    // An empty selection clears any highlight left from the earlier search.
                    t_ocrResult.Select(0, 0);
                }
            }
            else
            {
                lbl_searchResults.Text = "";
                t_ocrResult.Select(0, 0);
            }
        }

        private void ProcessHitToIndex(int i)
        {
            // The shown index must be a valid one-based ordinal before it is converted to a list
            // position.
            if (hitList.Count > 0 && i > 0)
            {
                // Update results label
                lbl_searchResults.Text = $"{ hitIndex }/{ hitList.Count}";

                // Move the carret to ocr_result. This seems to be required to move the textbox view to its position
                t_ocrResult.Focus();

                // Highlight match
                t_ocrResult.Select(hitList[hitIndex - 1], t_searchQuery.Text.Length);
                // Move textbox position to the line we want to highlight
                int lineIndex = t_ocrResult.GetLineIndexFromCharacterIndex(hitList[hitIndex - 1]);
                t_ocrResult.ScrollToLine(lineIndex);

                // Move carret back to search query. Ready for another search.
                t_searchQuery.Focus();
            }
        }

        private void t_searchQuery_TextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void t_ocrResult_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolling drops the highlight, so the selection does not stay on a match that has
            // scrolled away.
            t_ocrResult.SelectionLength = 0;
        }
    }
}
