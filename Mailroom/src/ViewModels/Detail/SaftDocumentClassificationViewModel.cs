/*
 * Wraps an mSaftTDocumentClassification model for a detail view and adds a DesignationPT property
 * that raises change notifications.
 */
using AutoMapper;
using Mailroom.Core.Models.Data.mSaftTDocumentClassification;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System;

namespace Mailroom.ViewModels.Detail
{
   public class SaftDocumentClassificationViewModel: BaseDetailViewModelWithTag<mSaftTDocumentClassification>
    {
        private SaftTDocumentClassificationService _saftDocumentClassificationService;
        private Action<mSaftTDocumentClassification> _successCallback;
        private string _designationPT;

        public virtual string DesignationPT
        {
            get { return _designationPT; }
            set
            {
                _designationPT = value;
                OnPropertyChanged(nameof(DesignationPT));
            }
        }

        public SaftDocumentClassificationViewModel()
        {
        }

        /// <summary>
        /// Copies the matching members of the model onto this instance through the shared mapper,
        /// without giving the base any callbacks.
        /// </summary>
        public SaftDocumentClassificationViewModel(mSaftTDocumentClassification t)
        {
            NMapperConfig.Mapper.Map(t, this);
        }

        /// <summary>
        /// Passes the save and delete callbacks to the base with no edit callback, and also keeps
        /// the service and the save callback in its own fields.
        /// </summary>
        public SaftDocumentClassificationViewModel(mSaftTDocumentClassification t, SaftTDocumentClassificationService saftDocumentClassificationService, Action<mSaftTDocumentClassification> successCallback, Action<mSaftTDocumentClassification> deleteCallback) :
            base(t, successCallback, null, deleteCallback)
        {
            _saftDocumentClassificationService = saftDocumentClassificationService;
            _successCallback = successCallback;
        }
    }
}
