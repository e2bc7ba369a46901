// Stand-in for WMI (System.Management), not the framework's assembly: the classes and the
// firmware's method buffers are files in the machine folder, "machine" beside the program or the
// folder named by STUB_MACHINE.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    /// <summary>
    /// Property names are matched without regard to case, as WMI matches them.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
            set { properties[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName)
        {
            return this[propertyName];
        }

        internal static string MachineFile(string name)
        {
            string folder = Environment.GetEnvironmentVariable("STUB_MACHINE");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine");
            return Path.Combine(folder, name);
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string className;

        internal ManagementObject()
        {
        }

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options)
        {
            className = pathString.Split('.')[0];
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// A method given in-parameters keeps their Bytes in class.method.bin, as the firmware
        /// keeps them; one given none returns that file as Data.Bytes.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            string file = MachineFile(className + "." + methodName + ".bin");
            ManagementBaseObject result = new ManagementBaseObject();
            if (inParameters != null)
            {
                File.WriteAllBytes(file, (byte[])inParameters["Bytes"]);
            }
            else
            {
                ManagementBaseObject data = new ManagementBaseObject();
                data["Bytes"] = File.ReadAllBytes(file);
                result["Data"] = data;
            }
            return result;
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// SELECT * FROM class: one instance per line of class.txt, after its header of
        /// Name:Type columns; each value is converted to its column's type.
        /// </summary>
        public List<ManagementObject> Get()
        {
            string[] lines = File.ReadAllLines(ManagementBaseObject.MachineFile(queryString.Split(' ').Last() + ".txt"));
            string[][] columns = Fields(lines[0]).Select(a => a.Split(':')).ToArray();
            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (string line in lines.Skip(1))
            {
                string[] values = Fields(line);
                if (values.Length == 0) continue;

                ManagementObject instance = new ManagementObject();
                for (int i = 0; i < columns.Length; i++)
                    instance[columns[i][0]] = Convert.ChangeType(values[i], Type.GetType("System." + columns[i][1]), CultureInfo.InvariantCulture);
                instances.Add(instance);
            }
            return instances;
        }

        private static string[] Fields(string line)
        {
            return line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
