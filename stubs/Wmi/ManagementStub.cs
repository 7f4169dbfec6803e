// Stand-in for Windows' WMI (System.Management), which Mono does not implement: only the members
// SE_Security.Core calls. Its one class, Win32_Processor, has a single instance whose ProcessorId is
// 16 hexadecimal digits computed from this machine's processor description in /proc/cpuinfo.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace System.Management
{
    internal class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            // Any class name other than Win32_Processor gives an empty collection here, with no
            // error, whereas System.Management reports an unknown class as an error.
            if (className == "Win32_Processor")
            {
                instances.Add(new ManagementObject("ProcessorId", ComputeProcessorId()));
            }
            return new ManagementObjectCollection(instances);
        }

        // The first processor's block, less the lines that change while the machine runs.
        private static string ComputeProcessorId()
        {
            var description = File.ReadLines("/proc/cpuinfo")
                .TakeWhile(line => line.Trim().Length > 0)
                .Where(line => !line.StartsWith("cpu MHz") && !line.StartsWith("bogomips", StringComparison.OrdinalIgnoreCase));
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", description)));
                return BitConverter.ToString(hash, 0, 8).Replace("-", "");
            }
        }
    }

    internal class ManagementObjectCollection
    {
        private readonly List<ManagementObject> instances;

        public ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(instances.GetEnumerator());
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private List<ManagementObject>.Enumerator inner;

            public ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementObject Current
            {
                get { return inner.Current; }
            }

            public bool MoveNext()
            {
                return inner.MoveNext();
            }

            public void Dispose()
            {
                inner.Dispose();
            }
        }
    }

    internal class ManagementObject
    {
        /// <summary>
        /// Each object holds only the one property it was built with. A missing name throws
        /// KeyNotFoundException here, where System.Management's property collection throws
        /// ManagementException.
        /// </summary>
        public readonly Dictionary<string, PropertyData> Properties = new Dictionary<string, PropertyData>();

        public ManagementObject(string property, object value)
        {
            Properties[property] = new PropertyData { Value = value };
        }
    }

    internal class PropertyData
    {
        public object Value { get; set; }
    }
}
