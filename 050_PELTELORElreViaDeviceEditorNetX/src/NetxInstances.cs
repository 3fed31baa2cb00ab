/*
 * Picks out the devices that have a connector flagged as netX and applies each such device's IO
 * mapping optimisation options to the task mappings of its IO providers. NetxInstances waits until
 * four system instances exist, then builds a device buffer filtered by CheckIsNetx, and keeps the
 * first instance in a static field. IOMapping reads that buffer's device GUIDs as masters, loads
 * each master's option word and provider tree, groups the task mappings by the master whose
 * providers own them, and then merges adjacent byte-sized mappings in place. NetXEditorFactory
 * hands out a NetXEditor, which shows a single NetXPage, for netX connectors, and NetXConstants
 * holds the parameter ids they all test.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorNetX
{
    /// <summary>
    /// sometimes SystemInstance of type DeviceManager not up before current component.
    /// </summary>
    [SystemInterface("PELTELOR.ElreVia.DeviceEditorNetX.NetxIOMappping")]
    [TypeGuid("{CE3BCD7D-D9A1-4FE8-A45D-94CFD04D5516}")]
    class NetxInstances : INetxIOMappping
    {
        /// <summary>
        /// Holds the first instance constructed, which GetInstance returns; later constructions
        /// never replace it, but each one still runs its own init or subscription.
        /// </summary>
        private static NetxInstances systemInstance;

        /// <summary>
        /// Set only on the event path, so that Init runs once even if the event fires again before
        /// the handler unsubscribes.
        /// </summary>
        bool _bInitialized;

        /// <summary>
        /// If all required system instances already exist, Init runs at once; otherwise the
        /// instance subscribes and retries each time the factory reports a newly created system
        /// instance.
        /// </summary>
        public NetxInstances()
        {
            if (systemInstance == null)
            {
                systemInstance = this;
            }

            if (CheckForSystemInstances())
            {
                Init();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
            }
        }

        /// <summary>
        /// Returns null until some instance has been constructed; IOMapping reads DeviceManager and
        /// MasterGuids through it.
        /// </summary>
        internal static NetxInstances GetInstance()
        {
            return systemInstance;
        }

        /// <summary>
        /// Called after every system instance creation; once all four are present it initializes
        /// and unsubscribes, so later creations cause no further checks.
        /// </summary>
        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (CheckForSystemInstances())
            {
                if (!_bInitialized)
                {
                    Init();
                    _bInitialized = true;
                }

                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
            }
        }

        /// <summary>
        /// All four are required: Init uses the device manager, and TryParseNumeric, reached
        /// through the buffer callback, uses the language model manager.
        /// </summary>
        private bool CheckForSystemInstances()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ILanguageModelManager).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
                && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IDeviceManager).FullName);
        }


        /// <summary>
        /// Null until Init has run.
        /// </summary>
        private IDeviceManager deviceManager;

        public IDeviceManager DeviceManager
        {
            get { return deviceManager; }
        }

        /// <summary>
        /// Passes CheckIsNetx as the callback to CreateDeviceBuffer; the DeviceGuids of the
        /// resulting buffer are what IOMapping later treats as master devices.
        /// </summary>
        void Init()
        {
            deviceManager = (IDeviceManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceManager).FullName);

            masterGuids = deviceManager.CreateDeviceBuffer(CheckIsNetx);



        }

        /// <summary>
        /// Null until Init; IOMapping enumerates its DeviceGuids, so Init must have run before task
        /// mappings are sorted.
        /// </summary>
        private IDeviceManagerBuffer masterGuids;

        public IDeviceManagerBuffer MasterGuids
        {
            get { return masterGuids; }
            set { masterGuids = value; }
        }


        /// <summary>
        /// Non-device entries give false; for a device, the first connector that passes
        /// CheckNetXOptimisation makes the result true.
        /// </summary>
        private bool CheckIsNetx(IDeviceManagerInfo deviceInfo)
        {
            if (deviceInfo.IsDevice)
            {
                IDeviceObject device = deviceInfo.Object as IDeviceObject;
                foreach (IConnector con in device.Connectors)
                {
                    if (CheckNetXOptimisation(con))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// All four parameters must be present. The enabled flag goes through bool.TryParse, so any
        /// text other than true or false counts as disabled. With the flag set, an empty
        /// optimisation value still gives true, while a value of 0 or one that fails to parse gives
        /// false. For example, enabled "True" with optimisation "5" gives true if the IEC parse
        /// succeeds, and enabled "false" gives false whatever the options are.
        /// </summary>
        private bool CheckNetXOptimisation(IConnector con)
        {
            if (con != null)
            {
                IParameterSet parameterSet = con.HostParameterSet;
                if (parameterSet.Contains((uint)NetXConstants.PARAMETER_NETX_ENABLED)
                    && parameterSet.Contains((uint)NetXConstants.PARAMETER_BOARD_NUMBER)
                    && parameterSet.Contains((uint)NetXConstants.PARAMETER_CHANNEL_NUMBER)
                    && parameterSet.Contains((uint)NetXConstants.PARAMETER_IOMAPPING_OPTIMIZATION))
                {

                    bool isNetX;
                    bool.TryParse(con.HostParameterSet.GetParameter((uint)NetXConstants.PARAMETER_NETX_ENABLED).Value, out isNetX);

                    if (isNetX)
                    {
                        IParameter parameter = parameterSet.GetParameter((uint)NetXConstants.PARAMETER_IOMAPPING_OPTIMIZATION);
                        if (!string.IsNullOrEmpty(parameter.Value))
                        {
                            uint options = 0;

                            bool result = TryParseNumeric<uint>(parameter.Value, out options);

                            return result && options != 0;
                        }
                    }
                    return isNetX;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses an IEC integer literal through the language model's converter into a boxed value,
        /// then converts it to T with IConvertible.ToType. It returns false with default(T) when
        /// the boxed value is not IConvertible or when any step throws, for instance when the value
        /// does not fit in T. The type class reported by the converter is ignored.
        /// </summary>
        public static bool TryParseNumeric<T>(string stIEC, out T numericValue) where T : IConvertible
        {

            object val;
            TypeClass dtCls = new TypeClass();
            try
            {
                val = null;
                IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                converterFromIEC.GetInteger(stIEC, ref val, out dtCls);
                if (val is IConvertible)
                {
                    IConvertible iConvertible = val as IConvertible;
                    numericValue = (T)iConvertible.ToType(typeof(T), null);
                    return true;
                }
                numericValue = default(T);
                return false;
            }
            catch
            {
                numericValue = default(T);
                return false;
            }

        }
    }

    [TypeGuid("{D634EE64-827B-4519-B48C-950A39D0CFDF}")]
	partial class IOMapping : ISortTaskMapFactory
	{

        /// <summary>
        /// Compilers older than this version leave the task mappings untouched.
        /// </summary>
        public static Version s_ver3520 = new Version("3.5.2.0");

        /// <summary>
        /// Orders by parameter id, then by bit offset inside the parameter, so that fragments of
        /// one parameter lie next to each other in bit order; Process's merge loops depend on this.
        /// </summary>
        internal class MappingComparer : IComparer<ITaskMapping>
        { 
            public int Compare(ITaskMapping x, ITaskMapping y)
            {
                if (x.ParameterId == y.ParameterId)
                {
                    return x.ParameterBitOffset.CompareTo(y.ParameterBitOffset);
                }
                return x.ParameterId.CompareTo(y.ParameterId);
            }
        }


        /// <summary>
        /// Filled lazily from NetxInstances through the DeviceManager property.
        /// </summary>
        private IDeviceManager deviceManager;

        /// <summary>
        /// Always true here; if it were false, SortTaskMappings would return without changing
        /// anything.
        /// </summary>
        private bool compress = true;

        /// <summary>
        /// Works in three passes: it collects the options and provider GUIDs of each master,
        /// assigns every task mapping entry to the masters whose provider list contains its
        /// provider, and runs Process on each assignment. The lists are changed in place, so
        /// results reach the caller through taskmapList.
        /// </summary>
        public void SortTaskMappings(IDeviceObject rootDevice, Dictionary<ITaskMappingInfo, List<ITaskMapping>> taskmapList, bool bIsInput, Guid taskGuid)
        {
            if (CompilerVersionManager.CompilerVersionToUse() >= s_ver3520)
            {
                if (!compress)
                    return;


                /*
                 * [deviceGuid, [taskMappingInfo ,list of taskMapping]] 
                 * */
                Dictionary<Guid, List<KeyValuePair<ITaskMappingInfo,List<ITaskMapping>>>> masterToParamsMap = new Dictionary<Guid, List<KeyValuePair<ITaskMappingInfo, List<ITaskMapping>>>>();

                /*
                 * [deviceGuid, for each deviceGuid options]
                 * */
                Dictionary<Guid, IOMapping.Options> optionsMasterMap = new Dictionary<Guid, IOMapping.Options>();


                /*
                 * [deviceGuid, for each deviceGuid array containing the used providers of the device]
                 * */
                Dictionary<Guid, List<Guid>> providerGuidToMasterMap = new Dictionary<Guid, List<Guid>>();

                // NetxInstances must already be initialized here, because MasterGuids is read
                // without a null check.
                foreach (Guid masterGuid in NetxInstances.GetInstance().MasterGuids.DeviceGuids)
                {
                    masterToParamsMap[masterGuid] = new List<KeyValuePair<ITaskMappingInfo, List<ITaskMapping>>>();
                    List<Guid> provGuids = new List<Guid>();
                    providerGuidToMasterMap[masterGuid] = provGuids;
                    

                    uint options = 0;

                    // Yields the provider tree of the first qualifying connector, or an empty list
                    // with options 0.
                    List<IIoProvider> providers = Load(rootDevice.MetaObject.ProjectHandle, masterGuid, out options);

                    // A zero option word makes every flag false, so Process then only moves lists
                    // around without merging anything.
                    optionsMasterMap[masterGuid] = new Options(options);

                    foreach (IIoProvider prov in providers)
                    {
                        // Each provider GUID is recorded once per master.
                        Guid pGuid = prov.GetMetaObject().ObjectGuid;
                        if (!provGuids.Contains(pGuid))
                            provGuids.Add(pGuid);
                    }

                }

                foreach (KeyValuePair<ITaskMappingInfo, List<ITaskMapping>> kv in taskmapList)
                {
                    ITaskMappingInfo info = kv.Key;
                    Guid providerGuid = info.IoProvider.GetMetaObject().ObjectGuid;
                    // An entry is added to every master that lists its provider, so one mapping
                    // list can pass through Process more than once.
                    foreach (KeyValuePair<Guid, List<Guid>> dg in providerGuidToMasterMap)
                    {
                        Guid devG = dg.Key;

                        if (providerGuidToMasterMap[devG].Contains(providerGuid))
                        {
                            masterToParamsMap[devG].Add(kv);
                        }
                    }
                }

                // Process clears and refills each entry's own list object, which is the same list
                // the caller holds in taskmapList.
                foreach (KeyValuePair<Guid, List<KeyValuePair<ITaskMappingInfo, List<ITaskMapping>>>> masterToParams in masterToParamsMap)
                {
                    foreach (KeyValuePair<ITaskMappingInfo, List<ITaskMapping>> conMapping in masterToParams.Value)
                    {
                        Process(optionsMasterMap[masterToParams.Key], conMapping);
                    }

                }
            }
        }


        /// <summary>
        /// Only Parent connectors, and Child connectors accepted by CheckChildConnectorUsed, are
        /// considered. The first of them whose optimisation value parses to a number above zero and
        /// that is also an IIoProvider decides the result. If such a connector is not a provider,
        /// the search goes on, and options is reset to 0 at the end unless a later connector
        /// returns.
        /// </summary>
        private List<IIoProvider> Load(int projectHandle, Guid masterGuid, out uint options)
        {
            IDeviceManagerInfo info = DeviceManager.CreateInfo(projectHandle, masterGuid);
            if (info.IsDevice)
            {
                IDeviceObject device = info.Object as IDeviceObject;
                foreach (IConnector con in device.Connectors)
                {
                    if (con.ConnectorRole == ConnectorRole.Parent || (con.ConnectorRole == ConnectorRole.Child && CheckChildConnectorUsed(con)))
                    {
                        IParameter param = con.HostParameterSet.GetParameter((uint)NetXConstants.PARAMETER_IOMAPPING_OPTIMIZATION);

                        if (param != null && !string.IsNullOrEmpty(param.Value))
                        {
                            uint uoptions = 0;
                            bool result = NetxInstances.TryParseNumeric<uint>(param.Value, out uoptions);
                            if (result && uoptions > 0)
                            {
                                options = uoptions;

                                IIoProvider ioprovider = con as IIoProvider;

                                if (ioprovider != null)
                                    return GetIoProviders(ioprovider);
                            }
                        }

                    }
                }
            }
            options = 0;
            return new List<IIoProvider>();
        }

        /// <summary>
        /// getProviders
        /// </summary>
        /// <param name="ioProvider"></param>
        /// <returns></returns>
        List<IIoProvider> GetIoProviders(IIoProvider ioProvider)
        {
            // Pre-order walk: the provider comes first, then each child's subtree in turn.
            List<IIoProvider> providers = new List<IIoProvider>();
            providers.Add(ioProvider);
            foreach (IIoProvider io in ioProvider.Children)
            {
                providers.AddRange(GetIoProviders(io));
            }
            return providers;
        }

        /// <summary>
        /// devicemanager
        /// </summary>
        public IDeviceManager DeviceManager
        {
            get
            {
                // If NetxInstances has not initialized yet, this stays null and the lookup is
                // tried again on the next access.
                if (deviceManager == null)
                {
                    deviceManager = NetxInstances.GetInstance().DeviceManager;
                }
                return deviceManager;
            }
        }


        /// <summary>
        /// Processing the provided options
        /// </summary>
        /// <param name="options"></param>
        /// <param name="conMapping"></param>
        private void Process(Options options, KeyValuePair<ITaskMappingInfo, List<ITaskMapping>> conMapping)
        {

            // Mappings go to the byte lists when they are exactly 8 bits with the Byte flag, or at
            // least 8 bits with GreaterByte; MapToExisiting ones go to a separate list. All other
            // mappings stay as they are, and the Bit flag is not consulted.
            List<ITaskMapping> byteCompressMapping = new List<ITaskMapping>();
            List<ITaskMapping> byteCompressMappingExtern = new List<ITaskMapping>();
            List<ITaskMapping> bitCompressMapping = new List<ITaskMapping>();

            foreach (ITaskMapping mapping in conMapping.Value)
            {
                if ((mapping.BitSize == 8 && options.Byte) || (mapping.BitSize >= 8 && options.GreaterByte))
                {
                    if (mapping.MapToExisiting)
                    {
                        byteCompressMappingExtern.Add(mapping);
                    }
                    else
                    {
                        byteCompressMapping.Add(mapping);
                    }
                    continue;
                }
                bitCompressMapping.Add(mapping);
            }
            List<ITaskMapping> newMappings = new List<ITaskMapping>();

            // A mapping merges into the previous kept one when both have the same parameter and
            // the same bit position in the parameter and in the task address. Example: A at
            // parameter offset 0, size 8, BitOffset 0, and B at parameter offset 8, BitOffset 8,
            // both with IecAddrBitOffset 0: 0+8 equals 8 on both sides, so A becomes 16 bits of
            // type "BYTE" and B is dropped. A following C at offset 16 then merges into A as well.
            byteCompressMapping.Sort(new MappingComparer());

            ITaskMapping lastMapping = null;
            foreach (ITaskMapping mapping in byteCompressMapping)
            {
                if (lastMapping != null && lastMapping.ParameterId == mapping.ParameterId
                        && lastMapping.ParameterBitOffset + lastMapping.BitSize == mapping.ParameterBitOffset
                        && lastMapping.BitOffset + lastMapping.BitSize + lastMapping.IecAddrBitOffset == mapping.BitOffset + mapping.IecAddrBitOffset)
                {
                    lastMapping.DataType = "BYTE";
                    lastMapping.BitSize += mapping.BitSize;
                }
                else
                {
                    lastMapping = mapping;
                    newMappings.Add(lastMapping);
                }
            }



            // Mappings onto existing variables merge under a different rule: they need the same
            // MappedAddress and the same parameter with contiguous parameter bits, and the task
            // address offsets are not compared.
            byteCompressMappingExtern.Sort(new MappingComparer());
            lastMapping = null;
            foreach (ITaskMapping mapping in byteCompressMappingExtern)
            {
                if (lastMapping != null && lastMapping.MappedAddress == mapping.MappedAddress
                        && lastMapping.ParameterId == mapping.ParameterId
                        && lastMapping.ParameterBitOffset + lastMapping.BitSize == mapping.ParameterBitOffset)
                {
                    lastMapping.DataType = "BYTE";
                    lastMapping.BitSize += mapping.BitSize;
                }
                else
                {
                    lastMapping = mapping;
                    newMappings.Add(lastMapping);
                }
            }
            // Unmerged mappings come after the merged ones and keep their order unless the Sort
            // flag reorders the whole list.
            newMappings.AddRange(bitCompressMapping);

            if (options.Sort)
                newMappings.Sort(new MappingComparer());

            // Clears and refills the same list instance rather than assigning a new one, so the
            // caller's dictionary sees the result.
            conMapping.Value.Clear();
            conMapping.Value.AddRange(newMappings);
        }

        /// <summary>
        /// Wraps the option word as flags: bit 0 Sort, bit 1 Bit, bit 2 Byte, bit 3 GreaterByte.
        /// Example: 13 is binary 1101, which gives Sort, Byte and GreaterByte true and Bit false.
        /// </summary>
        internal class Options
        {
            private uint options;
            internal Options(uint options)
            {
                this.options = options;
            }

            /// <summary>
            /// whether to sort
            /// </summary>
            internal bool Sort
            {
                get
                {
                    return (options & 0x00000001) == 0x00000001;
                }
            }

            /// <summary>
            /// whether to compress bits
            /// </summary>
            internal bool Bit
            {
                get
                {
                    return ((options >> 1) & 0x00000001) == 0x00000001;
                }
            }

            /// <summary>
            /// whether to compress bytes
            /// </summary>
            internal bool Byte
            {
                get
                {
                    return ((options >> 2) & 0x00000001) == 0x00000001;
                }
            }

            /// <summary>
            /// whether to compress variables greater than bytes
            /// </summary>
            internal bool GreaterByte
            {
                get
                {
                    return ((options >> 3) & 0x00000001) == 0x00000001;
                }
            }
        }

        /// <summary>
        /// shortcut to CompilerVersionManager
        /// </summary>
        public static ICompilerVersionManager CompilerVersionManager
        {
            // Resolved from the instance factory on every access; the result is null if no
            // instance implements the interface.
            get
            {
                return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
            }
        }
    }

    /// <summary>
    /// Picks connectors by the three netX parameters and a true enabled flag; unlike
    /// CheckNetXOptimisation, it needs no optimisation parameter.
    /// </summary>
    [TypeGuid("{5364A5B3-0300-433b-8602-946246847EF2}")]
    class NetXEditorFactory : IConnectorEditorFactory
    {
        #region IConnectorEditorFactory Members

        public DeviceEditor.IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            if (IsNetXChip(connector))								// check for NetX connector
                return (new NetXEditor());							// create editor
            else
                return (null);
        }

        /// <summary>
        /// Gives 100 for netX connectors so that this editor wins the match, and -1 for all others
        /// so that it is never chosen for them.
        /// </summary>
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (IsNetXChip(connector))
                return (100);										// is our implementation with highest matching value
            else
                return (-1);
        }

        #endregion
        private bool IsNetXChip(IConnector con)
        {
            if (con != null && con.HostParameterSet.Contains((uint)NetXConstants.PARAMETER_NETX_ENABLED)
                                    && con.HostParameterSet.Contains((uint)NetXConstants.PARAMETER_BOARD_NUMBER)
                                    && con.HostParameterSet.Contains((uint)NetXConstants.PARAMETER_CHANNEL_NUMBER))
            {
                bool isNetX;
                bool.TryParse(con.HostParameterSet.GetParameter((uint)NetXConstants.PARAMETER_NETX_ENABLED).Value, out isNetX);
                return isNetX;
            }
            return false;

        }
    }





    /// <summary>
    /// Pages returns null in its single slot until Reload has run. Reload builds a new NetXPage
    /// each time and copies the frame and connector id into it, so both should be set before
    /// Reload. Save forwards to the current page.
    /// </summary>
    class NetXEditor : IConnectorEditor, IBaseDeviceEditor
    {
        #region IConnectorEditor Members

        public DeviceEditor.IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return (_ParentFrame); }
            set
            {
                // A null frame is ignored, so the previous frame stays in place.
                if (value == null)
                    return;

                _ParentFrame = value;
            }
        }

        public int ConnectorId
        {
            get { return (_ConnectorId); }
            set { _ConnectorId = value; }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return (null);
        }

        /// <summary>
        /// True, so the generic parameter editor is hidden and only the netX page is shown.
        /// </summary>
        public bool HideGenericEditor
        {
            get { return true; }
        }


        public IEditorPage[] Pages
        {
            get
            {
                IEditorPage[] pages = new IEditorPage[1];

                pages[0] = _netXPage;

                return pages;
            }
        }

        public void Reload()
        {
            _netXPage = new NetXPage();
            _netXPage.Editor = this;
            _netXPage.ConnectorEditorFrame = ConnectorEditorFrame;
            _netXPage.ConnectorId = ConnectorId;
            _netXPage.Reload();
        }

        public void Save(bool bCommit)
        {
            _netXPage.Save(bCommit);
        }

        #endregion

        IConnectorEditorFrame _ParentFrame;
        int _ConnectorId;


        NetXPage _netXPage;
    }

    /// <summary>
    /// Parameter ids, looked up in a connector's host parameter set, that the netX checks and the
    /// IO mapping option loading depend on.
    /// </summary>
    abstract class NetXConstants
    {
        protected NetXConstants()
        {
        }

        internal static uint PARAMETER_BOARD_NUMBER = 0x70002002;

        internal static uint PARAMETER_CHANNEL_NUMBER = 0x70002003;

        internal static uint PARAMETER_NETX_ENABLED = 0x70002000;
        internal static uint PARAMETER_IOMAPPING_OPTIMIZATION = 0x70002005;
    }
}
