// Stand-in for WMI (System.Management) where the real one is missing (Mono on Linux): reads instances from a folder.

using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, string> properties;

        internal ManagementBaseObject(Dictionary<string, string> properties) => this.properties = properties;

        public object this[string name] => GetPropertyValue(name);

        /// <summary>The property's value, always a string; a property the instance lacks throws "Not found".</summary>
        public object GetPropertyValue(string name) =>
            properties.TryGetValue(name, out string value) ? value : throw new ManagementException("Not found");
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, string> properties) : base(properties)
        {
        }

        // The stand-in's instances have no methods.
        public object InvokeMethod(string methodName, object[] args) =>
            throw new ManagementException("Method not found: " + methodName);
    }

    public class ManagementObjectCollection : ICollection
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) => this.objects = objects;

        public int Count => objects.Count;

        public object SyncRoot => this;

        bool ICollection.IsSynchronized => false;

        void ICollection.CopyTo(Array array, int index) => ((ICollection)objects).CopyTo(array, index);

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class SelectQuery
    {
        public string QueryString { get; set; }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex SelectAll =
            new Regex(@"^\s*select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);

        private readonly SelectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query) => this.query = query;

        /// <summary>Runs "SELECT * FROM class"; any other query text throws "Invalid query".</summary>
        public ManagementObjectCollection Get()
        {
            Match match = SelectAll.Match(query?.QueryString ?? "");
            if (!match.Success)
                throw new ManagementException("Invalid query");
            var objects = new List<ManagementObject>();
            foreach (string file in WmiFolder.InstanceFiles(match.Groups[1].Value))
                objects.Add(new ManagementObject(WmiFolder.ReadInstance(file)));
            return new ManagementObjectCollection(objects);
        }
    }
}
