/*
 * Loads sample orders from the sample data service each time the view is navigated to. It exposes
 * them, with one selected item, for a master-detail view.
 */
using Mailroom.Contracts.ViewModels;
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.Models;
using Mailroom.ViewModels.MailViews;
using System.Collections.ObjectModel;
using System.Linq;
using Mailroom.Core.Models.Data.Mail;
using System;

namespace Mailroom.ViewModels
{ 
    public class MasterDetailViewModel : BaseViewModel, INavigationAware
    {
        private readonly ISampleDataService _sampleDataService;
        private SampleOrder _selected;

        public SampleOrder Selected
        {
            get { return _selected; }
            set { Set(ref _selected, value); }
        }

        public ObservableCollection<SampleOrder> SampleItems { get; private set; } = new ObservableCollection<SampleOrder>();

        public MasterDetailViewModel(ISampleDataService sampleDataService)
        {
            _sampleDataService = sampleDataService;
        }

        /// <summary>
        /// async void, so exceptions are not seen by the caller. With no items nothing is
        /// selected.
        /// </summary>
        public async void OnNavigatedTo(object parameter)
        {
            // Cleared before the await, so the previous items are gone while the new data loads.
            // Each navigation reloads from scratch.
            SampleItems.Clear();

            var data = await _sampleDataService.GetMasterDetailDataAsync();

            foreach (var item in data)
            {
                SampleItems.Add(item);
            }

            Selected = SampleItems.FirstOrDefault();
        }

        public void OnNavigatedFrom()
        {
        }
    }
}
