/*
 * Keeps the one frame given by Initialize and drives it by page key. NavigateTo skips the page
 * already shown unless a new non-null parameter is given. It stores the clear-history choice in
 * the frame's Tag for OnNavigated to read, and it calls OnNavigatedFrom on the old view model only
 * when the frame accepts the navigation. OnNavigated then passes the parameter to the new view
 * model's OnNavigatedTo and raises Navigated with that view model's type name.
 */
using Mailroom.Contracts.Services;
using Mailroom.Contracts.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mailroom.Services
{
    /// <summary>
    /// Navigates the shell's frame to the page that PageService gives for a key, and tells the
    /// view models when they are navigated to and from.
    /// </summary>
    public class NavigationService : INavigationService
    {
        private readonly IPageService _pageService;
        private Frame _frame;
        /// <summary>
        /// Compared with the next parameter, so asking again for the same page with the same
        /// parameter does nothing.
        /// </summary>
        private object _lastParameterUsed;

        public event EventHandler<string> Navigated;

        public bool CanGoBack => _frame != null && _frame.CanGoBack;

        public NavigationService(IPageService pageService)
        {
            _pageService = pageService;
        }

        public void Initialize(Frame shellFrame)
        {
            // A second Initialize while a frame is held is ignored until UnsubscribeNavigation
            // clears it.
            if (_frame == null)
            {
                _frame = shellFrame;
                _frame.Navigated += OnNavigated;
            }
        }

        public void UnsubscribeNavigation()
        {
            _frame.Navigated -= OnNavigated;
            _frame = null;
        }

        public void GoBack()
        {
            if (_frame.CanGoBack)
            {
                var vmBeforeNavigation = _frame.GetDataContext();
                _frame.GoBack();
                // The old view model is told only after GoBack, when the frame has left it.
                if (vmBeforeNavigation is INavigationAware navigationAware)
                {
                    navigationAware.OnNavigatedFrom();
                }
            }
        }

        public bool NavigateTo(string pageKey, object parameter = null, bool clearNavigation = false)
        {
            var pageType = _pageService.GetPageType(pageKey);

            // Example: while the mail page is shown, NavigateTo(mail key) returns false, and
            // NavigateTo(mail key, 5) navigates only if the last parameter was not 5. A null
            // parameter never forces navigation to the same page.
            if (_frame.Content?.GetType() != pageType || (parameter != null && !parameter.Equals(_lastParameterUsed)))
            {
                // Read by OnNavigated after this navigation completes; true there calls
                // CleanNavigation on the frame.
                _frame.Tag = clearNavigation;
                var page = _pageService.GetPage(pageKey);
                var vmBeforeNavigation = _frame.GetDataContext();
                // The parameter reaches OnNavigated as ExtraData.
                var navigated = _frame.Navigate(page, parameter);
                if (navigated)
                {
                    // Recorded only for accepted navigations, so a refused one does not block a
                    // retry with the same parameter.
                    _lastParameterUsed = parameter;
                    if (vmBeforeNavigation is INavigationAware navigationAware)
                    {
                        navigationAware.OnNavigatedFrom();
                    }
                }

                return navigated;
            }

            return false;
        }

        public void CleanNavigation() => _frame.CleanNavigation();

        private void OnNavigated(object sender, NavigationEventArgs e)
        {
            if (sender is Frame frame)
            {
                if ((bool)frame.Tag)
                {
                    frame.CleanNavigation();
                }

                var dataContext = frame.GetDataContext();
                if (dataContext is INavigationAware navigationAware)
                {
                    navigationAware.OnNavigatedTo(e.ExtraData);
                }

                // Subscribers get the new view model's full type name, the same form used as page
                // keys such as MailViewModel's.
                Navigated?.Invoke(sender, dataContext.GetType().FullName);
            }
        }
    }
}
