/*
 * JSON body carrying the terminal's attribute key-value pairs under the key attributes.
 */
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class ConnectBody
    {
        [JsonProperty("attributes")] public UpdateAttributeBody[] Attributes { get; set; }
    }
}
