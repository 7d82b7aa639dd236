/*
 * Three small services. The first reads the program's version and product name from its assembly.
 * The second rebuilds the signed-in user view model when the runtime user name changes. The third
 * parses the text language from the application properties, stores it there, and applies it to the
 * resource culture and the UI threads.
 */
using Mailroom.Contracts.Services;
using Mailroom.Core.Models.Runtime;
using Mailroom.Models;
using Mailroom.ViewModels;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Mailroom.Services
{
    public class ApplicationInfoService : IApplicationInfoService
    {
        public Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public string GetBuildName()
        {
            // Falls back to the localized display name when the assembly has no product attribute.
            return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Language.Resources.AppDisplayName;
        }
    }

    /// <summary>
    /// The signed-in user shown in Settings.
    /// </summary>
    public class UserDataService : IUserDataService
    {
        private UserViewModel _user;

        public event EventHandler<UserViewModel> UserDataUpdated;

        public UserViewModel GetUser()
        {
            // The cached user is rebuilt only when none exists or the runtime user name has
            // changed, so UserDataUpdated fires on rebuilds and not on every call.
            if (_user == null || _user.Name != RuntimePreferences.UserName)
            {
                _user = new UserViewModel { Name = RuntimePreferences.UserName };
                _user.GetUserAvatar();
                UserDataUpdated?.Invoke(this, _user);
            }

            return _user;
        }
    }

    /// <summary>
    /// The language of the texts: English or Portuguese, kept in the application properties.
    /// </summary>
    public class LanguageService
    {
        private const string PropertyName = "Language";

        public AppLanguage GetLanguage()
        {
            // A missing or unparseable stored value yields English.
            if (Application.Current.Properties.Contains(PropertyName)
                && Enum.TryParse(Application.Current.Properties[PropertyName].ToString(), out AppLanguage language))
            {
                return language;
            }

            return AppLanguage.English;
        }

        public void SetLanguage(string languageName)
        {
            // A name that is not an AppLanguage member makes Enum.Parse throw; Portuguese maps to
            // pt-PT and English to en-US.
            var language = (AppLanguage)Enum.Parse(typeof(AppLanguage), languageName);
            var culture = CultureInfo.GetCultureInfo(language == AppLanguage.Portuguese ? "pt-PT" : "en-US");
            RuntimePreferences.Language = culture.Name;
            Mailroom.Language.Resources.Culture = culture;
            // Both are set because the default for new threads does not change a thread that is
            // already running.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            Application.Current.Properties[PropertyName] = language.ToString();
        }
    }
}
