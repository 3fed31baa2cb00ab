using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.FdtCommunicationManager;
using PELTELOR.ElreVia.Utilities;
using OEMFDTContainer.Runtime;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Helpers of the FDT frame: the frame instance, the FDT project handle, the FDT log, the device description
    /// factories by bus, host parameters of DTM devices and the texts of DTM states and standard functions.
    /// </summary>
    public static class FdtHelper
    {
        /// <summary>The DTM catalogue as XML, as the container saved it (kept for the session).</summary>
        internal static string DTMCatalog { get; set; }

        /// <summary>The warning about a topology of an older version is given once a session.</summary>
        internal static bool WarnUserOfIncompatibleTopology = true;

        public static FdtIntegration GetFdtIntegration()
        {
            string stName = typeof(IFdtIntegration).FullName;
            if (!ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(stName))
                return null;
            return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(stName) as FdtIntegration;
        }

        /// <summary>The project the FDT frame works in: the primary project, -1 where none is open.</summary>
        public static int GetFdtProjectHandle()
        {
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            return project == null ? -1 : project.Handle;
        }

        /// <summary>Writes an entry of the FDT log into the message view (errors and warnings with their severity).</summary>
        public static void LogFdtMessage(LogEventTypeEnum type, string stSource, string stMessage)
        {
            Severity severity = type == LogEventTypeEnum.Error ? Severity.Error : type == LogEventTypeEnum.Warning ? Severity.Warning : Severity.Information;
            string stText = string.IsNullOrEmpty(stSource) ? stMessage : stSource + ": " + stMessage;
            SystemInstances.MessageStorage.AddMessage(FdtMessageCategory.Instance, new MessageStorageMessage(GetFdtProjectHandle(), Guid.Empty, stText, (int)severity, 0, -1, 0));
        }

        /// <summary>The FDT project of the DTM: the frame project of its device's top-level device, null where the DTM is unknown.</summary>
        public static IFrameProject GetFrameProject(string stDtmId)
        {
            FdtIntegration fdt = GetFdtIntegration();
            if (fdt == null)
                return null;
            int nProjectHandle = GetFdtProjectHandle();
            Guid objectGuid = fdt.GetDeviceObjectGuid(stDtmId);
            if (nProjectHandle < 0 || objectGuid == Guid.Empty)
                return null;
            return fdt.GetFrameProject(nProjectHandle, GetTopLevelDeviceObjectGuid(nProjectHandle, objectGuid));
        }

        /// <summary>The topmost device above (or being) the object, Guid.Empty where the object is in no device.</summary>
        public static Guid GetTopLevelDeviceObjectGuid(int nProjectHandle, Guid objectGuid)
        {
            Guid topLevel = Guid.Empty;
            Guid current = objectGuid;
            while (current != Guid.Empty)
            {
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, current);
                if (stub == null)
                    break;
                if (typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                    topLevel = stub.ObjectGuid;
                current = stub.ParentObjectGuid;
            }
            return topLevel;
        }

        public static void RemoveProjectTopologyProperty(Guid topLevelObjectGuid, int nProjectHandle)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, topLevelObjectGuid);
            try
            {
                mo.RemoveProperty(FdtConstants.GUID_PROJECT_TOPOLOGY_PROPERTY);
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }

        /// <summary>The device description factories of the FDT communication manager that are loaded, by their bus category.</summary>
        private static List<IFdtCreateDevDescFactory3> GetDevdescFactories()
        {
            List<IFdtCreateDevDescFactory3> factories = new List<IFdtCreateDevDescFactory3>();
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IFdtCreateDevDescFactory3).FullName, null))
            {
                IFdtCreateDevDescFactory3 factory = ComponentManager.Singleton.CreateInstance(guid) as IFdtCreateDevDescFactory3;
                if (factory != null)
                    factories.Add(factory);
            }
            return factories;
        }

        /// <summary>The FDT protocol id of the CANopen buses (module types 17 to 19), as the CANopen factories name their bus category.</summary>
        private static readonly string FDT_PROTOCOL_CANOPEN = "5acf9421-8950-4d76-845d-0dba019a4944";

        /// <summary>The primary device description factory that supports the bus's protocol, null where none is loaded.</summary>
        public static IFdtCreateDevDescFactory3 GetDevdescFactoryByBusType(int nBusType)
        {
            if (nBusType < 17 || nBusType > 19)
                return null;
            OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo[] protocols = { new OEMFDTContainer.Runtime.DTMCatalogData.ProtocolInfo(FDT_PROTOCOL_CANOPEN, "CANopen") };
            foreach (IFdtCreateDevDescFactory3 factory in GetDevdescFactories())
            {
                if (factory.IsPrimaryFactory && factory.CheckRequiredProtocols(protocols) != FdtProtocolSupport.Unsupported)
                    return factory;
            }
            return null;
        }

        /// <summary>Bus addresses are handled where a device description factory of the bus is loaded.</summary>
        public static FdtBusSupport GetBusSupport(int nBusType)
        {
            return GetDevdescFactoryByBusType(nBusType) != null ? FdtBusSupport.On : FdtBusSupport.Off;
        }

        /// <summary>The value of the host parameter of the connector as text; throws where it has none.</summary>
        public static string LoadSingleHostParameter(IConnector connector, long lParameterId)
        {
            return ((IDataElement)connector.HostParameterSet.GetParameter(lParameterId)).Value;
        }

        /// <summary>Sets the host parameter (added first where the set has none).</summary>
        public static void SaveSingleHostParameter(IParameterSet2 parameterSet, long lParameterId, string stName, string stType, ChannelType channelType, string stValue, bool bDownload)
        {
            if (!parameterSet.Contains(lParameterId))
            {
                IParameter5 parameter = parameterSet.AddParameter(lParameterId, stName, AccessRight.ReadWrite, AccessRight.ReadWrite, channelType, stType) as IParameter5;
                if (parameter != null)
                    parameter.SetDownload(bDownload);
            }
            ((IDataElement)parameterSet.GetParameter(lParameterId)).Value = stValue;
        }

        public static string GetNameForDtmState(DTMStateEnum state)
        {
            switch (state)
            {
                case DTMStateEnum.dtmNotLoaded: return "Not loaded";
                case DTMStateEnum.dtmLoaded: return "Loaded";
                case DTMStateEnum.DtmStateOffline: return "Offline";
                case DTMStateEnum.DtmStateOnline: return "Online";
                case DTMStateEnum.DtmStateNonVolatileNotUploaded: return "Online (parameters not uploaded)";
                case DTMStateEnum.dtmDownloadStarted:
                case DTMStateEnum.dtmDownloadInProgress: return "Download";
                case DTMStateEnum.dtmDownloadFinished: return "Download finished";
                case DTMStateEnum.dtmUploadStarted:
                case DTMStateEnum.dtmUploadInProgress: return "Upload";
                case DTMStateEnum.dtmUploadFinished: return "Upload finished";
            }
            return Strings.Unknown;
        }

        /// <summary>The name of an FDT standard function's application id (FDT 1.2: 1 configuration, 2 online parameterization, ...).</summary>
        public static string GetNameForDtmApplicationID(int nApplicationId)
        {
            switch (nApplicationId)
            {
                case 1: return "Configuration";
                case 2: return "Online parameterization";
                case 3: return "Diagnosis";
                case 4: return "Observe";
                case 5: return "Print";
                case 6: return "Offline parameterization";
            }
            return Strings.Unknown;
        }

        /// <summary>The folder of the DTMs' bulk data: FDT/BulkData in the user's application data.</summary>
        public static string GetBulkDataDirectory()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FDT"), "BulkData");
        }

        /// <summary>The folder for the temporary device descriptions made from DTMs.</summary>
        public static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), "FdtDevdesc");
        }

        /// <summary>The OEM product name of the engine's customization (FDT/ProductName), empty where none is set.</summary>
        public static string GetOemProductName()
        {
            IEngine3 engine = SystemInstances.Engine as IEngine3;
            if (engine != null && engine.OEMCustomization != null && engine.OEMCustomization.HasValue("FDT", "ProductName"))
                return engine.OEMCustomization.GetStringValue("FDT", "ProductName");
            return string.Empty;
        }

        public static bool ArrayEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}
