/*
 * Starts the WPF program: OnStartup points the local database at mailroom.db in the program
 * folder, installs the view model mapper, builds the generic host with its services, windows,
 * pages and view models, publishes the host's provider and starts it. OnExit stops and disposes
 * the host, and unhandled dispatcher exceptions are shown to the user rather than ending the
 * process.
 */
using Mailroom.Contracts.Services;
using Mailroom.Contracts.Views;
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.Services;
using Mailroom.Core.Services.Data;
using Mailroom.Models;
using Mailroom.Services;
using Mailroom.ViewModels;
using Mailroom.ViewModels.MailViews;
using Mailroom.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Mailroom
{
    /// <summary>
    /// Starts the generic host: configuration, services, pages and their view models; the host's
    /// ApplicationHostService then shows the login window.
    /// </summary>
    public partial class App : Application
    {
        private IHost _host;

        private async void OnStartup(object sender, StartupEventArgs e)
        {
            var appLocation = AppContext.BaseDirectory;
            // Set before the host is built so that no service opens the database on another path;
            // setting it also closes any connection already open.
            LocalDatabaseService.DatabasePath = Path.Combine(appLocation, "mailroom.db");
            NMapperConfig.Mapper = ViewModelMaps.Create();

            // Configuration files are looked up in the program folder rather than in the working
            // directory.
            _host = Host.CreateDefaultBuilder(e.Args)
                .ConfigureAppConfiguration(c => c.SetBasePath(appLocation))
                .ConfigureServices(ConfigureServices)
                .Build();
            // The provider is published before StartAsync, so code that resolves services through
            // Mailroom.ServiceProvider works as soon as the hosted services start.
            Mailroom.ServiceProvider.Provider = _host.Services;

            await _host.StartAsync();
        }

        private void ConfigureServices(HostBuilderContext context, IServiceCollection services)
        {
            // Binds the AppConfig section of the configuration so AppConfig can be injected as
            // options.
            services.Configure<AppConfig>(context.Configuration.GetSection(nameof(AppConfig)));
            services.AddHostedService<ApplicationHostService>();

            // Core services
            services.AddSingleton<IdentityService>();
            services.AddSingleton<IFileService, FileService>();
            // Data services are transient, so each resolve builds a new instance; IdentityService
            // above is a singleton, so its LoggedIn and LoggedOut subscribers all share one
            // instance.
            services.AddTransient<AreaService>();
            services.AddTransient<AttachService>();
            services.AddTransient<AutomationService>();
            services.AddTransient<AvatarService>();
            services.AddTransient<ContactService>();
            services.AddTransient<DepartmentService>();
            services.AddTransient<EntityArchiveStructureService>();
            services.AddTransient<JournalService>();
            services.AddTransient<MailService>();
            services.AddTransient<MailTypeService>();
            services.AddTransient<OrganizationService>();
            services.AddTransient<PreferencesService>();
            services.AddTransient<SaftTDocumentClassificationService>();
            services.AddTransient<TagService>();
            services.AddTransient<UserService>();

            // Program services
            services.AddSingleton<IPageService, PageService>();
            // Program services are singletons, so for example the navigation service initialized
            // with the shell frame is the same object every page receives.
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<IThemeSelectorService, ThemeSelectorService>();
            services.AddSingleton<ISystemService, SystemService>();
            services.AddSingleton<IPersistAndRestoreService, PersistAndRestoreService>();
            services.AddSingleton<IApplicationInfoService, ApplicationInfoService>();
            services.AddSingleton<IUserDataService, UserDataService>();
            services.AddSingleton<LanguageService>();
            services.AddSingleton<ISampleDataService, SampleDataService>();

            // Windows
            services.AddTransient<ILogInWindow, LogInWindow>();
            services.AddTransient<LogInViewModel>();
            services.AddTransient<IShellWindow, ShellWindow>();
            services.AddTransient<ShellViewModel>();
            services.AddTransient<IShellDialogWindow, ShellDialogWindow>();
            services.AddTransient<ShellDialogViewModel>();

            // Pages
            services.AddTransient<MainViewModel>();
            services.AddTransient<MainPage>();
            services.AddTransient<TestViewModel>();
            services.AddTransient<BlankPage>();
            // The mail view models take arguments that are not services, so a factory supplies the
            // mail service, a fresh SearchQueryViewModel, false and a callback that does nothing,
            // on each resolve.
            services.AddTransient<HorizontalMailViewModel>(sp => new HorizontalMailViewModel(sp.GetService<MailService>(), new SearchQueryViewModel(), false, mail => { }));
            // The page is handed the view model resolved through the factory above, so each page
            // gets its own new view model.
            services.AddTransient<HorizontalMailPage>(sp => new HorizontalMailPage(sp.GetService<HorizontalMailViewModel>()));
            services.AddTransient<VerticalMailViewModel>(sp => new VerticalMailViewModel(sp.GetService<MailService>(), new SearchQueryViewModel(), false, mail => { }));
            services.AddTransient<VerticalMailPage>(sp => new VerticalMailPage(sp.GetService<VerticalMailViewModel>()));
            services.AddTransient<ContentGridViewModel>();
            services.AddTransient<ContentGridPage>();
            services.AddTransient<ContentGridDetailViewModel>();
            services.AddTransient<ContentGridDetailPage>();
            services.AddTransient<DataGridViewModel>();
            services.AddTransient<DataGridPage>();
            services.AddTransient<MasterDetailViewModel>();
            services.AddTransient<MasterDetailPage>();
            services.AddTransient<DocumentsViewModel>();
            services.AddTransient<DocumentsPage>();
            services.AddTransient<MailViewModel>();
            services.AddTransient<MailPage>();
            services.AddTransient<SettingsViewModel>();
            services.AddTransient<SettingsPage>();
            services.AddTransient<DepartmentsViewModel>();
            services.AddTransient<DepartmentsPage>();
            services.AddTransient<OrganizationsViewModel>();
            services.AddTransient<OrganizationsPage>();
            services.AddTransient<JournalsViewModel>();
            services.AddTransient<JournalsPage>();
            services.AddTransient<MailTypesViewModel>();
            services.AddTransient<TypesPage>();
            services.AddTransient<AutomationsViewModel>();
            services.AddTransient<AutomationPage>();
        }

        private async void OnExit(object sender, ExitEventArgs e)
        {
            // The host is stopped before it is disposed so hosted services get their stop call;
            // _host is cleared afterwards.
            await _host.StopAsync();
            _host.Dispose();
            _host = null;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WindowsNotificationService.ShowException(e.Exception);
            // Marking the exception handled keeps WPF from shutting the program down after the
            // notification.
            e.Handled = true;
        }
    }
}
