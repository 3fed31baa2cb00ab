/*
 * Represents the PLC logic node that sits under a device in the project tree. It accepts a parent
 * only if the parent is a device that lists this type as a functional child and has no other PLC
 * logic child. It cannot be renamed and has no searchable text or embedded objects. For the online
 * and language layers, it uses the object manager to reach its parent device and reports the
 * device's name and guid, an application guid equal to its own object guid, and an XML language
 * model built from the device identification. Until MetaObject is assigned, these lookups return
 * empty values, or throw for the language model.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.PlcLogicObject
{
    [TypeGuidAttribute("{40b404f9-e5dc-42c6-907f-c89f4a517386}")]
    [StorageVersionAttribute("3.3.0.0")]
    class PlcLogicObject : GenericObject2, IPlcLogicObject, ILanguageModelProvider, IOnlineApplicationObject, IHasLocalizedDisplayName
    {
        public const string IOLIB_NAME = "IoDrvBase Lib";
        public static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        #region IObject Members

        /// <summary>
        /// Backing field for MetaObject; every parent, project and guid lookup below starts from
        /// it, so null here short-circuits them.
        /// </summary>
        private IMetaObject _metaObject;

        public IMetaObject MetaObject
        {
            get
            {
                return _metaObject;
            }
            set
            {
                _metaObject = value;
            }
        }

        public Guid Namespace
        {
            get
            {
                return Guid.Empty;
            }
        }

        #endregion

        #region INameProvider Members

        /// <summary>
        /// Accepts every name; no validation is applied.
        /// </summary>
        public bool CheckName(string stName)
        {
            return true;
        }

        #endregion

        #region IObject Members

        /// <summary>
        /// Renaming is refused, and HandleRenamed below throws InvalidOperationException if it is
        /// called anyway.
        /// </summary>
        public bool CanRename
        {
            get
            {
                return false;
            }
        }

        public void HandleRenamed()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The object has no text content, so positions map to empty text and the ref arguments of
        /// GetContentString are left unchanged.
        /// </summary>
        public string GetPositionText(long nPosition)
        {
            return "";
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return "";
        }

        #endregion
        #region IEmbeddedObjectsContainer Members

        /// <summary>
        /// A new empty array is returned on each read.
        /// </summary>
        public PELTELOR.ElreVia.Core.Objects.IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return new IEmbeddedObject[0];
            }
        }

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region IParentObjectProvider Members

        /// <summary>
        /// Three checks run in order: the parent must be a device, it must list this type as a
        /// functional child, and none of its existing children may already be a PlcLogicObject.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            // parent must be a device
            IDeviceObject2 parentIECObjects = parentObject as IDeviceObject2;
            if (parentIECObjects == null)
            {
                return false;
            }
            // Check whether this objecttype is a valid functional child of the parent object
            int idx = Array.IndexOf(parentIECObjects.FunctionalChildrenTypeGuids, TypeGuidAttribute.FromObject(this).Guid);
            if (idx < 0)
            {
                return false;
            }
            // parent must not already have another PLC logic object
            foreach(Guid childid in parentObject.MetaObject.SubObjectGuids)
            {
                // Only stubs are fetched here, so checking a child's type does not load the full
                // child object.
                IMetaObjectStub curChild = SystemInstances.ObjectMgr.GetMetaObjectStub(parentObject.MetaObject.ProjectHandle, childid);
                // IsAssignableFrom also matches subclasses, so any PlcLogicObject-derived child
                // blocks a second one.
                if(typeof(PlcLogicObject).IsAssignableFrom( curChild.ObjectType))
                {
                    return false;
                }
            }
            return true;
        }

        public bool AcceptsChildObject(System.Type childObjectType)
        {
            return true;
        }

        #endregion
        /// <summary>
        /// Returns -1 for a null or non-device parent and 0 otherwise; childObjects is not
        /// examined.
        /// </summary>
        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (parentObject == null)
                return -1;

            if (!(parentObject is IDeviceObject))
                return -1;
            return 0;
        }

        // name of the parent object containing this object
        public string DeviceName
        {
            get
            {
                // Returns null, not an empty string, when there is no meta object or no parent.
                if (_metaObject == null)
                    return null;

                if (_metaObject.ParentObjectGuid == Guid.Empty)
                    return null;

                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                return mos.Name;
            }
        }

        /// <summary>
        /// Throws without a meta object. Returns an empty string for library projects or when the
        /// parent is not a device. Otherwise it returns one XML fragment: a language-model element
        /// carrying this object's guid, an application element whose plclogic attribute holds the
        /// parent device's name, and a device-identification element with the type, target id and
        /// version.
        /// </summary>
        public string GetLanguageModel()
        {
            if (_metaObject == null)
                throw new System.InvalidOperationException("This object does not belong to a meta object.");

            IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
            // The assertion only acts in debug builds; the next line dereferences proj without a
            // null check.
            System.Diagnostics.Debug.Assert(proj != null);
            if (proj.Library)
            {
                return String.Empty;
            }

            IDeviceObject devObj = null;
            if (_metaObject.ParentObjectGuid != System.Guid.Empty)
            {
                IMetaObject parentMo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                devObj = parentMo.Object as IDeviceObject;
            }
            if (devObj == null)
            {
                return String.Empty;
            }

            // get the plc logic's device's DeviceIdentification
            IDeviceIdentification ident = devObj.DeviceIdentification;

            StringWriter sw = new StringWriter();
            XmlTextWriter xml = new XmlTextWriter(sw);

            xml.WriteStartElement("language-model");
            xml.WriteAttributeString("plclogic-id", MetaObject.ObjectGuid.ToString());

            xml.WriteStartElement("application");
            // The device is cast to the core IObject to reach its MetaObject for the device name.
            xml.WriteAttributeString("plclogic", ((PELTELOR.ElreVia.Core.Objects.IObject)devObj).MetaObject.Name);
            
            xml.WriteStartElement("device-identification");
            xml.WriteAttributeString("type", ident.Type.ToString());
            xml.WriteAttributeString("target-id", ident.Id);
            xml.WriteAttributeString("version", ident.Version);
            xml.WriteEndElement(); // device

            xml.WriteEndElement(); // application
            xml.WriteEndElement(); // language-model
            // Close flushes the writer before the StringWriter contents are read;
            // StringWriter.ToString still returns the text after the writer is closed.
            xml.Close();

            return sw.ToString();
        }

        #region IOnlineApplicationObject Members
        /// <summary>
        /// The application identity is this object's own guid, or Guid.Empty before a meta object
        /// is assigned.
        /// </summary>
        public Guid ApplicationGuid
        {
            get
            {
                if (_metaObject != null)
                    return _metaObject.ObjectGuid;

                return Guid.Empty;
            }
        }

        public Guid ParentApplicationGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Loads the full parent object to check its type; returns Guid.Empty if the parent is
        /// missing or is not a device.
        /// </summary>
        public Guid DeviceGuid
        {
            get
            {
                if(_metaObject == null)
                    return Guid.Empty;

                PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                if(mo == null || !(mo.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject))
                    return Guid.Empty;

                return mo.ObjectGuid;
            }
        }

        /// <summary>
        /// This is the parent device's name, not this object's own name, and it uses the same
        /// lookup as DeviceGuid.
        /// </summary>
        public string Name
        {
            get
            {
                if(_metaObject == null)
                    return string.Empty;

                PELTELOR.ElreVia.Core.Objects.IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                if(mo == null || !(mo.Object is PELTELOR.ElreVia.DeviceObject.IDeviceObject))
                    return string.Empty;

                return mo.Name;
            }
        }
        #endregion

        #region IHasLocalizedDisplayName Members

        public string LocalizedDisplayName
        {
            get
            {
                // An OEM customization value overrides the resource string, but only when the
                // engine implements IEngine3 and the key is present.
                if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue ("PlcLogicObject", "LocalizedDisplayName"))
                    return ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("PlcLogicObject", "LocalizedDisplayName");
                else
                    return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectName");
            }
        }

        #endregion
    }
}
