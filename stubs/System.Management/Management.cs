// Stand-in for WMI (System.Management): reads instances from the stand-in machine's repository,
// the XML file named by the WMI_REPOSITORY environment variable. One element is one instance,
// named by its class, with its properties as attributes.
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly string path;
        private PropertyDataCollection properties;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        internal ManagementObject(XmlElement instance)
        {
            properties = new PropertyDataCollection(instance);
        }

        // A path such as win32_logicaldisk.deviceid="c:" names a class and a key.
        public void Get()
        {
            string keyPath = path.Substring(0, path.IndexOf('='));
            string className = ClassOf(keyPath.Substring(0, keyPath.LastIndexOf('.')));
            string keyName = keyPath.Substring(keyPath.LastIndexOf('.') + 1);
            string keyValue = path.Substring(path.IndexOf('=') + 1).Trim('"', '\'');
            foreach (XmlElement instance in Repository.Instances(className))
            {
                PropertyDataCollection candidate = new PropertyDataCollection(instance);
                if (string.Equals(candidate[keyName].Value as string, keyValue, StringComparison.OrdinalIgnoreCase))
                {
                    properties = candidate;
                    return;
                }
            }
            // A key value that matches no instance throws KeyNotFoundException in this stub, where
            // System.Management throws ManagementException.
            throw new KeyNotFoundException("Not found: " + path);
        }

        public PropertyDataCollection Properties
        {
            get { return properties; }
        }

        public object this[string propertyName]
        {
            // On an object built from a path, this throws NullReferenceException until Get() is
            // called, unlike System.Management, which binds to the instance on first access.
            get { return properties[propertyName].Value; }
        }

        // \\HOST\root\cimv2:Win32_BIOS names the class after the colon.
        internal static string ClassOf(string path)
        {
            // Only the class name is kept here; the host and namespace are ignored, unlike
            // System.Management.
            return path.Substring(path.LastIndexOf(':') + 1);
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = ManagementObject.ClassOf(path);
        }

        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            foreach (XmlElement instance in Repository.Instances(className))
                found.Add(new ManagementObject(instance));
            return new ManagementObjectCollection(found);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class PropertyDataCollection
    {
        private readonly XmlElement instance;

        internal PropertyDataCollection(XmlElement instance)
        {
            this.instance = instance;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                foreach (XmlAttribute attribute in instance.Attributes)
                {
                    if (string.Equals(attribute.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                        return new PropertyData(attribute.Value);
                }
                throw new KeyNotFoundException("Not found: " + propertyName);
            }
        }
    }

    public class PropertyData
    {
        private readonly object value;

        internal PropertyData(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
        }
    }

    internal static class Repository
    {
        public static IEnumerable<XmlElement> Instances(string className)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Environment.GetEnvironmentVariable("WMI_REPOSITORY"));
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement instance = node as XmlElement;
                if (instance != null && string.Equals(instance.Name, className, StringComparison.OrdinalIgnoreCase))
                    yield return instance;
            }
        }
    }
}
