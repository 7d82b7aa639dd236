/*
 * Lists the scan sources reported by ScanService, their resolutions and colour types, and scans
 * from the chosen source into a list of file paths. The constructor first reads the saved local
 * scan settings and only then loads devices, so the saved source, resolution and colour type can
 * be preselected by matching. Choosing a source cascades: the setter saves preferences and reloads
 * both option lists for that source, which may preselect options in turn. Every selection change
 * writes the current combination back through PreferencesService.
 */
using Mailroom.Contracts.ViewModels;
using Mailroom.Core.Contracts.Services;
using Mailroom.Core.Models.System;
using Mailroom.Core.Services.Data;
using Mailroom.Helpers;
using Mailroom.Models.Scan;
using Mailroom.Services;
using Mailroom.ViewModels.Detail;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Vintasoft.WpfTwain;
using System.Windows.Interop;

namespace Mailroom.ViewModels
{
    public class ScanViewModel : BaseViewModel
    {
        public ObservableCollection<ScanDevice> ScanDevices { get; set; }
        public ObservableCollection<ScanDPI> ScanDPI { get; set; }
        public ObservableCollection<ScanColorType> ScanColorType { get; set; }
        /// <summary>
        /// Source of the device list, per-device options and scan results.
        /// </summary>
        ScanService _scanservice { get; set; }

        #region Selected
        /// <summary>
        /// Backing fields for the three public selection properties.
        /// </summary>
        private ScanDevice _selectedSource { get; set; }
        private ScanDPI _selectedDPI { get; set; }
        private ScanColorType _selectedColorType { get; set; }
        #endregion

        /// <summary>
        /// This class only appends to it: each scan adds the paths of the files that exist.
        /// </summary>
        public List<string> ScannedImages;

