/*
 * Tree node for a project device in the source picker. It can't be chosen itself, but groups the
 * applications that can. The constructor takes the icon, name, guid and handle from the device
 * stub and, when asked, finds the device's PLC logic sub-object and adds an application subtree
 * for each application below it. DEVICE_SOURCE_ICON is also the icon
 * StandardPLCDataSourceProviderBase reports.
 */
using System;
using System.Reflection;
using System.Drawing;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// This node class represents a project device for a data source provider.
    ///  </summary>
    internal class DeviceProviderSourceNode : DataSourceProviderSourceNodeBase
    {
        /// <summary>
        /// Fallback icon when the frame gives none; also returned by
        /// StandardPLCDataSourceProviderBase.Icon.
        /// </summary>
        internal static readonly Icon DEVICE_SOURCE_ICON = SystemInstances.Engine.ResourceManager.GetIcon(typeof(DeviceProviderSourceNode),
                "PELTELOR.ElreVia.DataSourceObject.Resources.DeviceSmall.ico");

        Guid _objectGuid;  // guid of the device
        int _nProjectHandle;

        public DeviceProviderSourceNode(IMetaObjectStub mosDev, bool bFillChildren)
        {
            if (mosDev == null)
                throw new ArgumentNullException("mosDev");

            Icon icon = SystemInstances.Engine.Frame.GetIconForObject(mosDev, false);
            Icon = icon != null ? icon : DEVICE_SOURCE_ICON;
            Name = mosDev.Name;
            _objectGuid = mosDev.ObjectGuid;
            _nProjectHandle = mosDev.ProjectHandle;
            if (bFillChildren)
                FillChildren();
        }

        #region DataSourceProviderSourceNodeBase overrides
        /// <summary>
        /// False, so ProviderSource throws for a device node and the user has to pick an
        /// application below it.
        /// </summary>
        public override bool Selectable
        {
            get { return false; }
        }

        #endregion



        /// <summary>
        /// Checks only direct sub-objects, in SubObjectGuids order, and returns the first whose
        /// type implements IPlcLogicObject, or null when none does.
        /// </summary>
        private IMetaObjectStub FindPlcLogicObject()
        {
            IMetaObjectStub metaDevice = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
            foreach (Guid guidSubObject in metaDevice.SubObjectGuids)
            {
                IMetaObjectStub subObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, guidSubObject);
                if (typeof(PlcLogicObject.IPlcLogicObject).IsAssignableFrom(subObject.ObjectType))
                {
                    return subObject;
                }
            }
            return null;
        }

        private void FillChildren()
        {
            IMetaObjectStub plcLogicObject = FindPlcLogicObject();
            // A device without a PLC logic object remains a leaf with no children.
            if (plcLogicObject == null)
                return;

            // Searches below the logic object's handle and guid rather than the device's, because
            // the applications sit under the logic object.
            foreach (IMetaObjectStub moApp in Utilities.GetSubApplications(plcLogicObject.ProjectHandle, plcLogicObject.ObjectGuid))
            {
                this.Add(new ApplicationProviderSourceNode(moApp, true));
            }
        }
    }
}
