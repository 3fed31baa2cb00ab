// Part of the stand-in for the platform: the online watch of a device parameter or of an element of it, through the
// online manager's parameter monitoring (part 153) on the device's PLC, the parameter addressed by the module of its
// connector (or of the device), its id and the element's bit offset.
using System;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
    internal static class ParameterWatch
    {
        /// <summary>The IEC type of a value of the type: a simple type bare ("std:BYTE" gives "BYTE"), a bit field
        /// its base type; null for a structure, an array or an unknown type, which are not watched.</summary>
        internal static string WatchType(XmlDocument description, string stType)
        {
            if (string.IsNullOrEmpty(stType) || stType.IndexOf('[') >= 0)
                return null;
            XmlElement type = DescriptionTypes.Find(description, stType);
            if (type != null)
                return type.LocalName == "BitfieldType" ? WatchType(description, type.GetAttribute("basetype")) : null;
            string stBare = stType.Substring(stType.IndexOf(':') + 1).ToUpperInvariant();
            return BitSizeOf(stBare) > 0 ? stBare : null;
        }

        /// <summary>The bits of a simple type or of a bit field's base type, 0 for another.</summary>
        internal static long BitSizeOf(XmlDocument description, string stType)
        {
            string stWatch = WatchType(description, stType);
            return stWatch == null ? 0 : BitSizeOf(stWatch);
        }

        private static long BitSizeOf(string stBare)
        {
            switch (stBare)
            {
                case "BOOL": case "BIT": return 1;
                case "BYTE": case "SINT": case "USINT": return 8;
                case "WORD": case "INT": case "UINT": return 16;
                case "DWORD": case "DINT": case "UDINT": case "REAL": case "TIME": return 32;
                case "LWORD": case "LINT": case "ULINT": case "LREAL": return 64;
                default: return 0;
            }
        }

        /// <summary>The PLC of the device (its topmost device) is logged in and the type is watched.</summary>
        internal static bool CanWatch(DeviceObject owner, string stType)
        {
            if (WatchType(owner.DescriptionDocument, stType) == null)
                return false;
            Guid plc = Plc(owner);
            if (plc == Guid.Empty || SystemInstances.OnlineMgr == null)
                return false;
            IOnlineDevice device = SystemInstances.OnlineMgr.GetOnlineDevice(plc);
            return device != null && device.IsConnected;
        }

        /// <summary>The watch of the element of the key ("c&lt;connector id&gt;:&lt;parameter id&gt;[.component...]" or
        /// "d:&lt;parameter id&gt;..."); null where it can't be watched.</summary>
        internal static IOnlineVarRef Create(DeviceObject owner, string stKey, long lBitOffset, string stType, bool bClientControlled)
        {
            if (!CanWatch(owner, stType))
                return null;
            int nColon = stKey.IndexOf(':');
            int nDot = stKey.IndexOf('.', nColon);
            long lParameterId = long.Parse(stKey.Substring(nColon + 1, (nDot < 0 ? stKey.Length : nDot) - nColon - 1));
            IIoProvider module = owner;
            if (stKey[0] == 'c')
            {
                int nConnectorId = int.Parse(stKey.Substring(1, nColon - 1));
                foreach (IConnector connector in owner.Connectors)
                {
                    if (connector.ConnectorId == nConnectorId)
                        module = connector as IIoProvider;
                }
            }
            uint uiModuleType, uiInstance;
            module.GetModuleAddress(out uiModuleType, out uiInstance);
            return ((IOnlineManager3)SystemInstances.OnlineMgr).CreateParameterWatch(Plc(owner), (int)uiModuleType, (int)uiInstance,
                lParameterId, (int)lBitOffset, WatchType(owner.DescriptionDocument, stType), bClientControlled);
        }

        private static Guid Plc(DeviceObject owner)
        {
            IMetaObject mo = owner.MetaObject;
            if (mo == null)
                return Guid.Empty;
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, mo.ObjectGuid);
            while (stub.ParentObjectGuid != Guid.Empty)
                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(mo.ProjectHandle, stub.ParentObjectGuid);
            return stub.ObjectGuid;
        }
    }
}
