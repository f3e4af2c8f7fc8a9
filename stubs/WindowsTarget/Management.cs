// Stand-in for WMI (System.Management) on a Windows target host: the types and members the module
// calls, and only those. Each target is a folder under WINDOWS_TARGETS; see TargetHost.
using System.Collections;
using System.Collections.Generic;
using WindowsTarget;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Impersonate = 3
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    /// <summary>
    /// A scope such as \\192.0.2.10\root\CIMV2; its host names the target.
    /// </summary>
    public class ManagementScope
    {
        internal readonly string Host;

        /// <summary>
        /// The connection options are not kept, so the user name and password play no part here,
        /// unlike System.Management, which connects with them.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            Host = path.TrimStart('\\').Split('\\')[0];
        }
    }

    /// <summary>
    /// The path of a WMI class, such as Win32_Process.
    /// </summary>
    public class ManagementPath
    {
        internal readonly string ClassName;

        public ManagementPath(string path)
        {
            ClassName = path;
        }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(owner[propertyName]); }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                // A property the object does not have gives null in this stub, unlike
                // System.Management, which throws a ManagementException.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
            set { properties[propertyName] = value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        public ManagementScope Scope { get; set; }
        public ManagementPath Path { get; set; }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            return TargetHost.Of(Scope).Invoke(Path.ClassName, methodName, this, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass()
        {
        }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            Scope = scope;
            Path = path;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // This gives an empty object for any method name, unlike System.Management, which
            // gives an object holding the method's declared in-parameters.
            return new ManagementBaseObject();
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(TargetHost.Of(scope).Query(scope, query.QueryString));
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }
}
