// Stand-in for System.Management (WMI), whose ManagementClass throws NotImplementedException under Mono.
// Only the members ActivationService.ProductIsActivated calls: the instances of Win32_Processor
// (ProcessorId, read from this machine's /proc/cpuinfo) and Win32_NetworkAdapterConfiguration
// (IPEnabled and MacAddress, read from this machine's network interfaces). No other class or query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            var instances = new List<ManagementObject>();
            // Any other path gives an empty collection in this stub, whereas System.Management
            // would query WMI for that class.
            if (path == "Win32_Processor")
            {
                instances.Add(new ManagementObject(new Dictionary<string, object> { { "ProcessorId", ProcessorId() } }));
            }
            else if (path == "Win32_NetworkAdapterConfiguration")
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
                    instances.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        { "IPEnabled", adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.GetIPProperties().UnicastAddresses.Count > 0 },
                        { "MacAddress", string.Join(":", mac.Select(b => b.ToString("X2"))) },
                    }));
                }
            }
            return new ManagementObjectCollection(instances);
        }

        // The identifying fields of the first processor in /proc/cpuinfo (family, model and stepping on
        // x86; implementer, variant, part and revision on Arm), each as a hexadecimal number.
        private static string ProcessorId()
        {
            string[] keys = { "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };
            string id = "";
            foreach (string line in File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != ""))
            {
                string[] pair = line.Split(new[] { ':' }, 2);
                if (pair.Length == 2 && keys.Contains(pair[0].Trim()))
                {
                    string value = pair[1].Trim();
                    long number;
                    if (value.StartsWith("0x"))
                        id += Convert.ToInt64(value.Substring(2), 16).ToString("X");
                    else if (long.TryParse(value, out number))
                        id += number.ToString("X");
                }
            }
            return id;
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

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> values;

        internal ManagementObject(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, where System.Management
            // throws ManagementException.
            get { return values[propertyName]; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(values); }
        }

        /// <summary>
        /// Does nothing in this stub; the real ManagementObject releases its underlying WMI object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(values[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
