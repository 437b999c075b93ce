/*
 * JSON body pairing a task's status with its typed result, under keys status and result.
 */
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class CompleteTaskBody<TResult> where TResult : class
    {
        [JsonProperty("status")] public TerminalTaskStatus Status { get; set; }

        [JsonProperty("result")] public TResult Result { get; set; }
    }
}
