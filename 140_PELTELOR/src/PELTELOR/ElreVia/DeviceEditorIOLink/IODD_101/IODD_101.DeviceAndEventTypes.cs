using System;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DeviceFunctionT")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"DeviceFunctionT")]
    [System.Serializable()]
    public class DeviceFunctionT {
        
        private DatatypeCollectionT datatypeCollection;
        
        private VariableCollectionT variableCollection;
        
        private ProcessDataCollectionT processDataCollection;
        
        private EventCollectionT eventCollection;
        
        private UserInterfaceT userInterface;
        
        public DeviceFunctionT() {
        }
        
        public DeviceFunctionT(DatatypeCollectionT datatypeCollection, VariableCollectionT variableCollection, ProcessDataCollectionT processDataCollection, EventCollectionT eventCollection, UserInterfaceT userInterface) {
            this.datatypeCollection = datatypeCollection;
            this.variableCollection = variableCollection;
            this.processDataCollection = processDataCollection;
            this.eventCollection = eventCollection;
            this.userInterface = userInterface;
        }

        [System.Xml.Serialization.XmlElement(ElementName = @"DatatypeCollection")]
        public DatatypeCollectionT DatatypeCollection {
            get {
                return this.datatypeCollection;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("DatatypeCollection");
                }
                if ((object.ReferenceEquals(this.datatypeCollection, value) != true)) {
                    this.datatypeCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"VariableCollection")]
        public VariableCollectionT VariableCollection {
            get {
                return this.variableCollection;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("VariableCollection");
                }
                if ((object.ReferenceEquals(this.variableCollection, value) != true)) {
                    this.variableCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"ProcessDataCollection")]
        public ProcessDataCollectionT ProcessDataCollection {
            get {
                return this.processDataCollection;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("ProcessDataCollection");
                }
                if ((object.ReferenceEquals(this.processDataCollection, value) != true)) {
                    this.processDataCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"EventCollection")]
        public EventCollectionT EventCollection {
            get {
                return this.eventCollection;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("EventCollection");
                }
                if ((object.ReferenceEquals(this.eventCollection, value) != true)) {
                    this.eventCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"UserInterface")]
        public UserInterfaceT UserInterface {
            get {
                return this.userInterface;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("UserInterface");
                }
                if ((object.ReferenceEquals(this.userInterface, value) != true)) {
                    this.userInterface = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DeviceIdentityT")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"DeviceIdentityT")]
    [System.Serializable()]
    public class DeviceIdentityT {
        
        private TextRefT vendorText;
        
        private TextRefT vendorUrl;
        
        private DeviceIdentityTVendorLogo vendorLogo;
        
        private TextRefT deviceFamily;
        
        private DeviceVariantCollectionT deviceVariantCollection;
        
        private System.UInt16 vendorId;
        
        private string vendorName;
        
        private uint deviceId;
        
        public DeviceIdentityT() {
        }
        
        public DeviceIdentityT(TextRefT vendorText, TextRefT vendorUrl, DeviceIdentityTVendorLogo vendorLogo, TextRefT deviceFamily, DeviceVariantCollectionT deviceVariantCollection, System.UInt16 vendorId, string vendorName, uint deviceId) {
            this.vendorText = vendorText;
            this.vendorUrl = vendorUrl;
            this.vendorLogo = vendorLogo;
            this.deviceFamily = deviceFamily;
            this.deviceVariantCollection = deviceVariantCollection;
            this.vendorId = vendorId;
            this.vendorName = vendorName;
            this.deviceId = deviceId;
        }

        [System.Xml.Serialization.XmlElement(ElementName = @"VendorText")]
        public TextRefT VendorText {
            get {
                return this.vendorText;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("VendorText");
                }
                if ((object.ReferenceEquals(this.vendorText, value) != true)) {
                    this.vendorText = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"VendorUrl")]
        public TextRefT VendorUrl {
            get {
                return this.vendorUrl;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("VendorUrl");
                }
                if ((object.ReferenceEquals(this.vendorUrl, value) != true)) {
                    this.vendorUrl = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"VendorLogo")]
        public DeviceIdentityTVendorLogo VendorLogo {
            get {
                return this.vendorLogo;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("VendorLogo");
                }
                if ((object.ReferenceEquals(this.vendorLogo, value) != true)) {
                    this.vendorLogo = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"DeviceFamily")]
        public TextRefT DeviceFamily {
            get {
                return this.deviceFamily;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("DeviceFamily");
                }
                if ((object.ReferenceEquals(this.deviceFamily, value) != true)) {
                    this.deviceFamily = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"DeviceVariantCollection")]
        public DeviceVariantCollectionT DeviceVariantCollection {
            get {
                return this.deviceVariantCollection;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("DeviceVariantCollection");
                }
                if ((object.ReferenceEquals(this.deviceVariantCollection, value) != true)) {
                    this.deviceVariantCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"vendorId")]
        public System.UInt16 VendorId {
            get {
                return this.vendorId;
            }
            set {
                if ((this.vendorId.Equals(value) != true)) {
                    this.vendorId = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"vendorName")]
        public string VendorName {
            get {
                return this.vendorName;
            }
            set {
                if ((object.ReferenceEquals(this.vendorName, value) != true)) {
                    this.vendorName = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"deviceId")]
        public uint DeviceId {
            get {
                return this.deviceId;
            }
            set {
                if ((this.deviceId.Equals(value) != true)) {
                    this.deviceId = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(AnonymousType = true, Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DeviceIdentityTVendorLogo")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class DeviceIdentityTVendorLogo {
        
        private string name;
        
        public DeviceIdentityTVendorLogo() {
        }
        
        public DeviceIdentityTVendorLogo(string name) {
            this.name = name;
        }

        [System.Xml.Serialization.XmlAttribute(DataType = @"token", AttributeName = @"name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                if ((object.ReferenceEquals(this.name, value) != true)) {
                    this.name = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DeviceVariantCollectionT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"DeviceVariantCollectionT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class DeviceVariantCollectionT : CollectionT {
        
        private System.Collections.Generic.List<DeviceVariantT> deviceVariant;
        
        public DeviceVariantCollectionT() {
        }
        
        public DeviceVariantCollectionT(System.Collections.Generic.List<DeviceVariantT> deviceVariant) {
            this.deviceVariant = deviceVariant;
        }

        [System.Xml.Serialization.XmlElement("DeviceVariant")]
        public System.Collections.Generic.List<DeviceVariantT> DeviceVariant {
            get {
                return this.deviceVariant;
            }
            set {
                if ((object.ReferenceEquals(this.deviceVariant, value) != true)) {
                    this.deviceVariant = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DeviceVariantT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"DeviceVariantT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class DeviceVariantT {
        
        private TextRefT productName;
        
        private TextRefT productText;
        
        private string productId;
        
        private string hardwareRevision;
        
        private string firmwareRevision;
        
        private string deviceSymbol;
        
        private string deviceIcon;
        
        public DeviceVariantT() {
        }
        
        public DeviceVariantT(TextRefT productName, TextRefT productText, string productId, string hardwareRevision, string firmwareRevision, string deviceSymbol, string deviceIcon) {
            this.productName = productName;
            this.productText = productText;
            this.productId = productId;
            this.hardwareRevision = hardwareRevision;
            this.firmwareRevision = firmwareRevision;
            this.deviceSymbol = deviceSymbol;
            this.deviceIcon = deviceIcon;
        }

        [System.Xml.Serialization.XmlElement(ElementName = @"ProductName")]
        public TextRefT ProductName {
            get {
                return this.productName;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("ProductName");
                }
                if ((object.ReferenceEquals(this.productName, value) != true)) {
                    this.productName = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"ProductText")]
        public TextRefT ProductText {
            get {
                return this.productText;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("ProductText");
                }
                if ((object.ReferenceEquals(this.productText, value) != true)) {
                    this.productText = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"productId")]
        public string ProductId {
            get {
                return this.productId;
            }
            set {
                if ((object.ReferenceEquals(this.productId, value) != true)) {
                    this.productId = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"hardwareRevision")]
        public string HardwareRevision {
            get {
                return this.hardwareRevision;
            }
            set {
                if ((object.ReferenceEquals(this.hardwareRevision, value) != true)) {
                    this.hardwareRevision = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"firmwareRevision")]
        public string FirmwareRevision {
            get {
                return this.firmwareRevision;
            }
            set {
                if ((object.ReferenceEquals(this.firmwareRevision, value) != true)) {
                    this.firmwareRevision = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(DataType = @"token", AttributeName = @"deviceSymbol")]
        public string DeviceSymbol {
            get {
                return this.deviceSymbol;
            }
            set {
                if ((object.ReferenceEquals(this.deviceSymbol, value) != true)) {
                    this.deviceSymbol = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(DataType = @"token", AttributeName = @"deviceIcon")]
        public string DeviceIcon {
            get {
                return this.deviceIcon;
            }
            set {
                if ((object.ReferenceEquals(this.deviceIcon, value) != true)) {
                    this.deviceIcon = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"DocumentInfoT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"DocumentInfoT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class DocumentInfoT {
        
        private string version;
        
        private System.DateTime releaseDate;
        
        private string copyright;
        
        public DocumentInfoT() {
        }
        
        public DocumentInfoT(string version, System.DateTime releaseDate, string copyright) {
            this.version = version;
            this.releaseDate = releaseDate;
            this.copyright = copyright;
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = @"version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                if ((object.ReferenceEquals(this.version, value) != true)) {
                    this.version = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(DataType = @"date", AttributeName = @"releaseDate")]
        public System.DateTime ReleaseDate {
            get {
                return this.releaseDate;
            }
            set {
                if ((this.releaseDate.Equals(value) != true)) {
                    this.releaseDate = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"copyright")]
        public string Copyright {
            get {
                return this.copyright;
            }
            set {
                if ((object.ReferenceEquals(this.copyright, value) != true)) {
                    this.copyright = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"EventCollectionT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"EventCollectionT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class EventCollectionT : CollectionT {
        
        private System.Collections.Generic.List<EventT> @event;
        
        public EventCollectionT() {
        }
        
        public EventCollectionT(System.Collections.Generic.List<EventT> @event) {
            this.@event = @event;
        }

        [System.Xml.Serialization.XmlElement("Event")]
        public System.Collections.Generic.List<EventT> Event {
            get {
                return this.@event;
            }
            set {
                if ((object.ReferenceEquals(this.@event, value) != true)) {
                    this.@event = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"EventT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"EventT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class EventT {
        
        private TextRefT name;
        
        private TextRefT description;
        
        private System.UInt16 code;
        
        private EventTType type;
        
        private bool typeSpecified;
        
        private EventTMode mode;
        
        private bool modeSpecified;
        
        public EventT() {
        }
        
        public EventT(TextRefT name, TextRefT description, System.UInt16 code, EventTType type, bool typeSpecified, EventTMode mode, bool modeSpecified) {
            this.name = name;
            this.description = description;
            this.code = code;
            this.type = type;
            this.typeSpecified = typeSpecified;
            this.mode = mode;
            this.modeSpecified = modeSpecified;
        }

        [System.Xml.Serialization.XmlElement(ElementName = @"Name")]
        public TextRefT Name {
            get {
                return this.name;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.name, value) != true)) {
                    this.name = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement(ElementName = @"Description")]
        public TextRefT Description {
            get {
                return this.description;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("Description");
                }
                if ((object.ReferenceEquals(this.description, value) != true)) {
                    this.description = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"code")]
        public System.UInt16 Code {
            get {
                return this.code;
            }
            set {
                if ((this.code.Equals(value) != true)) {
                    this.code = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"type")]
        public EventTType Type {
            get {
                return this.type;
            }
            set {
                if ((this.type.Equals(value) != true)) {
                    this.type = value;
                    this.typeSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool TypeSpecified {
            get {
                return this.typeSpecified;
            }
            set {
                if ((this.typeSpecified.Equals(value) != true)) {
                    this.typeSpecified = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"mode")]
        public EventTMode Mode {
            get {
                return this.mode;
            }
            set {
                if ((this.mode.Equals(value) != true)) {
                    this.mode = value;
                    this.modeSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public bool ModeSpecified {
            get {
                return this.modeSpecified;
            }
            set {
                if ((this.modeSpecified.Equals(value) != true)) {
                    this.modeSpecified = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"ExternalTextCollectionT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"ExternalTextCollectionT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class ExternalTextCollectionT : CollectionT {
        
        private PrimaryLanguageT primaryLanguage;
        
        private System.Collections.Generic.List<LanguageT> language;
        
        public ExternalTextCollectionT() {
        }
        
        public ExternalTextCollectionT(PrimaryLanguageT primaryLanguage, System.Collections.Generic.List<LanguageT> language) {
            this.primaryLanguage = primaryLanguage;
            this.language = language;
        }

        [System.Xml.Serialization.XmlElement(ElementName = @"PrimaryLanguage")]
        public PrimaryLanguageT PrimaryLanguage {
            get {
                return this.primaryLanguage;
            }
            set {
                if (value == null) {
                    throw new System.ArgumentNullException("PrimaryLanguage");
                }
                if ((object.ReferenceEquals(this.primaryLanguage, value) != true)) {
                    this.primaryLanguage = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElement("Language")]
        public System.Collections.Generic.List<LanguageT> Language {
            get {
                return this.language;
            }
            set {
                if ((object.ReferenceEquals(this.language, value) != true)) {
                    this.language = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"NumberT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"NumberT")]
    [System.Xml.Serialization.XmlInclude(typeof(Float32T))]
    [System.Xml.Serialization.XmlInclude(typeof(UIntegerT))]
    [System.Xml.Serialization.XmlInclude(typeof(IntegerT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public abstract class NumberT : SimpleDatatypeT {
        
        public NumberT() {
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"Float32T")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"Float32T")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class Float32T : NumberT {
        
        private System.Collections.Generic.List<AbstractValueT> items;
        
        public Float32T() {
        }
        
        public Float32T(System.Collections.Generic.List<AbstractValueT> items) {
            this.items = items;
        }

        [System.Xml.Serialization.XmlElement("ValueRange", typeof(Float32ValueRangeT))]
        [System.Xml.Serialization.XmlElement("SingleValue", typeof(Float32ValueT))]
        public System.Collections.Generic.List<AbstractValueT> Items {
            get {
                return this.items;
            }
            set {
                if ((object.ReferenceEquals(this.items, value) != true)) {
                    this.items = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"ValueRangeT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"ValueRangeT")]
    [System.Xml.Serialization.XmlInclude(typeof(Float32ValueRangeT))]
    [System.Xml.Serialization.XmlInclude(typeof(UIntegerValueRangeT))]
    [System.Xml.Serialization.XmlInclude(typeof(IntegerValueRangeT))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public abstract class ValueRangeT : AbstractValueT {
        
        public ValueRangeT() {
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"Float32ValueRangeT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"Float32ValueRangeT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class Float32ValueRangeT : ValueRangeT {
        
        private float lowerValue;
        
        private float upperValue;
        
        public Float32ValueRangeT() {
        }
        
        public Float32ValueRangeT(float lowerValue, float upperValue) {
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = @"lowerValue")]
        public float LowerValue {
            get {
                return this.lowerValue;
            }
            set {
                if ((this.lowerValue.Equals(value) != true)) {
                    this.lowerValue = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(AttributeName = @"upperValue")]
        public float UpperValue {
            get {
                return this.upperValue;
            }
            set {
                if ((this.upperValue.Equals(value) != true)) {
                    this.upperValue = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlType(Namespace = @"http://www.io-link.com/IODD/2009/11", TypeName = @"Float32ValueT")]
    [System.Xml.Serialization.XmlRoot(Namespace = @"http://www.io-link.com/IODD/2009/11", IsNullable = true, ElementName = @"Float32ValueT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Serializable()]
    public class Float32ValueT : SingleValueT {
        
        private float value;
        
        public Float32ValueT() {
        }
        
        public Float32ValueT(float value) {
            this.value = value;
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = @"value")]
        public float Value {
            get {
                return this.value;
            }
            set {
                if ((this.value.Equals(value) != true)) {
                    this.value = value;
                }
            }
        }
    }
}
