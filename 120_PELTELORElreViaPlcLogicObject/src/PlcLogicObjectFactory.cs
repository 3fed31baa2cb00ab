/*
 * Registers the PLC logic object type with the object framework. It supplies the display name,
 * description, icons and base name, and creates blank PlcLogicObject instances. After such an
 * object is added to a project, ObjectCreated makes sure it has exactly one application child. It
 * scans the existing children for an application object, and only when none is found does it
 * create one through the component manager and add it under the new object. The new application
 * takes the device's fixed application name from target settings when the target allows one
 * application, and otherwise gets "Application".
 */
using System;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.PlcLogicObject
{
    [TypeGuidAttribute("{8ceeba4e-ac7a-4fbd-9415-bfb2d98668ab}")]
    public class PlcLogicObjectFactory : IObjectFactory
    {
        /// <summary>
        /// Reads this factory's own TypeGuidAttribute through reflection and returns the first one
        /// found, or Guid.Empty if it is absent.
        /// </summary>
        public static System.Guid TypeGuid
        {
            get
            {
                TypeGuidAttribute[] attrs = typeof(PlcLogicObjectFactory).GetCustomAttributes(typeof(TypeGuidAttribute), false) as TypeGuidAttribute[];
                if (attrs != null && attrs.Length > 0)
                    return attrs[0].Guid;

                return Guid.Empty;
            }
        }

        #region IObjectFactory Members
        public System.Guid Namespace
        {
            get
            {
                return Guid.Empty;
            }
        }
        public string Name
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectName");
            }
        }

        public string Description
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectDescription");
            }
        }

        public System.Drawing.Icon SmallIcon
        {
            get
            {
                // Icons are looked up by embedded resource name relative to this factory's type.
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.PlcLogicObject.Resources.SmallIcon.ico");
            }
        }

        public System.Drawing.Icon LargeIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.PlcLogicObject.Resources.LargeIcon.ico");
            }
        }

        public System.Windows.Forms.Control WizardPage
        {
            get
            {
                return null;
            }
        }

        public System.Windows.Forms.Control ObjectNameControl
        {
            get
            {
                return null;
            }
        }

        public string ObjectBaseName
        {
            get
            {
                return "PLCLogic";
            }
        }

        public IObject Create()
        {
            return new PlcLogicObject();
        }

        /// <summary>
        /// Component guid used to create the application object inserted by ObjectCreated.
        /// </summary>
        public static readonly System.Guid APPLICATIONOBJECT_GUID = new System.Guid("{639B491F-5557-464c-AF91-1471BAC9F549}");
        
        /// <summary>
        /// If the stub lookup returns null, the child scan is skipped and an application is still
        /// created, named "Application" because the naming helper receives null.
        /// </summary>
        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
            IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
            if(mo != null)
            {
                foreach(System.Guid childGuid in mo.SubObjectGuids)
                {
                    IMetaObjectStub childMo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, childGuid);
                    // Any application subtype counts, and the early return prevents a second
                    // application from being added.
                    if(childMo != null && typeof(IApplicationObject).IsAssignableFrom(childMo.ObjectType))
                    {
                        return;
                    }
                }
            }

            // Create and insert an application object
            IApplicationObject applicationObject = (IApplicationObject)ComponentManager.Singleton.CreateInstance(APPLICATIONOBJECT_GUID);
            SystemInstances.ObjectMgr.AddObject(nProjectHandle, guidObject, System.Guid.NewGuid(), applicationObject, GetApplicationNameFromTargetSettings(mo), -1);
        }

        /// <summary>
        /// Batch arguments are ignored, so the result matches the parameterless Create.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        public Type ObjectType
        {
            get
            {
                return typeof(PlcLogicObject);
            }
        }

        public Type[] EmbeddedObjectTypes
        {
            get
            {
                // Returns null here, whereas PlcLogicObject.EmbeddedObjects returns an empty
                // array.
                return null;
            }
        }

        /// <summary>
        /// Refuses every parent at factory level; the device checks are in
        /// PlcLogicObject.AcceptsParentObject.
        /// </summary>
        public bool AcceptsParentObject(PELTELOR.ElreVia.Core.Objects.IObject parentObject)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// In case the corresponding target has only max 1 application allowed, we can
        /// rename it to the predefined app name. 
        /// </summary>
        string GetApplicationNameFromTargetSettings(PELTELOR.ElreVia.Core.Objects.IMetaObjectStub mos)
        {
            if (mos != null)
            {
                //Find the device meta object
                while (mos.ParentObjectGuid != Guid.Empty)
                {
                    // Climbs to the topmost ancestor, the first one whose parent guid is empty, so
                    // if devices are nested, the root device's settings are used.
                    mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
                }
                if (typeof(PELTELOR.ElreVia.DeviceObject.IDeviceObject).IsAssignableFrom(mos.ObjectType))
                {
                    // Any exception from the lookups is swallowed, and the default name is
                    // returned.
                    try
                    {
                        PELTELOR.ElreVia.Core.Objects.IMetaObject device = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                        if (device != null)
                        {
                            IDeviceObject deviceObject = device.Object as PELTELOR.ElreVia.DeviceObject.IDeviceObject;
                            if (deviceObject != null)
                            {
                                ITargetSettings ts = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
                                if (ts != null)
                                {
                                    // The default of -1 means a missing key never matches. Only an
                                    // explicit 1 leads to the fixed name: with max 1 and a
                                    // non-empty fixed_app_name, that name is returned, while with
                                    // max 2 the result is "Application".
                                    int maxAppNumber = ts.GetIntValue("runtime_features\\max_number_of_apps", -1);
                                    if (maxAppNumber == 1)
                                    {
                                        string AppName = ts.GetStringValue("runtime_features\\fixed_app_name", string.Empty);
                                        if (AppName != string.Empty)
                                        {
                                            return AppName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            return "Application";
        }
    }
}
