using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Class that defines the visualization object factory usable in the repository manager.
    /// Members are defined by the interface IObjectFactory.
    /// </summary>
    /// <remarks>
    /// <see cref="IObjectFactory"/>
    /// </remarks>
    /// <seealso cref="Create"/>
    [TypeGuid("{BFE4B2D9-1BA4-4cca-818A-F2A2CF80D065}")]
    public class HMIVisualizationObjectFactory : IObjectFactory
    {
        #region Visualization Specific Properties

        /// <summary>
        /// Wizard page control holding the controls to be placed in the wizard dialog.
        /// </summary>
        public System.Windows.Forms.Control WizardPage
        {
            get { return _wizard; }
        }

        /// <summary>
        /// The control of the wizard page that holds the object name.
        /// </summary>
        public System.Windows.Forms.Control ObjectNameControl
        {
            get { return _wizard.ObjectNameControl; }
        }

        /// <summary>
        /// The base name for newly created objects.
        /// </summary>
        public string ObjectBaseName
        {
            get { return "HMI"; }
        }

        #endregion

        #region IObjectFactory Members

        /// <see cref="IObjectFactory"/>
        public Guid Namespace
        {
            get { return Guids.HMIVisuNamespace; }
        }

        /// <see cref="IObjectFactory"/>
        public string Name
        {
            get { return Strings.HMIObjectName; }
        }

        /// <see cref="IObjectFactory"/>
        public string Description
        {
            get { return Strings.HMIObjectDescription; }
        }

        /// <see cref="IObjectFactory"/>
        public Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(),
                    "PELTELOR.ElreVia.VisualObject.Resources.HMIVisualizationSmall.ico");
            }
        }

        /// <seealso cref="SmallIcon">LargeIcon implementation</seealso>
        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }
        #endregion    

        #region Method implementation
        /// <summary>
        /// The method is called by the repository manager if an object needs to be created by its factory.
        /// </summary>
        /// <returns>An instance of the HMIVisualizationObject class.</returns>
        /// <see cref="AcceptsParentObject"/>
        public IObject Create()
        {
            // Returns an unconfigured object. Device, style and build defaults are applied
            // afterwards in ObjectCreated.
            return new HMIVisualizationObject();
        }

        /// <summary>
        /// this is not supported for HMI; use Create() instead
        /// </summary>
        /// <param name="stBatchArguments">(IGNORED)</param>
        /// <returns>Create()</returns>
        public IObject Create(string[] stBatchArguments)
        {
            // Batch arguments are ignored, so batch creation yields the same object as Create().
            return Create();
        }

        /// <summary>
        /// This function sets the default values of the created object.
        /// </summary>
        /// <see cref="IObjectFactory"/>
        /// <param name="nProjectHandle">The context project.</param>
        /// <param name="guidObject">The context object.</param>
        public void ObjectCreated(int nProjectHandle, Guid guidObject)
        {
            IMetaObject mo = null;
            try
            {
                mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guidObject);
                IDeviceRepository deviceRepos = Common.DeviceRepository;
                Debug.Assert(null != deviceRepos, "deviceRepos != null");
                // Built-in default device id. It is replaced only when the OEM customization has
                // HMIDefaultDeviceId in the Visualization section.
                string stDefaultDeviceId = "0000 0001";
                int nHMIDeviceType = HMIVisualizationCommon.HMIDeviceType;
                // Only IEngine3 exposes OEM customization. With an older engine the built-in id is
                // kept.
                IEngine3 eng3 = SystemInstances.Engine as IEngine3;
                if (null != eng3
                    && eng3.OEMCustomization.HasValue("Visualization", "HMIDefaultDeviceId"))
                {
                    stDefaultDeviceId = eng3.OEMCustomization.GetStringValue("Visualization", "HMIDefaultDeviceId");
                }
                IDeviceCollection deviceCol = deviceRepos.GetAllDevices();
                IDeviceIdentification defaultDeviceIdent = null;
                IDeviceIdentification foundHMIDeviceIdent = null;

                // One pass makes two picks. The first is the first HMI-type device in repository
                // order, kept as a fallback. The second is the highest version among HMI devices
                // whose id equals the default id.
                foreach (IDeviceDescription devDesc in deviceCol)
                {
                    if (nHMIDeviceType == devDesc.DeviceIdentification.Type)
                    {
                        if (null == foundHMIDeviceIdent)
                        {
                            foundHMIDeviceIdent = devDesc.DeviceIdentification;
                        }

                        if (devDesc.DeviceIdentification.Id == stDefaultDeviceId)
                        {
                            if (null == defaultDeviceIdent)
                            {
                                defaultDeviceIdent = devDesc.DeviceIdentification;
                            }
                            else
                            {
                                try
                                {
                                    Version newVersion = new Version(devDesc.DeviceIdentification.Version);
                                    Version curVersion = new Version(defaultDeviceIdent.Version);
                                    if (newVersion > curVersion)
                                    {
                                        defaultDeviceIdent = devDesc.DeviceIdentification;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                {
                    // This cast throws if the object is not an HMIVisualizationObject. The finally
                    // block still saves the object.
                    HMIVisualizationObject obj = (HMIVisualizationObject)mo.Object;

                    // The default device wins. Otherwise the first HMI device found is used, or
                    // null when the repository has none.
                    if (null != defaultDeviceIdent)
                    {
                        obj.HMIDeviceIdentification = defaultDeviceIdent;
                    }
                    else
                    {
                        obj.HMIDeviceIdentification = foundHMIDeviceIdent;
                    }

                    // Without a device the target settings stay null, and the style default is
                    // taken without them.
                    VisualizationTargetsettings targetSettings = null;
                    if (null != obj.HMIDeviceIdentification)
                    {
                        targetSettings = new VisualizationTargetsettings(obj.HMIDeviceIdentification);
                    }
                    obj.VisualizationStyle = Utilities.GetStyleDefaultValue(targetSettings);
                    
                    // The start visualization is read from the parent, which AcceptsParentObject
                    // requires to be a visual manager.
                    IMetaObjectStub mo_parent = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, mo.ParentObjectGuid);
                    {
                        string stStartVisu = Utilities.GetStartVisualization(mo_parent);
                        ((HMIViewSettings)obj.CommonViewSettings).StartVisu = stStartVisu;

                        // The package is named after the project and placed on the desktop. For
                        // example, a project file Line1.project gives Line1.hmipackage.
                        string stPackageName = System.IO.Path.GetFileNameWithoutExtension(SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle).Path);
                        stPackageName = stPackageName + ".hmipackage";
                        obj.BuildType.HMIPackagePath =
                            System.IO.Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                stPackageName);
                        // New objects build a package on every PLC build and connect by IP
                        // address, with login type Always.
                        obj.BuildType.BuildType = HMIBuildType.Package;
                        obj.BuildTime = HMIBuildTime.OnPlcBuild;
                        obj.HMI2PlcCommunicationSettings.CommunicationType = HMISourceCommunicationType.IPAddress;
                        obj.HMI2PlcCommunicationSettings.LoginSettings.LoginType = HMISourceCommunicationLoginType.Always;
                    }
                }
            }
            finally
            {
                // Always saves the object back, even if the setup above throws, so it is not left
                // held for modification.
                if (null != mo)
                    SystemInstances.ObjectMgr.SetObject(mo, true);
            }
        }

        /// <summary>
        /// The method is called by the repository manager during the creation process and on drag&amp;drop.
        /// If the factory returns false the creation process will be canceled.
        /// The parent object must be a visual manager that is not located below an HMI device.
        /// </summary>
        /// <see cref="IObjectFactory"/>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return HMIVisualizationCommon.AcceptsParentObject(parentObject);
        }

        #endregion

        /// <see cref="IObjectFactory"/>
        public Type ObjectType
        {
            get { return typeof(HMIVisualizationObject); }
        }

        /// <see cref="IObjectFactory"/>
        public System.Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }
        /// <summary>
        /// Created once per factory, so WizardPage and ObjectNameControl always refer to the same
        /// control.
        /// </summary>
        HMIVisualizationWizardPage _wizard = new HMIVisualizationWizardPage();
    }
    /// <summary>
    /// Adds nothing to the base wizard page.
    /// </summary>
    public class HMIVisualizationWizardPage : VisualizationClientWizardPageBase
    {}
}
