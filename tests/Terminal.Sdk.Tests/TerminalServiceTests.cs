using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog.Core;
using Terminal.Sdk.Models;
using Terminal.Sdk.Services;
using Xunit;

namespace Terminal.Sdk.Tests
{
    public class TerminalServiceTests
    {
        private static readonly string Server = StartGateway();
        private Guid _terminalId = Guid.NewGuid();

        private static string StartGateway()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            new Gateway.Gateway(url, "token").Start();
            return url;
        }

        private JToken Admin(string method, string path, string json = "")
        {
            using var client = new WebClient { Headers = { ["Authorization"] = "Bearer token" } };
            var url = $"{Server}admin/terminals/{_terminalId}/{path}";
            return JToken.Parse(method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, json));
        }

        private TerminalService Service(string token = "token") =>
            new TerminalService(
                new TerminalSdkSettings
                {
                    Server = Server, TerminalId = _terminalId, ComponentKey = "app", ComponentToken = token,
                    Attributes = new Dictionary<string, string> { ["site"] = "A" }
                },
                new DeviceService(Logger.None),
                Logger.None);

        [Fact]
        public async Task ConnectHandsConfigAndPendingTasksToHandlers()
        {
            Admin("PUT", "components/app/config", "{'volume': 3}");
            var created = Admin("POST", "components/app/tasks", "{'method': 'echo', 'payload': {'text': 'hi'}}");
            Admin("POST", "components/app/tasks", "{'method': 'other'}");
            JObject config = null;
            TerminalTask<JObject> task = null;
            var service = Service();
            service.OnConfigUpdated<JObject>(item => config = item);
            service.OnTaskCreated<JObject>("echo", item => task = item);

            await service.ConnectAsync();

            Assert.Equal(3, (int)config["volume"]);
            Assert.Equal((Guid)created["id"], task.Id);
            Assert.Equal("hi", (string)task.Payload["text"]);
        }

        [Fact]
        public async Task CompletedTaskIsRecordedWithFileAndNoLongerPending()
        {
            var created = Admin("POST", "components/app/tasks", "{'method': 'echo'}");
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "12345");
            var service = Service();
            var handled = 0;
            service.OnTaskCreated<JObject>("echo", item => handled++);

            await service.TaskCompleteAsync((Guid)created["id"], TerminalTaskStatus.Success, new { text = "done" }, file);
            await service.ConnectAsync();

            var task = Admin("GET", "")["tasks"][0];
            Assert.Equal(1, (int)task["status"]);
            Assert.Equal("done", (string)task["result"]["text"]);
            Assert.Equal(Path.GetFileName(file), (string)task["file_name"]);
            Assert.Equal(5, (int)task["file_size"]);
            Assert.Equal(0, handled);
        }

        [Fact]
        public async Task PushedConfigComesBackOnNextConnect()
        {
            JObject config = null;
            var service = Service();
            service.OnConfigUpdated<JObject>(item => config = item);

            await service.UpdateConfigAsync(new { volume = 5 });
            await service.ConnectAsync();

            Assert.Equal(5, (int)config["volume"]);
        }

        [Fact]
        public async Task AttributesAreRecordedWithDevicesOwnWhenAsked()
        {
            var service = Service();
            Assert.Equal(new[] { "site" }, service.GetAttributes().Select(item => item.Key));

            var settings = new TerminalSdkSettings { Server = Server, ComponentToken = "token", UseDefaultAttributes = true };
            var withDevice = new TerminalService(settings, new DeviceService(Logger.None), Logger.None);
            await withDevice.UpdateAttributesAsync(withDevice.GetAttributes());

            _terminalId = new DeviceService(Logger.None).TryGetDeviceGuid();
            var attributes = (JArray)Admin("GET", "")["attributes"];
            Assert.Equal(new[] { "device_guid", "mac_address", "processor", "system_enclosure", "computer_system",
                "operating_system", "disk_drive", "bios" }, attributes.Select(item => (string)item["key"]));
        }

        [Fact]
        public async Task MqHandsLiveTasksAndConfigToHandlers()
        {
            var task = new TaskCompletionSource<TerminalTask<JObject>>();
            var config = new TaskCompletionSource<JObject>();
            using var service = Service();
            service.OnTaskCreated<JObject>("echo", item => task.TrySetResult(item));
            service.OnConfigUpdated<JObject>(item => config.TrySetResult(item));
            await service.ConnectWithMqAsync();

            Admin("POST", "components/app/tasks", "{'method': 'echo', 'payload': {'text': 'live'}}");
            Admin("PUT", "components/app/config", "{'volume': 7}");

            var received = Task.WhenAll(task.Task, config.Task);
            Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
            Assert.Equal("live", (string)(await task.Task).Payload["text"]);
            Assert.Equal(7, (int)(await config.Task)["volume"]);
        }

        [Fact]
        public async Task WrongTokenEndsInException()
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => Service("wrong").ConnectAsync());
        }
    }
}
