using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Serilog;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Services
{
    public class TerminalService : ITerminalService, IDisposable
    {
        private readonly TerminalSdkSettings _settings;
        private readonly IDeviceService _deviceService;
        private readonly ILogger _logger;
        private readonly HttpClient _httpClient;
        private readonly Dictionary<string, Action<JToken>> _taskHandlers = new Dictionary<string, Action<JToken>>();

        private Action<JToken> _configHandler;
        private ConnectDTO _connect;
        private IConnection _connection;

        public TerminalService(TerminalSdkSettings settings, IDeviceService deviceService, ILogger logger)
        {
            _settings = settings;
            _deviceService = deviceService;
            _logger = logger;
            _httpClient = new HttpClient { BaseAddress = new Uri(settings.Server.TrimEnd('/') + "/") };
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", settings.ComponentToken);
        }

        private Guid TerminalId =>
            _settings.TerminalId != Guid.Empty ? _settings.TerminalId : _deviceService.TryGetDeviceGuid();

        private string ComponentPath => $"terminals/{TerminalId}/components/{_settings.ComponentKey}";

        public void OnConfigUpdated<TConfig>(Action<TConfig> handler) where TConfig : class
        {
            _configHandler = data => handler(data.ToObject<TConfig>());
        }

        public void OnTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler)
            where TPayload : class
        {
            _taskHandlers[methodName] = task => handler(task.ToObject<TerminalTask<TPayload>>());
        }

        public async Task TaskCompleteAsync<TResult>(Guid taskId, TerminalTaskStatus terminalTaskStatus,
            TResult result, string filePath = null) where TResult : class
        {
            HttpContent content = Json(new CompleteTaskBody<TResult> { Status = terminalTaskStatus, Result = result });
            if (filePath != null)
            {
                content = new MultipartFormDataContent
                {
                    { content, "body" },
                    { new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath) }
                };
            }

            await SendAsync(HttpMethod.Post, $"terminals/{TerminalId}/tasks/{taskId}/complete", content);
        }

        public async Task UpdateConfigAsync<TConfig>(TConfig config) where TConfig : class
        {
            await SendAsync(HttpMethod.Put, $"{ComponentPath}/config",
                Json(new UpdateConfig<TConfig> { Key = _settings.ComponentKey, Data = config }));
        }

        public async Task UpdateAttributesAsync(UpdateAttributeBody[] attributes)
        {
            await SendAsync(HttpMethod.Put, $"terminals/{TerminalId}/attributes", Json(attributes));
        }

        public UpdateAttributeBody[] GetAttributes()
        {
            var attributes = (_settings.Attributes ?? new Dictionary<string, string>())
                .Select(item => new UpdateAttributeBody { Key = item.Key, Value = item.Value })
                .ToList();
            if (_settings.UseDefaultAttributes)
            {
                attributes.AddRange(new[]
                {
                    Attribute("device_guid", _deviceService.TryGetDeviceGuid().ToString()),
                    Attribute("mac_address", _deviceService.TryGetMacAddress()),
                    Attribute("processor", _deviceService.GetDeviceProcessor()),
                    Attribute("system_enclosure", _deviceService.GetDeviceSystemEnclosure()),
                    Attribute("computer_system", _deviceService.GetDeviceComputerSystem()),
                    Attribute("operating_system", _deviceService.GetDeviceOperatingSystem()),
                    Attribute("disk_drive", _deviceService.GetDeviceDiskDrive()),
                    Attribute("bios", _deviceService.GetDeviceBIOS())
                });
            }

            return attributes.ToArray();
        }

        public async Task ConnectAsync()
        {
            var answer = await SendAsync(HttpMethod.Post, $"{ComponentPath}/connect",
                Json(new ConnectBody { Attributes = GetAttributes() }));
            _connect = answer.ToObject<ConnectDTO>();
            _logger.Information("[TerminalService]: Connected as {TerminalId}", _connect.Id);

            if (_connect.Config?.Key == _settings.ComponentKey) _configHandler?.Invoke(answer["config"]["data"]);
            foreach (var task in answer["tasks"] ?? new JArray()) HandleTask(task);
        }

        public async Task ConnectWithMqAsync()
        {
            await ConnectAsync();
            var config = _connect.RabbitMqConfig;
            _connection = new ConnectionFactory
            {
                HostName = config.Host, Port = config.Port, UserName = config.User, Password = config.Password,
                VirtualHost = config.Vhost
            }.CreateConnection();
            var channel = _connection.CreateModel();
            var queue = channel.QueueDeclare($"terminal.{_connect.Id}.{_settings.ComponentKey}", false, false, false);
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (sender, delivery) => HandleMessage(
                JsonConvert.DeserializeObject<TerminalMessage<JToken>>(Encoding.UTF8.GetString(delivery.Body.ToArray())));
            channel.BasicConsume(queue.QueueName, true, consumer);
        }

        public void Dispose()
        {
            _connection?.Dispose();
            _httpClient.Dispose();
        }

        private void HandleMessage(TerminalMessage<JToken> message)
        {
            switch (message.Method)
            {
                case "config_updated":
                    var update = message.Data.ToObject<UpdateConfig<JToken>>();
                    if (update.Key == _settings.ComponentKey) _configHandler?.Invoke(update.Data);
                    break;
                case "task_created":
                    HandleTask(message.Data);
                    break;
                default:
                    _logger.Warning("[TerminalService]: Message of method {Method} dropped", message.Method);
                    break;
            }
        }

        private void HandleTask(JToken task)
        {
            var method = (string)task["method"];
            if (_taskHandlers.TryGetValue(method, out var handler))
            {
                handler(task);
                return;
            }

            _logger.Warning("[TerminalService]: No handler for task {TaskId} of method {Method}", task["id"], method);
        }

        private static UpdateAttributeBody Attribute(string key, object value) =>
            new UpdateAttributeBody { Key = key, Value = value as string ?? JsonConvert.SerializeObject(value) };

        private static HttpContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private async Task<JToken> SendAsync(HttpMethod method, string path, HttpContent content)
        {
            using var response = await _httpClient.SendAsync(new HttpRequestMessage(method, path) { Content = content });
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                _logger.Error("[TerminalService]: {Method} {Path} refused: {StatusCode} {Message}",
                    method, path, (int)response.StatusCode, text);
                response.EnsureSuccessStatusCode();
            }

            return string.IsNullOrEmpty(text) ? null : JToken.Parse(text);
        }
    }
}
