/*
 * Settings for the SDK: server address, terminal and component identity, a component token and
 * custom attributes.
 */
using System;
using System.Collections.Generic;
using Terminal.Sdk.Extensions;

namespace Terminal.Sdk.Models
{
    public class TerminalSdkSettings
    {
        public string Server { get; set; } = "https://gateway.example";
        public Guid TerminalId { get; set; } = Guid.Empty;
        public string ComponentKey { get; set; } = string.Empty;
        /// <summary>
        /// Attributes has no default and stays null unless set, unlike the other strings.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }
        public string ComponentToken { get; set; }
        public bool UseDefaultAttributes { get; set; }        
    }
}
