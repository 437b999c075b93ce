/*
 * JSON key-value attribute; both parts start as empty strings rather than null.
 */
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class UpdateAttributeBody
    {
        [JsonProperty("key")] public string Key { get; set; } = string.Empty;

        [JsonProperty("value")] public string Value { get; set; } = string.Empty;
    }
}
