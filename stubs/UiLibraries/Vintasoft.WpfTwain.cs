// Stand-in for the Vintasoft.WpfTwain scanner SDK and its device, which can't be had here: a
// plain stand-in with only the members ScanService calls. TwainGlobalSettings.Register refuses
// every registration it is given (the SDK's licence check stays in force), and the device manager
// finds no scanner on this machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vintasoft.WpfTwain
{
    public class TwainException : Exception
    {
        public TwainException(string message) : base(message)
        {
        }
    }

    public class TwainInvalidStateException : TwainException
    {
        public TwainInvalidStateException(string message) : base(message)
        {
        }
    }

    public class TwainDeviceManagerException : TwainException
    {
        public TwainDeviceManagerException(string message) : base(message)
        {
        }
    }

    public class TwainDeviceException : TwainException
    {
        public TwainDeviceException(string message) : base(message)
        {
        }
    }

    public static class TwainGlobalSettings
    {
        public static void Register(string userName, string userEmail, string date, string registrationCode)
        {
            throw new TwainException("The scanner SDK registration was refused.");
        }
    }

    public enum DeviceManagerState
    {
        NotOpened,
        Opened,
    }

    public enum DeviceState
    {
        Closed,
        Opened,
    }

    public enum AcquireModalState
    {
        None,
        ImageAcquired,
        ScanCompleted,
        ScanCanceled,
        ScanFailed,
    }

    public enum PixelType
    {
        BW = 0,
        Gray = 1,
        RGB = 2,
    }

    public class DeviceInfo
    {
        public int Id { get; set; }
        public string ProductName { get; set; }
    }

    public class AcquiredImage : IDisposable
    {
        /// <summary>
        /// This always gives true here, whatever the threshold; the SDK checks the acquired image's
        /// pixels.
        /// </summary>
        public bool IsBlank(float threshold) => true;

        /// <summary>
        /// This always throws here, while the SDK writes the image to the named file.
        /// </summary>
        public void Save(string path) => throw new TwainDeviceException("No image was acquired.");

        public void Dispose()
        {
        }
    }

    public class Device
    {
        public DeviceInfo Info { get; } = new DeviceInfo();
        public DeviceState State { get; private set; }
        public AcquiredImage AcquiredImage { get; private set; }
        public float[] SupportedResolutions { get; set; } = new float[0];
        public PixelType[] SupportedPixelTypes { get; set; } = new PixelType[0];

        /// <summary>
        /// This only sets State here; the SDK opens a session with the TWAIN data source.
        /// </summary>
        public void Open() => State = DeviceState.Opened;

        public void Close() => State = DeviceState.Closed;

        /// <summary>
        /// Without a scanner nothing is acquired: the scan ends at once.
        /// </summary>
        public AcquireModalState AcquireModal() => AcquireModalState.None;
    }

    public class DeviceCollection : List<Device>
    {
        public Device Find(string productName)
        {
            return this.FirstOrDefault(d => d.Info.ProductName == productName) ?? throw new TwainDeviceManagerException($"No device named {productName}.");
        }
    }

    public class DeviceManager
    {
        public DeviceManagerState State { get; private set; }
        public DeviceCollection Devices { get; } = new DeviceCollection();
        public Device DefaultDevice => Devices.FirstOrDefault() ?? throw new TwainDeviceManagerException("No scanner was found.");

        public void Open() => State = DeviceManagerState.Opened;

        public void Close() => State = DeviceManagerState.NotOpened;
    }
}
