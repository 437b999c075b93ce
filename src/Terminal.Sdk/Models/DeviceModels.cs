namespace Terminal.Sdk.Models
{
    public class DeviceProcessor
    {
        public string Caption { get; set; }
        public string DeviceID { get; set; }
        public string Manufacturer { get; set; }
        public string MaxClockSpeed { get; set; }
        public string Name { get; set; }
        public string SocketDesignation { get; set; }
    }

    public class DeviceSystemEnclosure
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string LockPresent { get; set; }
        public string SerialNumber { get; set; }
        public string SMBIOSAssetTag { get; set; }
        public string SecurityStatus { get; set; }
    }

    public class DeviceComputerSystem
    {
        public string Domain { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string PrimaryOwnerName { get; set; }
        public string TotalPhysicalMemory { get; set; }
    }

    public class DeviceOperatingSystem
    {
        public string OperatingSystem { get; set; }
        public string Organization { get; set; }
        public string BuildNumber { get; set; }
        public string RegisteredUser { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
    }

    public class DeviceDiskDrive
    {
        public string Partitions { get; set; }
        public string DeviceID { get; set; }
        public string Model { get; set; }
        public string Size { get; set; }
        public string Caption { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DeviceBIOS
    {
        public string SMBIOSBIOSVersion { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
    }
}
