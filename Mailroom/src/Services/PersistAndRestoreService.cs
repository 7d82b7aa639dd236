/*
 * Saves the WPF application's Properties dictionary to a file in the user's local application data
 * folder, and loads it back into that dictionary. The folder and file names come from AppConfig,
 * so both methods use the same location.
 */
using System;
using System.IO;
using Mailroom.Core.Contracts.Services;
using Mailroom.Models;
using Microsoft.Extensions.Options;

namespace Mailroom.Services
{
    // For more information on application settings follow: https://github.com/Microsoft/WPF-Samples/tree/master/Application%20Settings
    public class PersistAndRestoreService : Contracts.Services.IPersistAndRestoreService
    {
        private readonly IFileService _fileService;
        private readonly AppConfig _appConfig;
        private readonly string _localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public PersistAndRestoreService(IFileService fileService, IOptions<AppConfig> appConfig)
        {
            _fileService = fileService;
            _appConfig = appConfig.Value;
        }

        public void PersistData()
        {
            if (System.Windows.Application.Current.Properties != null)
            {
                var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
                var fileName = _appConfig.AppPropertiesFileName;
                _fileService.Save(folderPath, fileName, System.Windows.Application.Current.Properties);
            }
        }

        public void RestoreData()
        {
            var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
            var fileName = _appConfig.AppPropertiesFileName;
            // A null result leaves Properties untouched.
            var properties = _fileService.Read<System.Collections.IDictionary>(folderPath, fileName);
            if (properties != null)
            {
                foreach (System.Collections.DictionaryEntry property in properties)
                {
                    // IDictionary.Add throws on a key that is already present, so this must run
                    // before anything else sets the same keys.
                    System.Windows.Application.Current.Properties.Add(property.Key, property.Value);
                }
            }
        }
    }
}
