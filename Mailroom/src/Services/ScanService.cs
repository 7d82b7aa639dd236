/*
 * Lists TWAIN scanners and what they support, and scans pages to PNG files, reporting results and
 * errors through callbacks instead of return values. The public methods are async void but contain
 * no await, so each one runs to its end before returning to the caller. Each call first reopens
 * the device manager if a scan has closed it. ScanDocument opens the chosen device, collects pages
 * until acquisition ends, saves each non-blank page to a new file, and closes the device and the
 * manager in its finally block.
 */
using MimeTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mailroom.Core.Models.System;
using Mailroom.Models.Scan;
using Vintasoft.WpfTwain;

namespace Mailroom.Services
{
    /// <summary>
    /// Wraps a TWAIN device manager that is opened in the constructor. ScanDocument closes the
    /// device and the manager when it finishes, each call opens the manager again when it is
    /// closed, and Dispose closes whatever is still open.
    /// </summary>
    public class ScanService: IDisposable
    {
        /// <summary>
        /// The device chosen by the last ScanDocument, kept so that the next scan or Dispose can
        /// close it.
        /// </summary>
        private Vintasoft.WpfTwain.Device device { get; set; }
        private DeviceManager deviceManager { get; set; }

        /// <summary>
        /// Folder for scanned pages, appended to BaseDirectory as text; ScanDocument creates it
        /// when it is missing.
        /// </summary>
        private string ScanFilesPath
        {
            get
            {
                string startupPath = AppDomain.CurrentDomain.BaseDirectory;
                return startupPath + "dsScanFiles";
            }
        }

        /// <summary>
        /// Registers the library and then opens the manager; an exception from either one
        /// propagates out of the constructor.
        /// </summary>
        public ScanService()
        {
            TwainGlobalSettings.Register(
                "Example Licensee",
                "licensee@company.example",
                "2021-10-17",
                "YOUR_VINTASOFT_REGISTRATION_CODE");

            deviceManager = new DeviceManager();
            deviceManager.Open();
        }

        /// <summary>
        /// Example: with Scan.png and Scan (1).png present, this returns Scan (2).png. The name is
        /// only checked, not reserved, so ScanDocument saves to it straight away.
        /// </summary>
        private string GetUniqueName(string dir, string name, string ext)
        {
            string file = Path.Combine(dir, name + ext);
            int count = 1;
            while (File.Exists(file))
            {
                file = Path.Combine(dir, $"{name} ({count++}){ext}");
            }
            return file;
        }

        /// <summary>
        /// A scan closes the manager when it ends, so a later call on this service opens it again.
        /// </summary>
        private void OpenDeviceManager()
        {
            if (this.deviceManager.State == DeviceManagerState.NotOpened)
                this.deviceManager.Open();
        }

        /// <summary>
        /// Lists the id and product name of each device the manager reports. On an exception, the
        /// error goes to messages and success is not called.
        /// </summary>
        public async void GetDataSources(Action<List<ScanDevice>> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                OpenDeviceManager();
                List<ScanDevice> dataSources = new List<ScanDevice>();

                foreach (Vintasoft.WpfTwain.Device ds in this.deviceManager.Devices)
                {
                    dataSources.Add(new ScanDevice { Id = ds.Info.Id, Name = ds.Info.ProductName });
                }

                success(dataSources);
            }
            catch (Exception ex)
            {
                messages(new ApiResult<ScanDevice>(ex).apiErrorMessages);
            }
        }

