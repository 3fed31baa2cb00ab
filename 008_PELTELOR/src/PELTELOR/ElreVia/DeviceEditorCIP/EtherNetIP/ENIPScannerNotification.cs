using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.SystemExtensionPoints;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using System.Xml;
using PELTELOR.ElreVia.Core.Messages;
using System.IO;

namespace PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP
{
    #region Attributes

    [SystemInterface("PELTELOR.ElreVia.DeviceEditorCIP.EtherNetIP.IENIPScannerNotification")]
    [TypeGuid("{F0C65DF5-BFC5-4208-8E51-A650AB4EF672}")]

    #endregion
    public class ENIPScannerNotification : IENIPScannerNotification, ILanguageModelProvider
    {
        #region EventHandling and Initialization

        #region Variables

        private bool _bInitialized = false;
        /// <summary>
        /// Set by the constructor to the most recently created object so other code can reach it
        /// statically; it stays null until one is created.
        /// </summary>
        public static ENIPScannerNotification Instance = null;
        private IDeviceManager deviceManager;
        /// <summary>
        /// Static, so the buffer created by the latest initialization is shared through
        /// ScannerBuffer; it is null before any instance has initialized.
        /// </summary>
        private static IDeviceManagerBuffer enipScannerBuffer;
        private string _stENIPErrors = string.Empty;
        private Guid _applicationGuid = Guid.Empty;
        /// <summary>
        /// Starts at -1 and changes only through UpdateLanguageModel, which OnCompile calls with
        /// this same field.
        /// </summary>
        private Int32 _iProjectHandle = -1;
        /// <summary>
        /// Fixed id of the generated error POU, used both to remove the previous model and as the
        /// POU id in the XML.
        /// </summary>
        private Guid _ENIPErrorGuid = new Guid("{17C08E24-8665-4D24-BFC1-D483F30D620E}");

        #endregion

        #region Constructor

        /// <summary>
        /// If any of the four system instances is still missing, the handler retries on every newly
        /// created system instance until all are present.
        /// </summary>
        public ENIPScannerNotification()
        {
            if (CheckForEngine() && CheckForObjectManager() && CheckForDeviceManager() && CheckForLanguageModelManager())
            {
                Initialize();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
            }

            Instance = this;
        }

        #endregion

        #region Methods

        void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (CheckForEngine() && CheckForObjectManager() && CheckForDeviceManager() && CheckForLanguageModelManager())
            {
                Initialize();
                // Removing a freshly created delegate works because delegates for the same target
                // and method compare equal; after this, the checks stop running.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
            }
        }