        public RelayCommand Command_SanDocument { get; private set; }
        public ScanViewModel(ScanService scanService)
        {
            // Defaults that remain if the preferences callback supplies nothing.
            _ScanTarget = "";
            _ScanDPI = 150;

            try
            {
                ScanDevices = new ObservableCollection<ScanDevice>();
                ScanDPI = new ObservableCollection<ScanDPI>();
                ScanColorType = new ObservableCollection<ScanColorType>();

                Command_SanDocument = new RelayCommand(ScanDocument, () => { return true; });
                ScannedImages = new List<string>();
                // Created here, not injected.
                preferencesservice = new PreferencesService();

                _scanservice = scanService;

                // The lambda parameters shadow the ScanDPI and ScanColorType properties; the
                // colour value is stored as a short and cast back to a pixel type, mirroring the
                // cast in UpdatePreferences.
                preferencesservice.GetLocalScanSettings((ScanTarget, ScanDPI, ScanColorType, ScanProgramPath, ScanFilesPath) =>
                {
                    _ScanTarget = ScanTarget;
                    _ScanDPI = ScanDPI;
                    _ScanColorType = (PixelType)ScanColorType;
                });

                // Runs after the saved settings are read, because matching against _ScanTarget
                // depends on them.
                LoadDevices();
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        #region Props
        /// <summary>
        /// Saved settings read at construction; later selections do not change these, so
        /// preselection always uses the values read at startup.
        /// </summary>
        private string _ScanTarget;
        private short _ScanDPI;
        private PixelType _ScanColorType;
        #endregion

        public ScanDevice SelectedSource
        {
            get => _selectedSource;
            set
            {
                _selectedSource = value;
                // Saved before the option lists reload, so at this point the DPI and colour
                // choices of the previous source are saved with the new source name.
                UpdatePreferences();
                OnPropertyChanged(nameof(SelectedSource));
                // LoadDPI may assign SelectedDPI, which saves preferences again with the matched
                // resolution.
                LoadDPI();
                LoadColorType();
            }
        }
        public ScanDPI SelectedDPI
        {
            get => _selectedDPI;
            set
            {
                _selectedDPI = value;
                UpdatePreferences();
                OnPropertyChanged(nameof(SelectedDPI));
            }
        }
        public ScanColorType SelectedColorType
        {
            get => _selectedColorType;
            set
            {
                _selectedColorType = value;
                UpdatePreferences();
                OnPropertyChanged(nameof(SelectedColorType));
            }
        }



        private readonly PreferencesService preferencesservice;

        /// <summary>
        /// Fills the bound device list and selects the device whose name equals the saved target.
        /// </summary>
        private void LoadDevices()
        {
            try
            {
                ScanDevices.Clear();

                _scanservice.GetDataSources(data =>
                {
                    if (data.Count > 0)
                    {
                        foreach (ScanDevice sd in data)
                        {
                            ScanDevices.Add(sd);
                            // Each match assigns SelectedSource, so with duplicate names the last
                            // one wins; with no match nothing is selected.
                            if (sd.Name == _ScanTarget)
                            {
                                SelectedSource = sd;
                            }
                        }
                    }
                    OnPropertyChanged(nameof(ScanDevices));
                },
                (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        /// <summary>
        /// Matches by exact value: a saved 300 selects only an entry whose DPI is 300; otherwise
        /// nothing is selected here.
        /// </summary>
        private void LoadDPI()
        {
            try
            {
                ScanDPI.Clear();

                _scanservice.GetpixelResolution(SelectedSource.Name, data =>
                {
                    if (data.Count > 0)
                    {
                        foreach (ScanDPI sd in data)
                        {
                            ScanDPI.Add(sd);
                            if (sd.DPI == _ScanDPI)
                            {
                                // Set through the property, so UpdatePreferences runs and the
                                // saved settings are written again.
                                SelectedDPI = sd;

                            }
                        }
                    }
                },
                (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        private void LoadColorType()
        {
            try
            {
                ScanColorType.Clear();

                _scanservice.GetColorType(SelectedSource.Name, data =>
                {
                    if (data.Count > 0)
                    {
                        foreach (ScanColorType sd in data)
                        {
                            ScanColorType.Add(sd);
                            if (sd.Code == _ScanColorType)
                            {
                                // Set on the field, skipping UpdatePreferences; the view is told
                                // about this preselection.
                                _selectedColorType = sd;
                                OnPropertyChanged(nameof(SelectedColorType));
                            }
                        }
                    }
                },
                (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        /// <summary>
        /// Does nothing until a source is selected.
        /// </summary>
        private void ScanDocument()
        {
            try
            {
                if (SelectedSource == null)
                    return;

                _scanservice.ScanDocument(SelectedSource.Name, data =>
                {
                    if (data.Count > 0)
                    {
                        foreach (string img in data)
                        {
                            // Paths are trimmed before the existence check and when stored; paths
                            // of files that do not exist are dropped.
                            if (File.Exists(img.Trim()))
                            {
                                ScannedImages.Add(img.Trim());
                            }
                        }
                    }
                },
                (List<ApiErrorMessage> messages) => { ShowMessages(messages); });
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }
        /// <summary>
        /// Nothing is written until a source is selected.
        /// </summary>
        private void UpdatePreferences()
        {
            try
            {
                if (_selectedSource == null)
                {
                    return;
                }

                // Falls back to 300 when no resolution is selected yet, for example right after a
                // source is chosen and before its list has loaded.
                short DPI = 300;
                if (_selectedDPI != null)
                {
                    DPI = _selectedDPI.DPI;
                }
                // Until a colour mode is selected, the saved one is kept.
                PixelType colorType = _ScanColorType;
                if (_selectedColorType != null)
                {
                    colorType = _selectedColorType.Code;
                }
                // The pixel type is stored as a short, matching the cast back in the constructor.
                preferencesservice.SetLocalScanSettings(_selectedSource.Name, DPI, (short)colorType);
            }
            catch (Exception)
            {
            }
        }

    }
}
