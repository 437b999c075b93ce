// Stand-in for the gateway server that commands terminals (a plain stand-in, not the real server).
// An HttpListener that keeps, in memory, each terminal's attributes, its components' configs and its tasks,
// answers Terminal.Sdk's calls, and takes a person's calls under admin/: create a task, set a config, read
// a terminal's state. Every request needs "Authorization: Bearer <token>".
// Start: dotnet run --project stubs/Gateway -- <url> <token>

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Terminal.Sdk.Models;

namespace Gateway
{
    public class Gateway
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly string _token;
        private readonly Dictionary<Guid, TerminalState> _terminals = new Dictionary<Guid, TerminalState>();

        private readonly RabbitMqConfig _rabbitMq = new RabbitMqConfig
        {
            Host = "127.0.0.1", Port = 5672, User = "guest", Password = "guest", Vhost = "/"
        };

        public Gateway(string url, string token)
        {
            _listener.Prefixes.Add(url);
            _basePath = new Uri(url).AbsolutePath;
            _token = token;
        }

        public static void Main(string[] args)
        {
            new Gateway(args[0], args[1]).Start();
            Console.WriteLine("Gateway stand-in on {0}; Ctrl+C stops it", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening) Serve(_listener.GetContext());
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(_basePath.Length).Trim('/').Split('/');
            var verb = request.HttpMethod;
            if (path[0] == "admin")
            {
                verb = "admin " + verb;
                path = path.Skip(1).ToArray();
            }

            int status;
            object answer;
            try
            {
                (status, answer) = request.Headers["Authorization"] == "Bearer " + _token
                    ? Handle(verb, path, request)
                    : (401, null);
            }
            catch (Exception e)
            {
                (status, answer) = (400, e.Message);
            }

            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.AbsolutePath, status);
            var bytes = answer == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, object) Handle(string verb, string[] path, HttpListenerRequest request)
        {
            if (path.Length < 2 || path[0] != "terminals") return (404, null);
            var id = Guid.Parse(path[1]);
            if (!_terminals.TryGetValue(id, out var terminal)) _terminals[id] = terminal = new TerminalState();
            var key = path.Length > 3 ? path[3] : null;
            var route = string.Join("/", path.Skip(2).Select((item, index) => index == 1 ? "{}" : item));

            switch ($"{verb} {route}".Trim())
            {
                case "POST components/{}/connect":
                    terminal.Attributes = Read<ConnectBody>(request).Attributes;
                    return (200, new ConnectDTO
                    {
                        Id = id,
                        RabbitMqConfig = _rabbitMq,
                        Config = terminal.Configs.TryGetValue(key, out var stored) ? stored : null,
                        Tasks = terminal.Tasks
                            .Where(task => task.Component == key && task.Status == TerminalTaskStatus.InProcess)
                            .ToArray()
                    });
                case "PUT components/{}/config":
                    return (200, SetConfig(terminal, id, key, Read<UpdateConfig<JToken>>(request).Data));
                case "PUT attributes":
                    terminal.Attributes = Read<UpdateAttributeBody[]>(request);
                    return (200, terminal.Attributes);
                case "POST tasks/{}/complete":
                    var completed = terminal.Tasks.FirstOrDefault(task => task.Id == Guid.Parse(path[3]));
                    if (completed == null) return (404, null);
                    Complete(completed, request);
                    return (200, completed);
                case "admin POST components/{}/tasks":
                    var created = Read<GatewayTask>(request);
                    created.Id = Guid.NewGuid();
                    created.CreatedAt = DateTimeOffset.Now;
                    created.Status = TerminalTaskStatus.InProcess;
                    created.Component = key;
                    terminal.Tasks.Add(created);
                    Publish(id, key, "task_created", created);
                    return (200, created);
                case "admin PUT components/{}/config":
                    var config = SetConfig(terminal, id, key, Read<JToken>(request));
                    Publish(id, key, "config_updated", config);
                    return (200, config);
                case "admin GET":
                    return (200, terminal);
                default:
                    return (404, null);
            }
        }

        private void Publish(Guid id, string key, string method, object data)
        {
            using var connection = new ConnectionFactory
            {
                HostName = _rabbitMq.Host, Port = _rabbitMq.Port, UserName = _rabbitMq.User,
                Password = _rabbitMq.Password, VirtualHost = _rabbitMq.Vhost
            }.CreateConnection();
            using var channel = connection.CreateModel();
            var queue = channel.QueueDeclare($"terminal.{id}.{key}", false, false, false).QueueName;
            var message = new TerminalMessage<object> { Method = method, Data = data };
            channel.BasicPublish("", queue, null, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
        }

        private static ComponentConfig SetConfig(TerminalState terminal, Guid id, string key, JToken data)
        {
            return terminal.Configs[key] = new ComponentConfig
            {
                TerminalId = id, Key = key, Data = data, UpdatedAt = DateTimeOffset.Now
            };
        }

        private static void Complete(GatewayTask task, HttpListenerRequest request)
        {
            var content = new StreamContent(request.InputStream);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
            HttpContent body = content;
            if (content.IsMimeMultipartContent())
            {
                var parts = content.ReadAsMultipartAsync().Result.Contents;
                body = parts.First(part => part.Headers.ContentDisposition.Name.Trim('"') == "body");
                var file = parts.FirstOrDefault(part => part.Headers.ContentDisposition.Name.Trim('"') == "file");
                task.FileName = file?.Headers.ContentDisposition.FileName.Trim('"');
                task.FileSize = file?.ReadAsByteArrayAsync().Result.Length;
            }

            var completion = JsonConvert.DeserializeObject<CompleteTaskBody<JToken>>(body.ReadAsStringAsync().Result);
            task.Status = completion.Status;
            task.Result = completion.Result;
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            return JsonConvert.DeserializeObject<T>(new StreamReader(request.InputStream).ReadToEnd());
        }
    }

    public class TerminalState
    {
        [JsonProperty("attributes")] public UpdateAttributeBody[] Attributes { get; set; }

        [JsonProperty("configs")] public Dictionary<string, ComponentConfig> Configs { get; } =
            new Dictionary<string, ComponentConfig>();

        [JsonProperty("tasks")] public List<GatewayTask> Tasks { get; } = new List<GatewayTask>();
    }

    public class GatewayTask : TerminalTask<JToken>
    {
        [JsonProperty("component")] public string Component { get; set; }

        [JsonProperty("result")] public JToken Result { get; set; }

        [JsonProperty("file_name")] public string FileName { get; set; }

        [JsonProperty("file_size")] public int? FileSize { get; set; }
    }
}
