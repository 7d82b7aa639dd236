/*
 * Reads and writes the scan settings kept in the first local preferences row, and derives the scan
 * tool and scan file folders from the application's base directory.
 */
using AutoMapper;
using Mailroom.Core.Helpers;
using Mailroom.Core.LocalModels;
using Mailroom.Core.Models.Data;
using Mailroom.Core.Models.Data.Tag;
using Mailroom.Core.Models.System;
using Microsoft.Extensions.DependencyInjection;
using System;

using Preferences = Mailroom.Core.Models.Settings.Preferences;

namespace Mailroom.Core.Services.Data
{
    public class PreferencesService
    {
        public Preferences Preferences;

        private string ScanProgramPath
        {
            get
            {
                // AppContext.BaseDirectory normally ends with a directory separator, so plain
                // concatenation gives a path inside that directory.
                return AppContext.BaseDirectory + "dsScanHandler";
            }
        }

        private string ScanFilesPath
        {
            get
            {
                return AppContext.BaseDirectory + "dsScanFiles";
            }
        }

        /// <summary>
        /// The callback receives the target, DPI, color type, program path and files path in that
        /// order.
        /// </summary>
        public void GetLocalScanSettings(Action<String,short,short,string,string> callback)
        {
            var currentPreferences = LocalDatabaseService.FindFirst<LocalPreferences>();
            callback.Invoke(currentPreferences.ScanTarget, currentPreferences.ScanDPI, currentPreferences.ScanColorType, ScanProgramPath, ScanFilesPath);
        }

        /// <summary>
        /// Overwrites all three scan fields on the first row and writes it back; the two derived
        /// paths are never stored.
        /// </summary>
        public void SetLocalScanSettings(string ScanTarget, short ScanDPI, short ScanColorType)
        {
            var currentPreferences = LocalDatabaseService.FindFirst<LocalPreferences>();
            currentPreferences.ScanTarget = ScanTarget;
            currentPreferences.ScanDPI = ScanDPI;
            currentPreferences.ScanColorType = ScanColorType;

            LocalDatabaseService.Update(currentPreferences);
        }
    }
}
