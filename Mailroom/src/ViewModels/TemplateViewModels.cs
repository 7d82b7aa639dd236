using Mailroom.Contracts.Services;
using Mailroom.Contracts.ViewModels;
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.Models;
using Mailroom.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Mailroom.ViewModels
{
    /// <summary>
    /// The blank template page.
    /// </summary>
    public class TestViewModel : BaseViewModel
    {
    }

    /// <summary>
    /// The orders shown as a grid of cards; a card opens its detail page.
    /// </summary>
    public class ContentGridViewModel : BaseViewModel, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly ISampleDataService _sampleDataService;

        public ObservableCollection<SampleOrder> Source { get; } = new ObservableCollection<SampleOrder>();

        public ICommand NavigateToDetailCommand { get; }

        public ContentGridViewModel(ISampleDataService sampleDataService, INavigationService navigationService)
        {
            _sampleDataService = sampleDataService;
            _navigationService = navigationService;
            // The detail page gets the order's OrderID as its navigation parameter.
            // ContentGridDetailViewModel only accepts a long there.
            NavigateToDetailCommand = new RelayCommand<SampleOrder>(order => _navigationService.NavigateTo(typeof(ContentGridDetailViewModel).FullName, order.OrderID));
        }

        public async void OnNavigatedTo(object parameter)
        {
            // Clearing first keeps a revisit from listing every order twice. The grid fills only
            // after the await returns.
            Source.Clear();
            foreach (var order in await _sampleDataService.GetContentGridDataAsync())
            {
                Source.Add(order);
            }
        }

        public void OnNavigatedFrom()
        {
        }
    }

    /// <summary>
    /// One order of the content grid, found by the id it was navigated with.
    /// </summary>
    public class ContentGridDetailViewModel : BaseViewModel, INavigationAware
    {
        private readonly ISampleDataService _sampleDataService;
        private SampleOrder _item;

        public SampleOrder Item
        {
            get { return _item; }
            set { Set(ref _item, value); }
        }

        public ContentGridDetailViewModel(ISampleDataService sampleDataService)
        {
            _sampleDataService = sampleDataService;
        }

        public async void OnNavigatedTo(object parameter)
        {
            // Any other parameter, including null or an int, leaves Item as it was.
            if (parameter is long orderID)
            {
                // The id must belong to an order in the content grid data, because First throws
                // when none matches.
                Item = (await _sampleDataService.GetContentGridDataAsync()).First(i => i.OrderID == orderID);
            }
        }

        public void OnNavigatedFrom()
        {
        }
    }

    /// <summary>
    /// The orders in a data grid.
    /// </summary>
    public class DataGridViewModel : BaseViewModel, INavigationAware
    {
        private readonly ISampleDataService _sampleDataService;

        public ObservableCollection<SampleOrder> Source { get; } = new ObservableCollection<SampleOrder>();

        public DataGridViewModel(ISampleDataService sampleDataService)
        {
            _sampleDataService = sampleDataService;
        }

        public async void OnNavigatedTo(object parameter)
        {
            // Cleared on every visit so the rows are not added again. They appear only once the
            // await returns.
            Source.Clear();
            foreach (var order in await _sampleDataService.GetGridDataAsync())
            {
                Source.Add(order);
            }
        }

        public void OnNavigatedFrom()
        {
        }
    }
}
