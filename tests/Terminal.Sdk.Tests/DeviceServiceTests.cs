using System.Text.RegularExpressions;
using Serilog.Core;
using Terminal.Sdk.Services;
using Xunit;

// The device GUID's file and WMI_STANDIN_FILE are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Terminal.Sdk.Tests
{
    public class DeviceServiceTests
    {
        [Fact]
        public void DeviceGuidIsMadeOnceAndReadBack()
        {
            var guid = new DeviceService(Logger.None).TryGetDeviceGuid();

            Assert.NotEqual(System.Guid.Empty, guid);
            Assert.Equal(guid, new DeviceService(Logger.None).TryGetDeviceGuid());
        }

        [Fact]
        public void MacAddressIsAnUpInterfacesAddress()
        {
            var mac = new DeviceService(Logger.None).TryGetMacAddress();

            Assert.Matches(new Regex("^([0-9A-F]{2}:){5}[0-9A-F]{2}$"), mac);
        }
    }
}
