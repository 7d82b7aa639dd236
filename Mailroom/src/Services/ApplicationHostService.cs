/*
 * Holds the current login and shell windows in fields, so each logout closes the shell opened by
 * the last login and each login closes the last login window. Navigation must be given the shell's
 * frame before NavigateTo is called. After a logout it is released, because Initialize ignores a
 * new frame while it still holds one, and without the release the next shell's frame would never
 * be used. StopAsync persists data and detaches the handlers that StartAsync attached.
 */
using Mailroom.Contracts.Services;
using Mailroom.Contracts.Views;
using Mailroom.Core.Services;
using Mailroom.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mailroom.Services
{
    /// <summary>
    /// Starts the program: restores its properties, theme and language and shows the login window;
    /// after sign-in it shows the shell, after logout the login window again.
    /// </summary>
    public class ApplicationHostService : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly INavigationService _navigationService;
        private readonly IPersistAndRestoreService _persistAndRestoreService;
        private readonly IThemeSelectorService _themeSelectorService;
        private readonly LanguageService _languageService;
        private readonly IdentityService _identityService;
        private ILogInWindow _logInWindow;
        private IShellWindow _shellWindow;

        public ApplicationHostService(IServiceProvider serviceProvider, INavigationService navigationService, IPersistAndRestoreService persistAndRestoreService,
            IThemeSelectorService themeSelectorService, LanguageService languageService, IdentityService identityService)
        {
            _serviceProvider = serviceProvider;
            _navigationService = navigationService;
            _persistAndRestoreService = persistAndRestoreService;
            _themeSelectorService = themeSelectorService;
            _languageService = languageService;
            _identityService = identityService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _persistAndRestoreService.RestoreData();
            _themeSelectorService.InitializeTheme();
            // Applies the stored language before any window is built, so the first window already
            // uses its culture.
            _languageService.SetLanguage(_languageService.GetLanguage().ToString());
            _identityService.LoggedIn += OnLoggedIn;
            _identityService.LoggedOut += OnLoggedOut;
            ShowLogInWindow();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _persistAndRestoreService.PersistData();
            _identityService.LoggedIn -= OnLoggedIn;
            _identityService.LoggedOut -= OnLoggedOut;
            return Task.CompletedTask;
        }

        private void ShowLogInWindow()
        {
            _logInWindow = _serviceProvider.GetService<ILogInWindow>();
            _logInWindow.ShowWindow();
        }

        private void OnLoggedIn(object sender, EventArgs e)
        {
            _shellWindow = _serviceProvider.GetService<IShellWindow>();
            // Must come before NavigateTo, which uses the frame that Initialize stores.
            _navigationService.Initialize(_shellWindow.GetNavigationFrame());
            _shellWindow.ShowWindow();
            _navigationService.NavigateTo(typeof(MailViewModel).FullName);
            // Starts a watcher for each saved job; a job with an unreachable folder is reported
            // through the notification service and the login still completes.
            LocalFolderWatchManagerService.StartSavedJobs(WindowsNotificationService.ShowMessages);
            // The login window closes only after the shell is shown and the jobs are started.
            _logInWindow.CloseWindow();
        }

        private void OnLoggedOut(object sender, EventArgs e)
        {
            // Watchers stop first, so no job keeps watching its folder after logout.
            LocalFolderWatchManagerService.StopAll();
            ShowLogInWindow();
            _shellWindow.CloseWindow();
            // Clears the held frame so the next login's Initialize takes the new shell's frame.
            _navigationService.UnsubscribeNavigation();
        }
    }
}
