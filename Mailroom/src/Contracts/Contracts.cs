/*
 * Declares the interfaces that the program's services, windows and view models are resolved
 * through: page lookup by key, navigation inside a frame, theme, browser, persistence, version and
 * user data services, the shell, login and dialog windows, and the navigation callbacks of view
 * models.
 */
using Mailroom.Models;
using Mailroom.ViewModels;
using System;
using System.Windows.Controls;

namespace Mailroom.Contracts.Services
{
    public interface IPageService
    {
        Type GetPageType(string key);

        Page GetPage(string key);
    }

    public interface INavigationService
    {
        event EventHandler<string> Navigated;

        bool CanGoBack { get; }

        void Initialize(Frame shellFrame);

        bool NavigateTo(string pageKey, object parameter = null, bool clearNavigation = false);

        void GoBack();

        void UnsubscribeNavigation();

        void CleanNavigation();
    }

    public interface IThemeSelectorService
    {
        void InitializeTheme();

        void SetTheme(AppTheme theme);

        AppTheme GetCurrentTheme();
    }

    public interface ISystemService
    {
        void OpenInWebBrowser(string url);
    }

    public interface IPersistAndRestoreService
    {
        void PersistData();

        void RestoreData();
    }

    public interface IApplicationInfoService
    {
        Version GetVersion();

        string GetBuildName();
    }

    public interface IUserDataService
    {
        event EventHandler<UserViewModel> UserDataUpdated;

        UserViewModel GetUser();
    }
}

namespace Mailroom.Contracts.Views
{
    public interface IShellWindow
    {
        Frame GetNavigationFrame();

        void ShowWindow();

        void CloseWindow();
    }

    /// <summary>
    /// The login window has the same show and close pair as the shell but no navigation frame.
    /// </summary>
    public interface ILogInWindow
    {
        void ShowWindow();

        void CloseWindow();
    }

    public interface IShellDialogWindow
    {
        /// <summary>
        /// Unlike IShellWindow, the dialog window exposes only its frame and has no show or close
        /// members.
        /// </summary>
        Frame GetDialogFrame();
    }
}

namespace Mailroom.Contracts.ViewModels
{
    public interface INavigationAware
    {
        void OnNavigatedTo(object parameter);

        void OnNavigatedFrom();
    }
}
