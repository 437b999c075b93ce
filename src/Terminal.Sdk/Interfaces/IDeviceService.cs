/*
 * Declares queries for a device's identity and hardware details, each returned as a model type,
 * plus a check on whether Win32 process instances can be reached.
 */
using System;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Interfaces
{
    public interface IDeviceService
    {
        string TryGetMacAddress();
        Guid TryGetDeviceGuid();
        DeviceProcessor GetDeviceProcessor();
        DeviceSystemEnclosure GetDeviceSystemEnclosure();
        DeviceComputerSystem GetDeviceComputerSystem();
        DeviceOperatingSystem GetDeviceOperatingSystem();
        DeviceDiskDrive GetDeviceDiskDrive();
        DeviceBIOS GetDeviceBIOS();
        bool CheckAccessWin32ProcessInstances();
    }
}
