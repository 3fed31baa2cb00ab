// Part of the stand-in for the platform: hands out the system instances, each created on its first
// request, and creates instances by type GUID.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.Components
{
    internal class InstanceFactory : IInstanceFactory
    {
        private readonly ComponentManager _manager;
        private readonly Dictionary<string, object> _instances = new Dictionary<string, object>();
        private readonly HashSet<string> _creating = new HashSet<string>();

        internal InstanceFactory(ComponentManager manager)
        {
            _manager = manager;
        }

        public event EventHandler SystemInstanceCreated;

        private TypeInformation FindSystemType(string stInterface)
        {
            // A plug-in's system type comes before the platform's stand-in of the same interface.
            return _manager.ActiveTypes(t => t.SystemItf == stInterface).OrderBy(t => t.PlugIn == null).FirstOrDefault();
        }

        public bool IsSystemInstanceAvailable(string stInterface)
        {
            lock (_instances)
            {
                if (_instances.ContainsKey(stInterface))
                    return true;
            }
            return _manager.ActiveProfile != null && FindSystemType(stInterface) != null;
        }

        /// <summary>The one instance that serves the interface, or null where none is loaded.</summary>
        public object GetSystemInstance(string stInterface)
        {
            lock (_instances)
            {
                object instance;
                if (_instances.TryGetValue(stInterface, out instance))
                    return instance;
                if (_manager.ActiveProfile == null || _creating.Contains(stInterface))
                    return null;
                TypeInformation info = FindSystemType(stInterface);
                if (info == null)
                    return null;
                _creating.Add(stInterface);
                try
                {
                    instance = Activator.CreateInstance(info.Type, true);
                }
                finally
                {
                    _creating.Remove(stInterface);
                }
                _instances[stInterface] = instance;
            }
            SystemInstanceCreated?.Invoke(this, EventArgs.Empty);
            return _instances[stInterface];
        }

        public object CreateInstance(Guid typeGuid, object context)
        {
            return _manager.CreateInstance(typeGuid);
        }

        public object CreateInstance(Guid typeGuid)
        {
            return _manager.CreateInstance(typeGuid);
        }

        public Type GetPlugInType(Guid typeGuid, VersionConstraint constraint, bool bNullIfMissing)
        {
            return _manager.GetPlugInType(typeGuid, !bNullIfMissing);
        }
    }
}
