/*
 * Collects tags from OCR text. The user selects text and turns it into a tag that starts active.
 * Select all and deselect all switch every tag's state. Saving passes the active tags to the
 * callback given at construction and closes the dialog. Dialog has to be set before save or cancel
 * is used.
 */
using Mailroom.Helpers;
using Mailroom.ViewModels.Detail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Mailroom.ViewModels.MailViews
{
    public class OcrResultViewModel : BaseViewModel
    {

        private Action<IEnumerable<TagViewModel>> _saveCallback;

        #region Properties

        public string OCRText { get; set; }

        public ObservableCollection<TagViewModel> Tags { get; set; }
        public Window Dialog { get; set; }

        public string SelectedText { get; set; }

        #endregion


        #region Commands
        /// <summary>
        /// Each read of these command properties creates a new RelayCommand, and each one can
        /// always execute.
        /// </summary>
        public RelayCommand Command_ExecuteCancel
        {
            get
            {
                return new RelayCommand(ExecuteCancel, () => { return true; });
            }
        }

        public RelayCommand Command_ExecuteSave
        {
            get
            {
                return new RelayCommand(ExecuteSave, () => { return true; });
            }
        }

        public RelayCommand Command_QuoteToTag
        {
            get
            {
                return new RelayCommand(QuoteToTag, () => { return true; });
            }
        }

        public RelayCommand Command_ExecuteSelectAll
        {
            get
            {
                return new RelayCommand(ExecuteSelectAll, () => { return true; });
            }
        }

        public RelayCommand Command_ExecuteDeselectAll
        {
            get
            {
                return new RelayCommand(ExecuteDeselectAll, () => { return true; });
            }
        }
        #endregion


        public OcrResultViewModel(Action<IEnumerable<TagViewModel>> saveCallback)
        {
            _saveCallback = saveCallback;
            Tags = new ObservableCollection<TagViewModel>();
        }

        public void ExecuteCancel()
        {
            Dialog.Close();
        }

        /// <summary>
        /// Where is deferred, so the callback gets a query over Tags that is evaluated only when
        /// the callback enumerates it. States are stored as short and compared here as int.
        /// </summary>
        public void ExecuteSave()
        {
            IEnumerable<TagViewModel> tags = Tags.Where(q => q.State == (int)RuleMailStates.RuleMailActive);
            _saveCallback.Invoke(tags);
            Dialog.Close();
        }

        /// <summary>
        /// Whitespace-only selections are ignored. Text is trimmed and lower-cased, e.g. " Invoice
        /// " becomes "invoice". Nothing checks for an existing tag with that name, so quoting the
        /// same text twice adds two tags.
        /// </summary>
        public void QuoteToTag()
        {
            if (string.IsNullOrWhiteSpace(SelectedText))
            {
                return;
            }

            var value = SelectedText.Trim().ToLower();
            // A new tag starts selected (RuleMailActive), so it is saved unless the user deselects it.
            Tags.Add(new TagViewModel() {Name = value, State = (short)RuleMailStates.RuleMailActive });
            OnPropertyChanged("Tags");
        }

        public void ExecuteSelectAll()
        {
            foreach (var item in Tags)
            {
                item.State = (short)RuleMailStates.RuleMailActive;
            }

            OnPropertyChanged("Tags");
        }

        public void ExecuteDeselectAll()
        {
            foreach (var item in Tags)
            {
                item.State = (short)RuleMailStates.RuleMailInactive;
            }

            OnPropertyChanged("Tags");
        }
    }
}
