// Stand-in for Windows' WMI (System.Management) where the OS is not Windows: only the members that
// Terminal.Sdk calls. It answers "SELECT * FROM <class>" and ManagementClass.GetInstances() from the JSON
// file that WMI_STANDIN_FILE names: {"Win32_Processor": [{"Name": "...", ...}], "Win32_Process": [...]}.

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly JObject _properties;

        internal ManagementObject(JObject properties)
        {
            _properties = properties;
        }

        public object this[string propertyName] =>
            _properties.TryGetValue(propertyName, out var value)
                ? value is JValue plain ? plain.Value : value.ToString()
                : throw new ManagementException("Not found");

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(string className)
        {
            var path = Environment.GetEnvironmentVariable("WMI_STANDIN_FILE");
            var classes = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            if (!(classes[className] is JArray instances)) throw new ManagementException("Invalid class");
            _objects = instances.OfType<JObject>().Select(item => new ManagementObject(item)).ToList();
        }

        public int Count => _objects.Count;

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(_query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success) throw new ManagementException("Invalid query");
            return new ManagementObjectCollection(match.Groups[1].Value);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementClass
    {
        private readonly string _className;

        public ManagementClass(string className)
        {
            _className = className;
        }

        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(_className);
    }
}
