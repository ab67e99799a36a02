// Stand-in for System.Management (WMI), compiled into the service only when it is not built on
// Windows: Mono's throws NotImplementedException. A search finds this computer, whose UserName is
// the user that this process runs as, "DOMAIN\user".
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementBaseObject[] objects = { new ManagementBaseObject() };

        public int Count { get { return this.objects.Length; } }

        public IEnumerator GetEnumerator()
        {
            return this.objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>
        {
            { "UserName", Environment.UserDomainName + "\\" + Environment.UserName },
        };

        public object this[string propertyName]
        {
            get { return this.properties[propertyName]; }
        }
    }
}
