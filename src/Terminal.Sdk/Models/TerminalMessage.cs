/*
 * JSON message envelope holding a method name, with a generic form that adds a typed data payload.
 */
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class TerminalMessage
    {
        [JsonProperty("method")] public string Method { get; set; }
    }

    public class TerminalMessage<TData> : TerminalMessage where TData : class
    {
        [JsonProperty("data")] public TData Data { get; set; }
    }
}
