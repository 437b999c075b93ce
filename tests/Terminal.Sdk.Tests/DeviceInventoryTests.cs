using System;
using System.IO;
using Serilog.Core;
using Terminal.Sdk.Services;
using Xunit;

namespace Terminal.Sdk.Tests
{
    public class DeviceInventoryTests
    {
        private static void UseWmi(string json)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, json);
            Environment.SetEnvironmentVariable("WMI_STANDIN_FILE", file);
        }

        [Fact]
        public void InventoryIsReadFromWmi()
        {
            UseWmi(@"{""Win32_Processor"": [{""Name"": ""Cpu X"", ""MaxClockSpeed"": 3400}]}");
            var service = new DeviceService(Logger.None);

            var processor = service.GetDeviceProcessor();

            Assert.Equal("Cpu X", processor.Name);
            Assert.Equal("3400", processor.MaxClockSpeed);
            Assert.Equal(string.Empty, processor.Caption);
            Assert.Null(service.GetDeviceBIOS().Name);
        }

        [Fact]
        public void AccessCheckNeedsWin32ProcessInstances()
        {
            UseWmi(@"{""Win32_Process"": [{""Name"": ""init""}]}");
            Assert.True(new DeviceService(Logger.None).CheckAccessWin32ProcessInstances());

            UseWmi(@"{""Win32_Process"": []}");
            Assert.False(new DeviceService(Logger.None).CheckAccessWin32ProcessInstances());
        }
    }
}
