/*
 * Maps each view model's full type name to the page type shown for it, and builds pages through
 * the dependency injection provider. The constructor registers every pair, and lookups then go
 * through GetPageType and GetPage under a lock on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mailroom.Contracts.Services;
using Mailroom.ViewModels;
using Mailroom.Views;

namespace Mailroom.Services
{
    public class PageService : IPageService
    {

        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// The key is typeof(VM).FullName, so callers pass the view model's full name, not the
        /// page's.
        /// </summary>
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public PageService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            Configure<MainViewModel, MainPage>();
            Configure<TestViewModel, BlankPage>();
            Configure<MailViewModel, MailPage>();
            Configure<HorizontalMailViewModel, HorizontalMailPage>();
            Configure<VerticalMailViewModel, VerticalMailPage>();

            Configure<ContentGridViewModel, ContentGridPage>();
            Configure<ContentGridDetailViewModel, ContentGridDetailPage>();
            Configure<DataGridViewModel, DataGridPage>();
            Configure<MasterDetailViewModel, MasterDetailPage>();

            Configure<SettingsViewModel, SettingsPage>();

            Configure<DepartmentsViewModel, DepartmentsPage>();
            Configure<OrganizationsViewModel, OrganizationsPage>();
            Configure<JournalsViewModel, JournalsPage>();
            Configure<MailTypesViewModel, TypesPage>();
            Configure<AutomationsViewModel, AutomationPage>();
            Configure<DocumentsViewModel, DocumentsPage>();

        }

        public Type GetPageType(string key)
        {
            Type pageType;
            lock (_pages)
            {
                if (!_pages.TryGetValue(key, out pageType))
                {
                    // An unregistered key throws instead of returning null.
                    throw new ArgumentException($"Page not found: {key}. Did you forget to call PageService.Configure?");
                }
            }

            return pageType;
        }

        public System.Windows.Controls.Page GetPage(string key)
        {
            Type pageType = GetPageType(key);
            // The page comes from the provider, so its type must be registered there too. The as
            // cast gives null if the provider returns nothing or something that is not a Page.
            return _serviceProvider.GetService(pageType) as System.Windows.Controls.Page;
        }

        private void Configure<VM, V>()
            where VM : BaseViewModel
            where V : System.Windows.Controls.Page
        {
            lock (_pages)
            {
                string key = typeof(VM).FullName;
                // Each view model maps to one page and each page to one view model, so a second
                // registration of either throws.
                if (_pages.ContainsKey(key))
                {
                    throw new ArgumentException($"The key {key} is already configured in PageService");
                }

                Type type = typeof(V);
                if (_pages.Any(p => p.Value == type))
                {
                    throw new ArgumentException($"This type is already configured with key {_pages.First(p => p.Value == type).Key}");
                }

                _pages.Add(key, type);
            }
        }
    }
}