        private bool CheckForEngine()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
        }

        private bool CheckForObjectManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName);
        }

        private bool CheckForDeviceManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName);
        }

        private bool CheckForLanguageModelManager()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName);
        }

        internal static IDeviceManagerBuffer ScannerBuffer
        {
            get { return enipScannerBuffer; }
        }

        private void Initialize()
        {
            // The flag keeps the event handlers from being attached twice, which would make every
            // handler run twice per event.
            if (!_bInitialized)
            {
                _bInitialized = true;
                SystemInstances.ObjectMgr.ObjectRemoving += new ObjectCancelEventHandler(OnObjectRemoving);
                SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
                SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectModified);

                // Collect the data, Compile the data and show error messages 
                SystemInstances.LanguageModelMgr.BeforeCompile += OnCompile;
                deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);
                // The buffer is filtered by IsScanner, so it covers only devices that pass that
                // test.
                enipScannerBuffer = deviceManager.CreateDeviceBuffer(IsScanner);
                deviceManager.DeviceUpdated += OnDeviceUpdated;
                deviceManager.DeviceUpdating += OnDeviceUpdating;
            }
        }

        private bool IsScanner(IDeviceManagerInfo deviceInfo)
        {
            // A device counts as a scanner when FindConnectors with 100 and the parent role
            // returns at least one connector.
            return deviceInfo.FindConnectors(100, ConnectorRole.Parent).Count > 0;
        }

        /// <summary>
        /// Updated and added devices take the same path: both call CreateRemoteAdapterInstance with
        /// the current scanner settings.
        /// </summary>
        private void OnDeviceUpdated(object sender, DeviceEventArgs e)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && EtherNetIPHelper.IsDeviceTypeOf(mos, 101))
                CreateRemoteAdapterInstance(mos);
        }

        /// <summary>
        /// Runs before the update is applied and clears the adapter's host parameters 0x200 to
        /// 0x206.
        /// </summary>
        private void OnDeviceUpdating(object sender, DeviceCancelEventArgs e)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && EtherNetIPHelper.IsDeviceTypeOf(mos, 101))
                DeleteParameterToUpdate(mos);
        }

        private void OnObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && EtherNetIPHelper.IsDeviceTypeOf(mos, 101))
                CreateRemoteAdapterInstance(mos);
        }

        private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && EtherNetIPHelper.IsDeviceTypeOf(mos, 101))
                DeleteRemoteAdapterInstance(mos);
        }

        /// <summary>
        /// Reads the modified device and passes it, with its assigned scanner, to
        /// RemoteAdapterInstance.UpdateInstance; any exception is discarded so it does not reach
        /// the object manager's event.
        /// </summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            try
            {
                //Update RemoteAdapter
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && EtherNetIPHelper.IsDeviceTypeOf(mos, 101))
                {
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                    if(mo !=null)
                    {
                        IDeviceObject device = (IDeviceObject)mo.Object;
                        IConnector9 scanner = EtherNetIPHelper.GetAssignedScanner(device);
                        RemoteAdapterInstance.UpdateInstance(device, scanner);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only when the device has a scanner that needs an adapter instance and whose driver
        /// lists required libraries. The first library named Strings.ENIPLibName, paired with a
        /// scanner host parameter 2007 that has at least three sub-elements, yields IP address,
        /// subnet mask and gateway from sub-elements 0, 1 and 2, and one instance is created. If
        /// the parameter has fewer sub-elements, no instance is created.
        /// </summary>
        private void CreateRemoteAdapterInstance(IMetaObjectStub mos)
        {
            try
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IDeviceObject device = (IDeviceObject)mo.Object;
                    IConnector9 scanner = EtherNetIPHelper.GetAssignedScanner(device);
                    if (scanner != null && EtherNetIPHelper.ScannerNeedsAdapterInstance(scanner) && scanner.DriverInfo != null && scanner.DriverInfo.RequiredLibs != null)
                    {
                        foreach (IRequiredLib4 rl in scanner.DriverInfo.RequiredLibs)
                        {
                            if (rl.LibName == Strings.ENIPLibName)
                            {
                                IParameter hostParam = scanner.HostParameterSet.GetParameter(2007);
                                string stIP = "";
                                string stSubnetMask = "";
                                string stGateway = "";
                                // Taken together, the three comparisons just require at least
                                // three sub-elements.
                                if (hostParam.SubElements.Count > 0 && hostParam.SubElements.Count > 1 && hostParam.SubElements.Count > 2)
                                {
                                    stIP = hostParam.SubElements[0].Value;
                                    stSubnetMask = hostParam.SubElements[1].Value;
                                    stGateway = hostParam.SubElements[2].Value;
                                    RemoteAdapterInstance.CreateNewInstance(device, rl, stIP, stSubnetMask, stGateway);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Passes the whole value of host parameter 2007 rather than its sub-elements, and stops
        /// after the first matching library.
        /// </summary>
        private void DeleteRemoteAdapterInstance(IMetaObjectStub mos)
        {
            try
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IDeviceObject device = (IDeviceObject)mo.Object;
                    IConnector9 scanner = EtherNetIPHelper.GetAssignedScanner(device);
                    if (EtherNetIPHelper.ScannerNeedsAdapterInstance(scanner) && scanner != null && scanner.DriverInfo != null && scanner.DriverInfo.RequiredLibs != null)
                    {
                        foreach (IRequiredLib4 rl in scanner.DriverInfo.RequiredLibs)
                        {
                            if (rl.LibName == Strings.ENIPLibName)
                            {
                                RemoteAdapterInstance.DeleteInstance(device, rl, scanner.HostParameterSet.GetParameter(2007).Value);
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Casts to the extended device interface; a device object of another type throws, the
        /// exception is discarded and the parameters stay untouched.
        /// </summary>
        private void DeleteParameterToUpdate(IMetaObjectStub mos)
        {
            try
            {
                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
                if (mo != null)
                {
                    IDeviceObject10 device = (IDeviceObject10)mo.Object;
                    IConnector10 adapter = EtherNetIPHelper.GetAdapterConnector(device);
                    if (adapter != null)
                    {
                        for (int i = 0x200; i < 0x207; i++) //512 - 518
                            if (adapter.HostParameterSet.Contains(i)) //=> exists
                                adapter.HostParameterSet.RemoveParameter(i);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs before every compile. It clears the old text, collects errors from a fresh
        /// CheckENIPSettings only when a device manager was obtained, and then republishes, so an
        /// empty result removes the previous error POU.
        /// </summary>
        private void OnCompile(object sender, CompileEventArgs e)
        {
            _stENIPErrors = string.Empty;
            if (deviceManager != null)
            {
                CheckENIPSettings checker = new CheckENIPSettings();
                checker.CheckData(true);
                _stENIPErrors += checker.GetErrors();
                checker.Dispose();
            }

            // Passes the stored project handle back in, so the handle does not change here; the
            // application comes from the compile event.
            UpdateLanguageModel(_iProjectHandle, e.ApplicationGuid, _stENIPErrors);
        }
        #endregion
        #endregion

        #region ILanguageModelProvider

        /// <summary>
        /// The old model for the error POU is always removed first. A new one is put only when
        /// there is error text, and the provider handed over is this object, whose GetLanguageModel
        /// supplies the content.
        /// </summary>
        public void UpdateLanguageModel(int iProjectHandle, Guid app, String stLanguageModel)
        {
            _iProjectHandle = iProjectHandle;
            _applicationGuid = app;
            _stENIPErrors = stLanguageModel;
            SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_iProjectHandle, _ENIPErrorGuid);
            if (!String.IsNullOrEmpty(_stENIPErrors))
                SystemInstances.LanguageModelMgr.PutLanguageModel(this, true);
        }

        /// <summary>
        /// Produces XML of the form language-model (application-id) containing one pou (id, name
        /// ENIP_Errors) with interface and body elements. The interface declares an empty PROGRAM
        /// named ENIP_Errors, and the doubled braces become single braces after string.Format. The
        /// error text is inserted as a format argument, not as the format, so braces inside it need
        /// no escaping, and the XML writer escapes it as element content.
        /// </summary>
        public string GetLanguageModel()
        {
            StringWriter strWiter = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(strWiter);
            writer.WriteStartElement("language-model");
            writer.WriteAttributeString("application-id", System.Xml.XmlConvert.ToString(_applicationGuid));

            writer.WriteStartElement("pou");
            writer.WriteAttributeString("id", System.Xml.XmlConvert.ToString(_ENIPErrorGuid));
            string stPOUName = "ENIP_Errors";
            writer.WriteAttributeString("name", stPOUName);

            string stInterface = string.Empty;
            stInterface = "\r\n{{attribute 'signature_flag' := '1073742080'}}" +
                          "\r\n{{attribute 'pou_flag' := '32'}}\r\n{{implicit}}\r\nPROGRAM {0}\r\nVAR\r\nEND_VAR\r\n";
            string stBody = "\r\n{0}\r\n";

            string stInterfaceMod = string.Format(stInterface, stPOUName);
            string stBodyMod = string.Format(stBody, _stENIPErrors);

            writer.WriteElementString("interface", stInterfaceMod);
            writer.WriteElementString("body", stBodyMod);
            writer.WriteEndElement();

            writer.WriteEndElement();
            // Closing the writer flushes everything into the StringWriter before its text is read.
            writer.Close();

            string stRet = strWiter.ToString();

            return stRet;
        }
        #endregion
    }
}
