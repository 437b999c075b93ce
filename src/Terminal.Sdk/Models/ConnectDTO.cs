/*
 * JSON model of a connect response: the terminal's id, RabbitMQ connection settings, a component
 * config and the tasks sent with it.
 */
using System;
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class ConnectDTO
    {
        [JsonProperty("id")] public Guid Id { get; set; }

        [JsonProperty("rabbit_mq_config")] public RabbitMqConfig RabbitMqConfig { get; set; }

        [JsonProperty("config")] public ComponentConfig Config { get; set; }

        /// <summary>
        /// Starts as an empty array, so Tasks is not null when the JSON has no tasks key.
        /// </summary>
        [JsonProperty("tasks")] public TerminalTask[] Tasks { get; set; } = Array.Empty<TerminalTask>();
    }

    public class RabbitMqConfig
    {
        [JsonProperty("port")] public int Port { get; set; }

        /// <summary>
        /// User, password, vhost and host start as empty strings rather than null when the JSON
        /// omits them.
        /// </summary>
        [JsonProperty("user")] public string User { get; set; } = string.Empty;

        [JsonProperty("password")] public string Password { get; set; } = string.Empty;

        [JsonProperty("vhost")] public string Vhost { get; set; } = string.Empty;

        [JsonProperty("host")] public string Host { get; set; } = string.Empty;
    }

    public class ComponentConfig
    {
        /// <summary>
        /// TerminalId and UpdatedAt are nullable and stay null when omitted; Data is left untyped
        /// as object.
        /// </summary>
        [JsonProperty("terminal_id")] public Guid? TerminalId { get; set; }
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("data")] public object Data { get; set; }
        [JsonProperty("updated_at")] public DateTimeOffset? UpdatedAt { get; set; }
    }
}
