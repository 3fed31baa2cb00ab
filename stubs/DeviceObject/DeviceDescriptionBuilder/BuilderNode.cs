// Part of the stand-in for the platform: an element of the description that the device description
// builder writes (device, module, connector, parameter section, parameter, type, value, adapter,
// driver info, library, function block instance), kept as its XML element.
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder
{
    internal class BuilderNode : IBuilderDeviceIdentification, IBuilderDeviceInfo, IBuilderValueType, IBuilderComponent,
        IBuilderSetUnit, IBuilderStructType, IBuilderBitfieldType, IBuilderSlotAdapter, IBuilderVarAdapter,
        IBuilderParameter2, IBuilderConnector4, IBuilderExtendedDriverInfo3, IBuilderLib, IBuilderFB,
        IBuilderDevice2, IBuilderModuleDevice2, IBuilderEnumType, IBuilderEnum, IBuilderModule, IBuilderModuleList,
        IBuilderFixedAdapter, IBuilderModuleDevice, IBuilderSetExtendedDriverInfo, IBuilderConnector3, IBuilderParameter4
    {
        private readonly Builder _builder;

        internal BuilderNode(Builder builder, XmlElement element)
        {
            _builder = builder;
            Element = element;
        }

        internal XmlElement Element { get; private set; }

        private XmlElement Attributes
        {
            get { return Element["Attributes"] ?? (XmlElement)Element.PrependChild(Element.OwnerDocument.CreateElement("Attributes")); }
        }

        private static string Access(AccessRight access)
        {
            switch (access & AccessRight.ReadWrite)
            {
                case AccessRight.Read: return "read";
                case AccessRight.Write: return "write";
                case AccessRight.ReadWrite: return "readwrite";
                default: return "none";
            }
        }

        // Device info
        public void AddFileRef(string stKey, IBuilderFileRef fileRef)
        {
            XmlElement file = Builder.Add(Element["AdditionalFiles"] ?? Builder.Add(Element, "AdditionalFiles"), "File", ((BuilderStringRef)fileRef).Value);
            file.SetAttribute("key", stKey);
            file.SetAttribute("name", ((BuilderStringRef)fileRef).Name);
        }

        public void AddCategory(int nCategory)
        {
            Builder.Add(Element, "Category", nCategory.ToString());
        }

        // Values
        public void SetDefaultValue(string stValue)
        {
            Element.InnerText = stValue ?? string.Empty;
        }

        public void AddElementValue(string stElement, string stValue)
        {
            XmlElement element = Builder.Add(Element, "Element", stValue);
            element.SetAttribute("name", stElement);
        }

        public void AddElementValue(string stElement, IBuilderValueType value)
        {
            XmlElement element = Builder.Add(Element, "Element");
            element.SetAttribute("name", stElement);
            foreach (XmlNode node in ((BuilderNode)value).Element.ChildNodes)
                element.AppendChild(node.CloneNode(true));
        }

        // Types
        public IBuilderComponent AddComponent(string stIdentifier, string stType, IBuilderValueType defaultValue, IBuilderStringRef name)
        {
            XmlElement component = Builder.Add(Element, "Component");
            component.SetAttribute("identifier", stIdentifier);
            component.SetAttribute("type", stType);
            if (defaultValue != null)
                component.AppendChild(((BuilderNode)defaultValue).Element.CloneNode(true));
            _builder.NameElement(component, "VisibleName", name);
            return new BuilderNode(_builder, component);
        }

        public void SetUnit(IBuilderStringRef unit)
        {
            _builder.NameElement(Element, "Unit", unit);
        }

        // Enumerations
        public IBuilderEnum AddEnum(string stIdentifier, IBuilderValueType value, IBuilderStringRef name)
        {
            XmlElement enumValue = Builder.Add(Element, "Enum");
            enumValue.SetAttribute("identifier", stIdentifier);
            if (value != null)
                enumValue.AppendChild(((BuilderNode)value).Element.CloneNode(true));
            _builder.NameElement(enumValue, "VisibleName", name);
            return new BuilderNode(_builder, enumValue);
        }

        // Adapters
        public void SetModuleList(IBuilderModuleList moduleList)
        {
            foreach (XmlNode module in ((BuilderNode)moduleList).Element.ChildNodes)
                Element.AppendChild(module.CloneNode(true));
        }

        public void SetMax(int nMax)
        {
            Element.SetAttribute("max", nMax.ToString());
        }

        // Parameters
        public void SetAttributeOnlineAccess(AccessRight access) { Attributes.SetAttribute("onlineaccess", Access(access)); }

        public void SetAttributeOfflineAccess(AccessRight access) { Attributes.SetAttribute("offlineaccess", Access(access)); }

        public void SetAttributeDownload(bool bDownload) { Attributes.SetAttribute("download", XmlConvert.ToString(bDownload)); }

        public void SetAttributeFunctional(bool bFunctional) { Attributes.SetAttribute("functional", XmlConvert.ToString(bFunctional)); }

        public void SetAttributeChannel(ChannelType channel)
        {
            Attributes.SetAttribute("channel", channel == ChannelType.Input ? "input" : channel == ChannelType.Output ? "output" : channel == ChannelType.OutputReadOnly ? "outputreadonly" : "none");
        }

        public void SetAttributeDiag(DiagType diag)
        {
            Attributes.SetAttribute("diag", diag == DiagType.Status ? "status" : diag == DiagType.AcknowledgeError ? "acknowledgeerror" : diag == DiagType.StringDiag ? "stringdiag" : diag == DiagType.GenericAck ? "genericack" : "none");
        }

        public void AddCustomType(string stCustomType)
        {
            Builder.Add(Element, "Custom", stCustomType);
        }

        public void SetDescription(IBuilderStringRef description)
        {
            _builder.NameElement(Element, "Description", description);
        }

        public void SetLogicalParameter(bool bLogical) { Attributes.SetAttribute("logicalparameter", XmlConvert.ToString(bLogical)); }

        public void SetMapSize(uint nBits) { Attributes.SetAttribute("mapsize", nBits.ToString()); }

        public void SetMapOffset(uint nBits) { Attributes.SetAttribute("mapoffset", nBits.ToString()); }

        // Parameter sections and connectors
        private XmlElement ParameterParent
        {
            get
            {
                if (Element.Name != "Connector")
                    return Element;
                return Element["HostParameterSet"] ?? Builder.Add(Element, "HostParameterSet");
            }
        }

        public IBuilderParameter AddParameter(int nParameterId, string stType, IBuilderStringRef name, IBuilderValueType defaultValue)
        {
            XmlElement parameter = Builder.Add(ParameterParent, "Parameter");
            parameter.SetAttribute("ParameterId", nParameterId.ToString());
            parameter.SetAttribute("type", stType);
            if (defaultValue != null)
                parameter.AppendChild(((BuilderNode)defaultValue).Element.CloneNode(true));
            _builder.NameElement(parameter, "Name", name);
            return new BuilderNode(_builder, parameter);
        }

        public IBuilderParameterSection AddParameterSection(IBuilderStringRef name)
        {
            XmlElement section = Builder.Add(ParameterParent, "ParameterSection");
            _builder.NameElement(section, "Name", name);
            return new BuilderNode(_builder, section);
        }

        public void SetInterfaceName(IBuilderStringRef name)
        {
            XmlElement old = Element["InterfaceName"];
            if (old != null)
                Element.RemoveChild(old);
            Element.PrependChild(_builder.NameElement(Element, "InterfaceName", name));
        }

        public void SetHostPath(int nHostPath) { Element.SetAttribute("hostpath", nHostPath.ToString()); }

        public void SetConnectorRole(ConnectorRole role) { Element.SetAttribute("role", role == ConnectorRole.Parent ? "parent" : "child"); }

        public void SetConnectorId(int nConnectorId) { Element.SetAttribute("connectorId", nConnectorId.ToString()); }

        public void SetExplicit(bool bExplicit) { Element.SetAttribute("explicit", XmlConvert.ToString(bExplicit)); }

        public void SetHideInStatusPage(bool bHide) { Element.SetAttribute("hideInStatusPage", XmlConvert.ToString(bHide)); }

        public void AddAdapter(IBuilderAdapter adapter)
        {
            Element.AppendChild(((BuilderNode)adapter).Element.CloneNode(true));
        }

        public void AddAdditionalInterface(string stInterface)
        {
            Builder.Add(Element, "AdditionalInterface").SetAttribute("name", stInterface);
        }

        public void AddShowEditor(string stEditor)
        {
            Builder.Add(Element, "ShowEditor").SetAttribute("name", stEditor);
        }

        public IBuilderExtendedDriverInfo SetExtendedDriverInfo(bool bNeedsBusCycle)
        {
            XmlElement driverInfo = Builder.Add(Element, "DriverInfo");
            driverInfo.SetAttribute("needsBusCycle", XmlConvert.ToString(bNeedsBusCycle));
            // The driver that runs the bus (a master's) offers the scan of it, as a master's DriverInfo records.
            if (bNeedsBusCycle)
                Builder.Add(driverInfo, "Scan").SetAttribute("supported", XmlConvert.ToString(true));
            return new BuilderNode(_builder, driverInfo);
        }

        // Driver info
        public IBuilderLib AddRequiredLibEx(string stLibName, string stVendor, string stVersion, string stIdentifier, string stPlaceholderLib, string stNamespace)
        {
            IBuilderLib lib = AddRequiredLib(stLibName, stVendor, stVersion, stIdentifier, stPlaceholderLib);
            ((BuilderNode)lib).Element.SetAttribute("namespace", stNamespace);
            return lib;
        }

        public IBuilderLib AddRequiredLib(string stLibName, string stVendor, string stVersion, string stIdentifier)
        {
            IBuilderLib lib = AddRequiredLib(stLibName, stVendor, stVersion, stIdentifier, null);
            ((BuilderNode)lib).Element.RemoveAttribute("placeholderlib");
            return lib;
        }

        public IBuilderLib AddRequiredLib(string stLibName, string stVendor, string stVersion, string stIdentifier, string stPlaceholderLib)
        {
            XmlElement lib = Builder.Add(Element, "RequiredLib");
            lib.SetAttribute("libname", stLibName);
            lib.SetAttribute("vendor", stVendor);
            lib.SetAttribute("version", stVersion);
            lib.SetAttribute("identifier", stIdentifier);
            lib.SetAttribute("placeholderlib", stPlaceholderLib);
            return new BuilderNode(_builder, lib);
        }

        public IBuilderFB AddFBInstance(string stInstanceName, string stFbName)
        {
            XmlElement fb = Builder.Add(Element, "FBInstance");
            fb.SetAttribute("basename", stInstanceName);
            fb.SetAttribute("fbname", stFbName);
            return new BuilderNode(_builder, fb);
        }

        public void SetInitialize(string stMethodName)
        {
            Builder.Add(Element, "Initialize").SetAttribute("methodName", stMethodName);
        }

        // Devices and modules
        public IBuilderModule CreateModuleDevice(string stModuleId)
        {
            XmlElement module = Element.OwnerDocument.CreateElement("Module");
            Builder.Add(module, "ModuleId", stModuleId);
            return new BuilderNode(_builder, module);
        }

        public IBuilderModuleList CreateModuleList(IBuilderModule module)
        {
            XmlElement list = Element.OwnerDocument.CreateElement("ModuleList");
            list.AppendChild(((BuilderNode)module).Element);
            return new BuilderNode(_builder, list);
        }

        /// <summary>A fixed adapter: the modules of the list are plugged in and can't be removed.</summary>
        public IBuilderFixedAdapter CreateFixedAdapter(IBuilderModuleList moduleList)
        {
            XmlElement adapter = Element.OwnerDocument.CreateElement("Fixed");
            foreach (XmlNode module in ((BuilderNode)moduleList).Element.ChildNodes)
                adapter.AppendChild(module.CloneNode(true));
            return new BuilderNode(_builder, adapter);
        }

        public void AddFunctionalAttribute(string stName, string stValue)
        {
            XmlElement functional = Element["Functional"] ?? Builder.Add(Element, "Functional");
            XmlElement attribute = Builder.Add(functional, "Attribute", stValue);
            attribute.SetAttribute("name", stName);
        }

        public IBuilderSlotAdapter CreateSlotAdapter(int nCount, bool bAllowEmpty)
        {
            XmlElement slot = Element.OwnerDocument.CreateElement("Slot");
            slot.SetAttribute("count", nCount.ToString());
            slot.SetAttribute("allowEmpty", XmlConvert.ToString(bAllowEmpty));
            return new BuilderNode(_builder, slot);
        }

        public IBuilderVarAdapter CreateVarAdapter()
        {
            return new BuilderNode(_builder, Element.OwnerDocument.CreateElement("Var"));
        }

        public IBuilderConnector AddConnector(int nModuleType, string stInterface, IBuilderAdapter adapter)
        {
            return AddConnector2(nModuleType, stInterface, adapter);
        }

        public IBuilderConnector2 AddConnector2(int nModuleType, string stInterface, IBuilderAdapter adapter)
        {
            XmlElement connector = Builder.Add(Element, "Connector");
            connector.SetAttribute("moduleType", nModuleType.ToString());
            connector.SetAttribute("interface", stInterface);
            if (adapter != null)
                connector.AppendChild(((BuilderNode)adapter).Element.CloneNode(true));
            return new BuilderNode(_builder, connector);
        }
    }
}
