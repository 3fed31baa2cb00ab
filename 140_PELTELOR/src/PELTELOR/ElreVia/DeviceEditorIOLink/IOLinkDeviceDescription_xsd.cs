namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
    using System.Collections.Generic;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionParameterFilterFlags {
        
        private List<ParameterFilterFlagType> parameterFilterFlagField;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionParameterFilterFlags" />
        /// class.
        /// </summary>
        public DeviceDescriptionParameterFilterFlags() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionParameterFilterFlags" />
        /// class with the specified values.
        /// </summary>
        public DeviceDescriptionParameterFilterFlags(
                List<ParameterFilterFlagType> parameterFilterFlag) {
            this.parameterFilterFlagField = parameterFilterFlag;
        }

        [System.Xml.Serialization.XmlElementAttribute("ParameterFilterFlag", Order=0)]
        public List<ParameterFilterFlagType> ParameterFilterFlag {
            get {
                return this.parameterFilterFlagField;
            }
            set {
                if ((this.parameterFilterFlagField != value)) {
                    this.parameterFilterFlagField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionStrings {
        
        private List<DeviceDescriptionStringsLanguage> languageField;
        
        private string namespaceField;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionStrings" /> class.
        /// </summary>
        public DeviceDescriptionStrings() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionStrings" /> class with
        /// the specified values.
        /// </summary>
        public DeviceDescriptionStrings(
                List<DeviceDescriptionStringsLanguage> language, 
                string @namespace) {
            this.languageField = language;
            this.namespaceField = @namespace;
        }

        [System.Xml.Serialization.XmlElementAttribute("Language", Order=0)]
        public List<DeviceDescriptionStringsLanguage> Language {
            get {
                return this.languageField;
            }
            set {
                if ((this.languageField != value)) {
                    this.languageField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName", AttributeName="namespace")]
        public string Namespace {
            get {
                return this.namespaceField;
            }
            set {
                if ((this.namespaceField != value)) {
                    this.namespaceField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionStringsLanguage {
        
        private List<DeviceDescriptionStringsLanguageString> stringField;
        
        private string langField;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionStringsLanguage" /> class.
        /// </summary>
        public DeviceDescriptionStringsLanguage() {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionStringsLanguage" /> class with the specified values.
        /// </summary>
        public DeviceDescriptionStringsLanguage(
                List<DeviceDescriptionStringsLanguageString> @string, 
                string lang) {
            this.stringField = @string;
            this.langField = lang;
        }

        [System.Xml.Serialization.XmlElementAttribute("String", Order=0)]
        public List<DeviceDescriptionStringsLanguageString> String {
            get {
                return this.stringField;
            }
            set {
                if ((this.stringField != value)) {
                    this.stringField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="language", AttributeName="lang")]
        public string Lang {
            get {
                return this.langField;
            }
            set {
                if ((this.langField != value)) {
                    this.langField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionStringsLanguageString {
        
        private string identifierField;
        
        private string valueField;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionStringsLanguageString" /> class.
        /// </summary>
        public DeviceDescriptionStringsLanguageString() {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionStringsLanguageString" /> class with the specified
        /// values.
        /// </summary>
        public DeviceDescriptionStringsLanguageString(
                string identifier, 
                string value) {
            this.identifierField = identifier;
            this.valueField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName", AttributeName="identifier")]
        public string Identifier {
            get {
                return this.identifierField;
            }
            set {
                if ((this.identifierField != value)) {
                    this.identifierField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                if ((this.valueField != value)) {
                    this.valueField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionFiles {
        
        private List<DeviceDescriptionFilesLanguage> languageField;
        
        private string namespaceField;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionFiles" /> class.
        /// </summary>
        public DeviceDescriptionFiles() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionFiles" /> class with the
        /// specified values.
        /// </summary>
        public DeviceDescriptionFiles(
                List<DeviceDescriptionFilesLanguage> language, 
                string @namespace) {
            this.languageField = language;
            this.namespaceField = @namespace;
        }

        [System.Xml.Serialization.XmlElementAttribute("Language", Order=0)]
        public List<DeviceDescriptionFilesLanguage> Language {
            get {
                return this.languageField;
            }
            set {
                if ((this.languageField != value)) {
                    this.languageField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NCName", AttributeName="namespace")]
        public string Namespace {
            get {
                return this.namespaceField;
            }
            set {
                if ((this.namespaceField != value)) {
                    this.namespaceField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionFilesLanguage {
        
        private List<FileType> fileField;
        
        private string langField;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionFilesLanguage" />
        /// class.
        /// </summary>
        public DeviceDescriptionFilesLanguage() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionFilesLanguage" /> class
        /// with the specified values.
        /// </summary>
        public DeviceDescriptionFilesLanguage(
                List<FileType> file, 
                string lang) {
            this.fileField = file;
            this.langField = lang;
        }

        [System.Xml.Serialization.XmlElementAttribute("File", Order=0)]
        public List<FileType> File {
            get {
                return this.fileField;
            }
            set {
                if ((this.fileField != value)) {
                    this.fileField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="language", AttributeName="lang")]
        public string Lang {
            get {
                return this.langField;
            }
            set {
                if ((this.langField != value)) {
                    this.langField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionDevice {
        private DeviceIdentificationType deviceIdentificationField;
        
        private DeviceDescriptionDeviceDeviceInfo deviceInfoField;
        
        private List<DeviceDescriptionDeviceConnector> connectorField;
        
        private List<ConnectorGroupType> connectorGroupField;
        
        private DeviceDescriptionDeviceDeviceParameterSet deviceParameterSetField;
        
        private DriverInfoType driverInfoField;
        
        private List<object> functionalField;
        
        private DeviceDescriptionDeviceExtendedSettings extendedSettingsField;
        
        private CustomType customField;
        
        private List<System.Xml.XmlElement> anyField;

        private List<DeviceIdentificationType> updateDeviceField;
        
        private bool hideInCatalogueField;
        
        private bool showParamsInDevDescOrderField;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionDevice" /> class.
        /// </summary>
        public DeviceDescriptionDevice() {
            this.HideInCatalogue = false;
            this.ShowParamsInDevDescOrder = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="DeviceIdentification")]
        public DeviceIdentificationType DeviceIdentification {
            get {
                return this.deviceIdentificationField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DeviceIdentification");
                }
                if ((this.deviceIdentificationField != value)) {
                    this.deviceIdentificationField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="DeviceInfo")]
        public DeviceDescriptionDeviceDeviceInfo DeviceInfo {
            get {
                return this.deviceInfoField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DeviceInfo");
                }
                if ((this.deviceInfoField != value)) {
                    this.deviceInfoField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Connector", Order=2)]
        public List<DeviceDescriptionDeviceConnector> Connector {
            get {
                return this.connectorField;
            }
            set {
                if ((this.connectorField != value)) {
                    this.connectorField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ConnectorGroup", Order=3)]
        public List<ConnectorGroupType> ConnectorGroup {
            get {
                return this.connectorGroupField;
            }
            set {
                if ((this.connectorGroupField != value)) {
                    this.connectorGroupField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, ElementName="DeviceParameterSet")]
        public DeviceDescriptionDeviceDeviceParameterSet DeviceParameterSet {
            get {
                return this.deviceParameterSetField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DeviceParameterSet");
                }
                if ((this.deviceParameterSetField != value)) {
                    this.deviceParameterSetField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5, ElementName="DriverInfo")]
        public DriverInfoType DriverInfo {
            get {
                return this.driverInfoField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DriverInfo");
                }
                if ((this.driverInfoField != value)) {
                    this.driverInfoField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=6, ElementName="Functional")]
        [System.Xml.Serialization.XmlArrayItemAttribute("Attribute", typeof(DeviceDescriptionDeviceAttribute), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ChildObject", typeof(ChildObjectType), IsNullable=false)]
        public List<object> Functional {
            get {
                return this.functionalField;
            }
            set {
                if ((this.functionalField != value)) {
                    this.functionalField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7, ElementName="ExtendedSettings")]
        public DeviceDescriptionDeviceExtendedSettings ExtendedSettings {
            get {
                return this.extendedSettingsField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ExtendedSettings");
                }
                if ((this.extendedSettingsField != value)) {
                    this.extendedSettingsField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8, ElementName="Custom")]
        public CustomType Custom {
            get {
                return this.customField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Custom");
                }
                if ((this.customField != value)) {
                    this.customField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=9)]
        public List<System.Xml.XmlElement> Any {
            get {
                return this.anyField;
            }
            set {
                if ((this.anyField != value)) {
                    this.anyField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=10, ElementName="UpdateDevice")]
        [System.Xml.Serialization.XmlArrayItemAttribute("DeviceIdentification", IsNullable=false)]
        public List<DeviceIdentificationType> UpdateDevice {
            get {
                return this.updateDeviceField;
            }
            set {
                if ((this.updateDeviceField != value)) {
                    this.updateDeviceField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="hideInCatalogue")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HideInCatalogue {
            get {
                return this.hideInCatalogueField;
            }
            set {
                if ((this.hideInCatalogueField != value)) {
                    this.hideInCatalogueField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="showParamsInDevDescOrder")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ShowParamsInDevDescOrder {
            get {
                return this.showParamsInDevDescOrderField;
            }
            set {
                if ((this.showParamsInDevDescOrderField != value)) {
                    this.showParamsInDevDescOrderField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionDeviceDeviceInfo {
        
        private StringRefType nameField;
        
        private StringRefType descriptionField;
        
        private StringRefType vendorField;
        
        private string orderNumberField;
        
        private FileRefType imageField;
        
        private FileRefType iconField;
        
        private StringRefType defaultInstanceNameField;
        
        private List<int> categoryField;
        
        private List<string> familyField;
        
        private List<DeviceDescriptionDeviceDeviceInfoFile> additionalFilesField;
        
        private CustomType customField;
        
        private string vendorIdField;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceDeviceInfo" /> class.
        /// </summary>
        public DeviceDescriptionDeviceDeviceInfo() {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceDeviceInfo" /> class with the specified values.
        /// </summary>
        public DeviceDescriptionDeviceDeviceInfo(
                StringRefType name, 
                StringRefType description, 
                StringRefType vendor, 
                string orderNumber, 
                FileRefType image, 
                FileRefType icon, 
                StringRefType defaultInstanceName, 
                List<int> category, 
                List<string> family, 
                List<DeviceDescriptionDeviceDeviceInfoFile> additionalFiles, 
                CustomType custom, 
                string vendorId) {
            this.nameField = name;
            this.descriptionField = description;
            this.vendorField = vendor;
            this.orderNumberField = orderNumber;
            this.imageField = image;
            this.iconField = icon;
            this.defaultInstanceNameField = defaultInstanceName;
            this.categoryField = category;
            this.familyField = family;
            this.additionalFilesField = additionalFiles;
            this.customField = custom;
            this.vendorIdField = vendorId;
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="Name")]
        public StringRefType Name {
            get {
                return this.nameField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Name");
                }
                if ((this.nameField != value)) {
                    this.nameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="Description")]
        public StringRefType Description {
            get {
                return this.descriptionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Description");
                }
                if ((this.descriptionField != value)) {
                    this.descriptionField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2, ElementName="Vendor")]
        public StringRefType Vendor {
            get {
                return this.vendorField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Vendor");
                }
                if ((this.vendorField != value)) {
                    this.vendorField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3, ElementName="OrderNumber")]
        public string OrderNumber {
            get {
                return this.orderNumberField;
            }
            set {
                if ((this.orderNumberField != value)) {
                    this.orderNumberField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, ElementName="Image")]
        public FileRefType Image {
            get {
                return this.imageField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Image");
                }
                if ((this.imageField != value)) {
                    this.imageField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5, ElementName="Icon")]
        public FileRefType Icon {
            get {
                return this.iconField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Icon");
                }
                if ((this.iconField != value)) {
                    this.iconField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6, ElementName="DefaultInstanceName")]
        public StringRefType DefaultInstanceName {
            get {
                return this.defaultInstanceNameField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DefaultInstanceName");
                }
                if ((this.defaultInstanceNameField != value)) {
                    this.defaultInstanceNameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Category", Order=7)]
        public List<int> Category {
            get {
                return this.categoryField;
            }
            set {
                if ((this.categoryField != value)) {
                    this.categoryField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Family", Order=8)]
        public List<string> Family {
            get {
                return this.familyField;
            }
            set {
                if ((this.familyField != value)) {
                    this.familyField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=9, ElementName="AdditionalFiles")]
        [System.Xml.Serialization.XmlArrayItemAttribute("File", IsNullable=false)]
        public List<DeviceDescriptionDeviceDeviceInfoFile> AdditionalFiles {
            get {
                return this.additionalFilesField;
            }
            set {
                if ((this.additionalFilesField != value)) {
                    this.additionalFilesField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10, ElementName="Custom")]
        public CustomType Custom {
            get {
                return this.customField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Custom");
                }
                if ((this.customField != value)) {
                    this.customField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="VendorId")]
        public string VendorId {
            get {
                return this.vendorIdField;
            }
            set {
                if ((this.vendorIdField != value)) {
                    this.vendorIdField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionDeviceDeviceInfoFile : FileRefType {
        
        private string keyField;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceDeviceInfoFile" /> class.
        /// </summary>
        public DeviceDescriptionDeviceDeviceInfoFile() {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceDeviceInfoFile" /> class with the specified
        /// values.
        /// </summary>
        public DeviceDescriptionDeviceDeviceInfoFile(string key) {
            this.keyField = key;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="key")]
        public string Key {
            get {
                return this.keyField;
            }
            set {
                if ((this.keyField != value)) {
                    this.keyField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    public class DeviceDescriptionDeviceConnector : ConnectorType {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionDeviceConnector" />
        /// class.
        /// </summary>
        public DeviceDescriptionDeviceConnector() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionDeviceAttribute {
        
        private string nameField;
        
        private string valueField;
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionDeviceAttribute" />
        /// class.
        /// </summary>
        public DeviceDescriptionDeviceAttribute() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDescriptionDeviceAttribute" />
        /// class with the specified values.
        /// </summary>
        public DeviceDescriptionDeviceAttribute(
                string name, 
                string value) {
            this.nameField = name;
            this.valueField = value;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType="NMTOKEN", AttributeName="name")]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                if ((this.nameField != value)) {
                    this.nameField = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                if ((this.valueField != value)) {
                    this.valueField = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionDeviceExtendedSettings {
        
        private List<System.Xml.XmlElement> anyField;
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceExtendedSettings" /> class.
        /// </summary>
        public DeviceDescriptionDeviceExtendedSettings() {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceDescriptionDeviceExtendedSettings" /> class with the specified
        /// values.
        /// </summary>
        public DeviceDescriptionDeviceExtendedSettings(
                List<System.Xml.XmlElement> any) {
            this.anyField = any;
        }

        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public List<System.Xml.XmlElement> Any {
            get {
                return this.anyField;
            }
            set {
                if ((this.anyField != value)) {
                    this.anyField = value;
                }
            }
        }
    }
}
