using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceScan
{
    public partial class DeviceScanner
    {
        /// <summary>
        /// Lists the children of a device or explicit connector with the adapter that holds each:
        /// first the modules of the adapters of its hosting connectors, in slot order (an empty slot
        /// as Guid.Empty), then its other devices and explicit connectors without an adapter. The
        /// connectors of a device that are objects of their own hold their children themselves, so
        /// they are not searched here.
        /// </summary>
        private static void FillChildrenList(IMetaObject parent, LList<GuidList> alGuidList)
        {
            alGuidList.Clear();

            List<IConnector> connectors = new List<IConnector>();
            if (parent.Object is IDeviceObject)
            {
                foreach (IConnector conn in (parent.Object as IDeviceObject).Connectors)
                {
                    if (!conn.IsExplicit)
                    {
                        connectors.Add(conn);
                    }
                }
            }
            else if (parent.Object is IExplicitConnector)
            {
                connectors.Add((IExplicitConnector)parent.Object);
            }

            LHashSet<Guid> listed = new LHashSet<Guid>();
            foreach (IConnector conn in connectors)
            {
                if (conn.ConnectorRole == ConnectorRole.ConnectorRoleClient || conn.Adapters == null)
                {
                    continue;
                }

                foreach (IAdapter adapter in conn.Adapters)
                {
                    foreach (Guid guidModule in adapter.Modules)
                    {
                        alGuidList.Add(new GuidList(guidModule, adapter));
                        listed.Add(guidModule);
                    }
                }
            }

            if (parent.SubObjectGuids != null)
            {
                foreach (Guid guidChild in parent.SubObjectGuids)
                {
                    if (!listed.Contains(guidChild) && IsDeviceTreeObject(parent.ProjectHandle, guidChild))
                    {
                        alGuidList.Add(new GuidList(guidChild, null));
                    }
                }
            }
        }

        /// <summary>A device or explicit connector; the other sub objects of a device (its Plc Logic with the
        /// application and the like) are no scan targets and are never matched, replaced or erased.</summary>
        private static bool IsDeviceTreeObject(int nProjectHandle, Guid guidChild)
        {
            Type type = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidChild).ObjectType;
            return typeof(IDeviceObject).IsAssignableFrom(type) || typeof(IExplicitConnector).IsAssignableFrom(type);
        }
    }
}