        public async void GetpixelResolution(string DSName, Action<List<ScanDPI>> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                OpenDeviceManager();
                Vintasoft.WpfTwain.Device ds = this.deviceManager.Devices.Find(DSName);
                // Each resolution is cast to short for ScanDPI; for example, 300 becomes DPI 300
                // with the text "300 DPI".
                success(ds.SupportedResolutions.Select(r => new ScanDPI { DPI = (short)r, Text = $"{r} DPI" }).ToList());
            }
            catch (Exception ex)
            {
                messages(new ApiResult<ScanDPI>(ex).apiErrorMessages);
            }
        }

        public async void GetColorType(string DSName, Action<List<ScanColorType>> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                OpenDeviceManager();
                Vintasoft.WpfTwain.Device ds = this.deviceManager.Devices.Find(DSName);
                // Each supported pixel type becomes an entry whose text is its enum name.
                success(ds.SupportedPixelTypes.Select(p => new ScanColorType { Code = p, Text = p.ToString() }).ToList());
            }
            catch (Exception ex)
            {
                messages(new ApiResult<ScanColorType>(ex).apiErrorMessages);
            }
        }

        public async void ScanDocument(string DSName, Action<List<string>> success, Action<List<ApiErrorMessage>> messages)
        {
            try
            {
                OpenDeviceManager();

                // A device left open from an earlier call is closed so that the chosen one is
                // opened fresh.
                if ((this.device != null) && (this.device.State == DeviceState.Opened))
                {
                    this.device.Close();
                }

                // An empty or whitespace name scans with the manager's default device.
                if (String.IsNullOrWhiteSpace(DSName))
                {
                    this.device = this.deviceManager.DefaultDevice;
                }
                else
                {
                    this.device = this.deviceManager.Devices.Find(DSName);
                }

                // get name of the data source
                string scannerName = this.device.Info.ProductName;

                if (this.device.State != DeviceState.Opened)
                    this.device.Open();




                List<string> acquiredImages = new List<string>();
                Directory.CreateDirectory(ScanFilesPath);

                // acquire images in modal state
                AcquireModalState state;
                // Completed, cancelled and failed states only continue the loop; it ends only when
                // AcquireModal returns None.
                do
                {
                    state = this.device.AcquireModal();
                    switch (state)
                    {
                        case AcquireModalState.ImageAcquired:
                            AcquiredImage image = this.device.AcquiredImage;
                            // Pages that IsBlank judges blank at the 0.01 threshold are dropped
                            // without writing a file.
                            if (!image.IsBlank(0.01f))
                            {
                                string uniqueFile = GetUniqueName(ScanFilesPath, "Scan", ".png");
                                image.Save(uniqueFile);
                                acquiredImages.Add(uniqueFile);
                            }
                            image.Dispose();
                            this.device.AcquiredImage.Dispose();
                            break;
                        case AcquireModalState.ScanCompleted:
                            break;
                        case AcquireModalState.ScanCanceled:
                            break;
                        case AcquireModalState.ScanFailed:
                            break;
                    }
                }
                while (state != AcquireModalState.None);

                // The list may be empty, for example when every page was blank. An exception
                // thrown by success itself is caught below and reported through messages.
                success(acquiredImages);
            }
            catch (Vintasoft.WpfTwain.TwainInvalidStateException invalidStateEx)
            {
                // An invalid state error occurred
                messages(new ApiResult<ScanDevice>(invalidStateEx).apiErrorMessages);
            }
            catch (Vintasoft.WpfTwain.TwainDeviceManagerException deviceManagerEx)
            {
                // An exception that is generated by DeviceManager components occurred
                messages(new ApiResult<ScanDevice>(deviceManagerEx).apiErrorMessages);
            }
            catch (Vintasoft.WpfTwain.TwainDeviceException deviceEx)
            {
                // An exception that is generated by Device components occurred
                messages(new ApiResult<ScanDevice>(deviceEx).apiErrorMessages);
            }
            catch (Exception ex)
            {
                // Process the system exceptions
                messages(new ApiResult<ScanDevice>(ex).apiErrorMessages);
            }
            finally
            {
                // close the data source
                if ((this.device != null) && (this.device.State == DeviceState.Opened))
                    this.device.Close();

                // clear the classes
                if (this.deviceManager.State != DeviceManagerState.NotOpened)
                    this.deviceManager.Close();
            }
        }

        /// <summary>
        /// Closes the manager and then the device, and swallows any exception so that Dispose never
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.deviceManager != null && this.deviceManager.State != DeviceManagerState.NotOpened)
                    this.deviceManager.Close();

                if (this.device != null && this.device.State != DeviceState.Closed)
                    this.device.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
