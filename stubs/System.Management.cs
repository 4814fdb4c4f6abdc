// Stand-in for WMI behind System.Management, which is a Windows service that can't be had here.
// It parses the two WQL forms that USBDISKS sends and answers them from an in-memory store of
// instances and associations that its caller fills.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(string className, IDictionary<string, object> properties)
        {
            ClassName = className;
            this.properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        internal string ClassName { get; private set; }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, whereas a real
            // ManagementObject throws ManagementException.
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        // The in-memory list holds no WMI enumerator to release.
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex SelectAll = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex AssociatorsOf = new Regex(@"^\s*associators\s+of\s+\{(\w+)\.(\w+)='(.*)'\}\s+where\s+assocclass\s*=\s*(\w+)\s*$", RegexOptions.IgnoreCase);

        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = SelectAll.Match(query);
            if (match.Success)
            {
                return new ManagementObjectCollection(WmiStore.Instances(match.Groups[1].Value));
            }
            match = AssociatorsOf.Match(query);
            if (match.Success)
            {
                ManagementObject source = WmiStore.Instances(match.Groups[1].Value)
                    .FirstOrDefault(o => string.Equals(Convert.ToString(o[match.Groups[2].Value]), match.Groups[3].Value));
                return new ManagementObjectCollection(source == null ? Enumerable.Empty<ManagementObject>() : WmiStore.Associators(source, match.Groups[4].Value));
            }
            // Only a bare "select * from" a class and an "associators of" query keyed by one
            // property with an assocclass clause are parsed. Any other query, which real WMI would
            // run or reject with a ManagementException, throws ArgumentException here.
            throw new ArgumentException("Invalid query: " + query);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The instances and associations the stand-in answers from. Its caller fills it.
    /// </summary>
    public static class WmiStore
    {
        private static readonly List<ManagementObject> Objects = new List<ManagementObject>();
        private static readonly List<Tuple<string, ManagementObject, ManagementObject>> Associations = new List<Tuple<string, ManagementObject, ManagementObject>>();

        public static ManagementObject Add(string className, IDictionary<string, object> properties)
        {
            var instance = new ManagementObject(className, properties);
            Objects.Add(instance);
            return instance;
        }

        /// <summary>Links two instances through an association class such as Win32_DiskDriveToDiskPartition.</summary>
        public static void Associate(string assocClass, ManagementObject antecedent, ManagementObject dependent)
        {
            Associations.Add(Tuple.Create(assocClass, antecedent, dependent));
        }

        public static void Clear()
        {
            Objects.Clear();
            Associations.Clear();
        }

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            return Objects.Where(o => string.Equals(o.ClassName, className, StringComparison.OrdinalIgnoreCase));
        }

        internal static IEnumerable<ManagementObject> Associators(ManagementObject source, string assocClass)
        {
            foreach (var association in Associations.Where(a => string.Equals(a.Item1, assocClass, StringComparison.OrdinalIgnoreCase)))
            {
                if (association.Item2 == source) yield return association.Item3;
                else if (association.Item3 == source) yield return association.Item2;
            }
        }
    }
}
