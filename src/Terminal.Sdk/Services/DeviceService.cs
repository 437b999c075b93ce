using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using Serilog;
using Terminal.Sdk.Extensions;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Services
{
    public class DeviceService : IDeviceService
    {
        private readonly ILogger _logger;

        private DeviceBIOS _deviceBIOS;
        private DeviceDiskDrive _deviceDiskDrive;
        private DeviceOperatingSystem _deviceOperatingSystem;
        private DeviceComputerSystem _deviceComputerSystem;
        private DeviceSystemEnclosure _deviceSystemEnclosure;
        private DeviceProcessor _deviceProcessor;

        private DeviceContext _context;

        public DeviceService(ILogger logger)
        {
            _logger = logger;
        }

        private string DataStoragePath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "VersionControl",
                "data");

        private string ContextFile => Path.Combine(DataStoragePath, "context");

        public Guid TryGetDeviceGuid()
        {
            try
            {
                Guid result = GetOrCreateDeviceKey();
                _logger.Information("[DeviceService]: DeviceGuid: {DeviceGuid}", result);
                return result;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "[DeviceService]: {Message}", exc.Message);
                return Guid.Empty;
            }
        }

        public string TryGetMacAddress()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(
                        nic => nic.OperationalStatus == OperationalStatus.Up
                               && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(
                        item => item.GetPhysicalAddress()
                            .GetAddressBytes()
                            .Select(address => address.ToString("X2"))
                            .ToArray())
                    .Select(item => string.Join(":", item))
                    .OrderByDescending(item => item)
                    .FirstOrDefault();
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "[DeviceService]: {Message}", exc.Message);
                return string.Empty;
            }
        }

        public DeviceProcessor GetDeviceProcessor()
        {
            if (_deviceProcessor != null) return _deviceProcessor;
            _deviceProcessor = TryGetDevice<DeviceProcessor>(
                "Win32_Processor",
                device => new DeviceProcessor
                {
                    Caption = device.TryGetValue("Caption", _logger),
                    DeviceID = device.TryGetValue("DeviceID", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    MaxClockSpeed = device.TryGetValue("MaxClockSpeed", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    SocketDesignation = device.TryGetValue("SocketDesignation", _logger)
                });
            return _deviceProcessor;
        }

        public DeviceSystemEnclosure GetDeviceSystemEnclosure()
        {
            if (_deviceSystemEnclosure != null) return _deviceSystemEnclosure;
            _deviceSystemEnclosure = TryGetDevice<DeviceSystemEnclosure>(
                "Win32_SystemEnclosure",
                device => new DeviceSystemEnclosure
                {
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    LockPresent = device.TryGetValue("LockPresent", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    SMBIOSAssetTag = device.TryGetValue("SMBIOSAssetTag", _logger),
                    SecurityStatus = device.TryGetValue("SecurityStatus", _logger)
                });
            return _deviceSystemEnclosure;
        }

        public DeviceComputerSystem GetDeviceComputerSystem()
        {
            if (_deviceComputerSystem != null) return _deviceComputerSystem;
            _deviceComputerSystem = TryGetDevice<DeviceComputerSystem>(
                "Win32_ComputerSystem",
                device => new DeviceComputerSystem
                {
                    Domain = device.TryGetValue("Domain", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    PrimaryOwnerName = device.TryGetValue("PrimaryOwnerName", _logger),
                    TotalPhysicalMemory = device.TryGetValue("TotalPhysicalMemory", _logger)
                });
            return _deviceComputerSystem;
        }

        public DeviceOperatingSystem GetDeviceOperatingSystem()
        {
            if (_deviceOperatingSystem != null) return _deviceOperatingSystem;
            _deviceOperatingSystem = TryGetDevice<DeviceOperatingSystem>(
                "Win32_OperatingSystem",
                device => new DeviceOperatingSystem
                {
                    OperatingSystem = device.TryGetValue("Caption", _logger),
                    Organization = device.TryGetValue("Organization", _logger),
                    BuildNumber = device.TryGetValue("BuildNumber", _logger),
                    RegisteredUser = device.TryGetValue("RegisteredUser", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    Version = device.TryGetValue("Version", _logger)
                });
            return _deviceOperatingSystem;
        }

        public DeviceDiskDrive GetDeviceDiskDrive()
        {
            if (_deviceDiskDrive != null) return _deviceDiskDrive;
            _deviceDiskDrive = TryGetDevice<DeviceDiskDrive>(
                "Win32_DiskDrive",
                device => new DeviceDiskDrive
                {
                    Partitions = device.TryGetValue("Partitions", _logger),
                    DeviceID = device.TryGetValue("DeviceID", _logger),
                    Model = device.TryGetValue("Model", _logger),
                    Size = device.TryGetValue("Size", _logger),
                    Caption = device.TryGetValue("Caption", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger)
                });
            return _deviceDiskDrive;
        }

        public DeviceBIOS GetDeviceBIOS()
        {
            if (_deviceBIOS != null) return _deviceBIOS;
            _deviceBIOS = TryGetDevice<DeviceBIOS>(
                "Win32_BIOS",
                device => new DeviceBIOS
                {
                    SMBIOSBIOSVersion = device.TryGetValue("SMBIOSBIOSVersion", _logger),
                    Manufacturer = device.TryGetValue("Manufacturer", _logger),
                    Name = device.TryGetValue("Name", _logger),
                    SerialNumber = device.TryGetValue("SerialNumber", _logger),
                    Version = device.TryGetValue("Version", _logger)
                });
            return _deviceBIOS;
        }

        public bool CheckAccessWin32ProcessInstances()
        {
            try
            {
                var @class = new ManagementClass("Win32_Process");
                var instances = @class.GetInstances();
                if (instances == null) return false;
                if (instances.Count <= 0) return false;
                return true;
            }
            catch (ManagementException)
            {
                return false;
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "[DeviceService]: {Message}.\n Класс: Win32_Process", exc.Message);
                return false;
            }
        }

        private TResult TryGetDevice<TResult>(string className, Func<DeviceObject, TResult> func)
            where TResult : class, new()
        {
            var query = $"SELECT * FROM {className}";
            try
            {
                using var searcher = new ManagementObjectSearcher(query);
                using var entity = searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                if (entity == null) throw new Exception($"Query: {query}");
                var result = func(
                    new DeviceObject
                    {
                        ManagementObject = entity
                    });
                _logger.Information(
                    "[Debug] Найдено устройство: {@Device}.\n" +
                    "  Для поиска использован запрос: {Query}",
                    result,
                    query);
                return result;
            }
            catch (Exception exc)
            {
                _logger.Error(
                    exc,
                    "[DeviceService]: {Message}.\n" +
                    "  Для поиска использован запрос: {Query}",
                    exc.Message, query);
                return new TResult();
            }
        }

        private Guid GetOrCreateDeviceKey()
        {
            if (_context == null) _context = GetContext();
            if (_context != null) return _context.DeviceId;
            _context = new DeviceContext
            {
                DeviceId = Guid.NewGuid()
            };
            _context = SaveContext(_context);
            return _context != null
                ? _context.DeviceId
                : Guid.Empty;
        }

        private DeviceContext GetContext()
        {
            try
            {
                using FileStream fileStream = File.Open(ContextFile, FileMode.Open);
                using var binaryReader = new BinaryReader(fileStream, Encoding.UTF8, false);
                return new DeviceContext
                {
                    DeviceId = new Guid(binaryReader.ReadBytes(16))
                };
            }
            catch (Exception exc)
            {
                _logger.Error(exc, exc.Message);
                return null;
            }
        }

        private DeviceContext SaveContext(DeviceContext context)
        {
            if (!Directory.Exists(DataStoragePath))
            {
                DirectoryHelper.TryCreateDirectoryWithFullAccess(DataStoragePath, _logger);
            }

            try
            {
                using (FileStream fileStream = File.Open(ContextFile, FileMode.Create))
                using (var binaryWriter = new BinaryWriter(fileStream, Encoding.UTF8, false))
                {
                    binaryWriter.Write(context.DeviceId.ToByteArray());
                }

                return GetContext();
            }
            catch (Exception exc)
            {
                _logger.Error(exc, exc.Message);
                return null;
            }
        }

        private class DeviceContext
        {
            public Guid DeviceId { get; set; }
        }
    }
}
