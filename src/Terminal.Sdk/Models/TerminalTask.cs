/*
 * JSON task model with id, creation time, expiry in seconds, method name and status; the generic
 * form adds a typed payload.
 */
using System;
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class TerminalTask
    {
        [JsonProperty("id")] public Guid Id { get; set; }

        [JsonProperty("created_at")] public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// Defaults to 3600 seconds, one hour, when the JSON omits it.
        /// </summary>
        [JsonProperty("relative_expiration")] public int RelativeExpiration { get; set; } =
            (int)TimeSpan.FromHours(1).TotalSeconds;

        [JsonProperty("method")] public string Method { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to Success, not InProcess, when absent.
        /// </summary>
        [JsonProperty("status")] public TerminalTaskStatus Status { get; set; } = TerminalTaskStatus.Success;
    }

    public class TerminalTask<TPayload> : TerminalTask where TPayload : class
    {
        [JsonProperty("payload")] public TPayload Payload { get; set; }
    }

    /// <summary>
    /// Explicit values 0, 1 and 2 fix the numbers this enum takes in JSON.
    /// </summary>
    public enum TerminalTaskStatus
    {
        InProcess = 0,
        Success = 1,
        Failed = 2
    }
}
