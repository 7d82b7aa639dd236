/*
 * Edits a mail type and supplies the choice lists its selectors bind to: journals, SAF-T document
 * classifications and a two-entry direction list. The full constructor takes the shared lookup
 * lists and, for a saved type, picks the current journal and classification from them by Id. The
 * direction is stored as a code in Direction and exposed as a list item through DirectionCode. The
 * lighter constructors build standalone nested view models instead and leave the lists null.
 */
using Mailroom.Core.Models.Data.MailType;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System;
using System.Collections.Generic;

namespace Mailroom.ViewModels.Detail
{
    public class MailTypeViewModel : BaseDetailViewModelWithTag<mMailType>
    {
        #region Properties
        private MailTypeService _mailTypeService;
        private Action<mMailType> _successCallback;
        public List<Direction> lstDirections { get; set; }

        /// <summary>
        /// Maps the stored code to its option, so Direction "E" gives the Envio entry, and returns
        /// null when no code is set. Needs lstDirections, which only the full constructor fills.
        /// </summary>
        public Direction DirectionCode {
            get {
                if (Direction == null) {
                    return null;
                }

                return lstDirections.Find(q => q.Code == Direction);
            }
            // Stores the code of the option whose Designation matches, so choosing Recepção sets
            // Direction to "R"; the value must be non-null and its Designation present in
            // lstDirections.
            set {
                Direction = lstDirections.Find(q => q.Designation == value.Designation).Code;
                OnPropertyChanged(nameof(Direction));
            }
        }

        public string Direction { get; set; }
        
        /// <summary>
        /// Choices for SaftTDocumentClassification.
        /// </summary>
        public List<SaftDocumentClassificationViewModel> lstSaftDocumentClassification { get; set; }

        private SaftDocumentClassificationViewModel _saftDocumentClassification;

        public SaftDocumentClassificationViewModel SaftTDocumentClassification
        {
            get { return _saftDocumentClassification; }
            set { _saftDocumentClassification = value;
                OnPropertyChanged(nameof(SaftTDocumentClassification));
            }
        }

        




        public List<JournalViewModel> lstJournal { get; set; }
        private JournalViewModel _journal;

        public JournalViewModel Journal
        {
            get { return _journal; }
            set { _journal = value;
                OnPropertyChanged(nameof(this.Journal));
            }
        }

        public RelayCommand Command_DeleteMailType { get; private set; }
        #endregion

        /// <summary>
        /// Starts with empty nested view models so bindings to Journal and
        /// SaftTDocumentClassification have objects to read.
        /// </summary>
        public MailTypeViewModel()
        {
            Journal = new JournalViewModel();
            SaftTDocumentClassification = new SaftDocumentClassificationViewModel();
            OnPropertyChanged(nameof(Journal));
            OnPropertyChanged(nameof(SaftTDocumentClassification));
        }

        
        /// <summary>
        /// Nested view models are built from the record's own journal and classification, then the
        /// mapper copies the record's values onto this instance.
        /// </summary>
        public MailTypeViewModel(mMailType t)
        {
            Journal = new JournalViewModel(t.Journal);
            SaftTDocumentClassification = new SaftDocumentClassificationViewModel(t.SaftTDocumentClassification);
            NMapperConfig.Mapper.Map(t, this);
        }
        public MailTypeViewModel(mMailType t, MailTypeService typeService, List<JournalViewModel> listjournal, List<SaftDocumentClassificationViewModel> listsaft, Action<mMailType> successCallback, Action<mMailType> deleteCallback) : base(t, successCallback, null, deleteCallback)
        {
            _mailTypeService = typeService;
            _successCallback = successCallback;
            // The lookup lists are filled for a new mail type too.
            lstJournal = listjournal;
            lstSaftDocumentClassification = listsaft;
            // Direction holds the codes R and E; the selector shows the designations.
            lstDirections = new List<Direction>()
            {
                new Direction(){Code = "R", Designation = "Recepção"},
                new Direction(){Code = "E", Designation = "Envio"}
            };
            if (t.Id != Guid.Empty)
            {
                // The current ledger and class are taken from the shared lists by Id, so that
                // selection matches one of the bound items; a type without them selects none.
                this.Journal = lstJournal.Find(q => q.Id == t.Journal?.Id);
                OnPropertyChanged(nameof(this.Journal));
                this.SaftTDocumentClassification = lstSaftDocumentClassification.Find(q => q.Id == t.SaftTDocumentClassification?.Id);
                OnPropertyChanged(nameof(this.SaftTDocumentClassification));
                OnPropertyChanged(nameof(this.Direction));
            }

            // Deleting a mail type is always enabled.
            Command_DeleteMailType = new RelayCommand(this.ExecuteDelete, () => true);
        }

    }


}
