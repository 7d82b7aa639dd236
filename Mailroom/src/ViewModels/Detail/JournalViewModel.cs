/*
 * Wraps a journal record as a detail view model. The one-argument constructor copies the record
 * onto a plain instance with the shared mapper. The four-argument one hands the record and
 * callbacks to the base class and keeps the service and success callback.
 */
using AutoMapper;
using Mailroom.Core.Models.Data.Journal;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using System;

namespace Mailroom.ViewModels.Detail
{
    public class JournalViewModel : BaseDetailViewModelWithTag<mJournal>
    {
        #region Properties

        private JournalService _journalService;
        private Action<mJournal> _successCallback;

        #endregion

        #region Constructors

        public JournalViewModel() { }
        public JournalViewModel(mJournal t)
        {
            NMapperConfig.Mapper.Map(t, this);
        }

        #endregion

        #region Methods

        public JournalViewModel(mJournal t, JournalService journalService, Action<mJournal> successCallback, Action<mJournal> deleteCallback) :
            base(t, successCallback, null, deleteCallback)
        {
            _journalService = journalService;
            _successCallback = successCallback;
        }
        #endregion
    }
}
