/*
 * Wraps a WMI ManagementObject so its properties can be read by name.
 */
using System;
using System.Management;
using Serilog;

namespace Terminal.Sdk.Models
{
    public class DeviceObject
    {
        public ManagementObject ManagementObject { get; set; }

        /// <summary>
        /// Returns the value as text, or null when it is null; any exception, including a null
        /// ManagementObject, is logged with the key and yields an empty string.
        /// </summary>
        public string TryGetValue(string key, ILogger logger)
        {
            try
            {
                return ManagementObject[key]?.ToString();
            }
            catch (Exception e)
            {
                logger.Error(@"[DeviceObject] {Message}. Key:{Key}", e.Message, key);
                return string.Empty;
            }
        }
    }
}
