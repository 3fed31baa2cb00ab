namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11 {
    using System.Xml.Serialization;

    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProcessDataRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProcessDataRefT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProcessDataRefT {

        private ProcessDataInfoT[] items;

        private string processDataId;

        public ProcessDataRefT() {
        }

        public ProcessDataRefT(ProcessDataInfoT[] items, string processDataId) {
            this.items = items;
            this.processDataId = processDataId;
        }

        [System.Xml.Serialization.XmlElementAttribute("ProcessDataInfo", typeof(ProcessDataInfoT))]
        [System.Xml.Serialization.XmlElementAttribute("ProcessDataRecordItemInfo", typeof(ProcessDataRecordItemInfoT))]
        public ProcessDataInfoT[] Items {
            get {
                return this.items;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Items");
                }
                if ((object.ReferenceEquals(this.items, value) != true)) {
                    this.items = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="processDataId")]
        public string ProcessDataId {
            get {
                return this.processDataId;
            }
            set {
                if ((this.processDataId != value)) {
                    this.processDataId = value;
                }
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProcessDataT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProcessDataT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProcessDataT : ObjectT {

        private ConditionT condition;

        private ProcessDataItemT processDataIn;

        private ProcessDataItemT processDataOut;

        public ProcessDataT() {
        }

        public ProcessDataT(ConditionT condition, ProcessDataItemT processDataIn, ProcessDataItemT processDataOut) {
            this.condition = condition;
            this.processDataIn = processDataIn;
            this.processDataOut = processDataOut;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="Condition")]
        public ConditionT Condition {
            get {
                return this.condition;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Condition");
                }
                if ((object.ReferenceEquals(this.condition, value) != true)) {
                    this.condition = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProcessDataIn")]
        public ProcessDataItemT ProcessDataIn {
            get {
                return this.processDataIn;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ProcessDataIn");
                }
                if ((object.ReferenceEquals(this.processDataIn, value) != true)) {
                    this.processDataIn = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProcessDataOut")]
        public ProcessDataItemT ProcessDataOut {
            get {
                return this.processDataOut;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ProcessDataOut");
                }
                if ((object.ReferenceEquals(this.processDataOut, value) != true)) {
                    this.processDataOut = value;
                }
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProductRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProductRefT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProductRefT {

        private string productId;

        public ProductRefT() {
        }

        public ProductRefT(string productId) {
            this.productId = productId;
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="productId")]
        public string ProductId {
            get {
                return this.productId;
            }
            set {
                if ((this.productId != value)) {
                    this.productId = value;
                }
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProfileBodyT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProfileBodyT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileBodyT {

        private DeviceIdentityT deviceIdentity;

        private DeviceFunctionT deviceFunction;

        public ProfileBodyT() {
        }

        public ProfileBodyT(DeviceIdentityT deviceIdentity, DeviceFunctionT deviceFunction) {
            this.deviceIdentity = deviceIdentity;
            this.deviceFunction = deviceFunction;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceIdentity")]
        public DeviceIdentityT DeviceIdentity {
            get {
                return this.deviceIdentity;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DeviceIdentity");
                }
                if ((object.ReferenceEquals(this.deviceIdentity, value) != true)) {
                    this.deviceIdentity = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceFunction")]
        public DeviceFunctionT DeviceFunction {
            get {
                return this.deviceFunction;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DeviceFunction");
                }
                if ((object.ReferenceEquals(this.deviceFunction, value) != true)) {
                    this.deviceFunction = value;
                }
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProfileHeaderT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProfileHeaderT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileHeaderT {

        private ProfileHeaderTProfileIdentification profileIdentification;

        private ProfileHeaderTProfileRevision profileRevision;

        private ProfileHeaderTProfileName profileName;

        private ProfileHeaderTProfileSource profileSource;

        private ProfileHeaderTProfileClassID profileClassID;

        private ProfileHeaderTISO15745Reference iSO15745Reference;

        public ProfileHeaderT() {
        }

        public ProfileHeaderT(ProfileHeaderTProfileIdentification profileIdentification, ProfileHeaderTProfileRevision profileRevision, ProfileHeaderTProfileName profileName, ProfileHeaderTProfileSource profileSource, ProfileHeaderTProfileClassID profileClassID, ProfileHeaderTISO15745Reference iSO15745Reference) {
            this.profileIdentification = profileIdentification;
            this.profileRevision = profileRevision;
            this.profileName = profileName;
            this.profileSource = profileSource;
            this.profileClassID = profileClassID;
            this.iSO15745Reference = iSO15745Reference;
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileIdentification")]
        public ProfileHeaderTProfileIdentification ProfileIdentification {
            get {
                return this.profileIdentification;
            }
            set {
                if ((this.profileIdentification != value)) {
                    this.profileIdentification = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileRevision")]
        public ProfileHeaderTProfileRevision ProfileRevision {
            get {
                return this.profileRevision;
            }
            set {
                if ((this.profileRevision != value)) {
                    this.profileRevision = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileName")]
        public ProfileHeaderTProfileName ProfileName {
            get {
                return this.profileName;
            }
            set {
                if ((this.profileName != value)) {
                    this.profileName = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileSource")]
        public ProfileHeaderTProfileSource ProfileSource {
            get {
                return this.profileSource;
            }
            set {
                if ((this.profileSource != value)) {
                    this.profileSource = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileClassID")]
        public ProfileHeaderTProfileClassID ProfileClassID {
            get {
                return this.profileClassID;
            }
            set {
                if ((this.profileClassID != value)) {
                    this.profileClassID = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ISO15745Reference")]
        public ProfileHeaderTISO15745Reference ISO15745Reference {
            get {
                return this.iSO15745Reference;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ISO15745Reference");
                }
                if ((object.ReferenceEquals(this.iSO15745Reference, value) != true)) {
                    this.iSO15745Reference = value;
                }
            }
        }
    }
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProfileHeaderTISO15745Reference")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ProfileHeaderTISO15745Reference {
        
        private string iSO15745Part;
        
        private string iSO15745Edition;
        
        private string profileTechnology;
        
        public ProfileHeaderTISO15745Reference() {
            this.ISO15745Part = "1";
            this.ISO15745Edition = "1";
            this.ProfileTechnology = "IODD";
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ISO15745Part", DataType="positiveInteger")]
        public string ISO15745Part {
            get {
                return this.iSO15745Part;
            }
            set {
                if ((this.iSO15745Part != value)) {
                    this.iSO15745Part = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ISO15745Edition", DataType="positiveInteger")]
        public string ISO15745Edition {
            get {
                return this.iSO15745Edition;
            }
            set {
                if ((this.iSO15745Edition != value)) {
                    this.iSO15745Edition = value;
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(ElementName="ProfileTechnology")]
        public string ProfileTechnology {
            get {
                return this.profileTechnology;
            }
            set {
                if ((this.profileTechnology != value)) {
                    this.profileTechnology = value;
                }
            }
        }
    }
}
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11 {
    using System.Xml.Serialization;
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="ProcessDataRecordItemInfoT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProcessDataRecordItemInfoT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class ProcessDataRecordItemInfoT : ProcessDataInfoT {
        
        private byte subindex;
        
        public ProcessDataRecordItemInfoT() {
        }

        public ProcessDataRecordItemInfoT(byte subindex) {
            this.subindex = subindex;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="subindex")]
        public byte Subindex {
            get {
                return this.subindex;
            }
            set {
                if ((this.subindex != value)) {
                    this.subindex = value;
                }
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="RecordItemInfoT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="RecordItemInfoT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class RecordItemInfoT {
        
        private byte subindex;
        
        private string defaultValue;
        
        private bool modifiesOtherVariables;
        
        private bool excludedFromDataStorage;
        
        public RecordItemInfoT() {
            this.modifiesOtherVariables = false;
            this.excludedFromDataStorage = false;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="subindex")]
        public byte Subindex {
            get {
                return this.subindex;
            }
            set {
                if ((this.subindex != value)) {
                    this.subindex = value;
                }
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="defaultValue")]
        public string DefaultValue {
            get {
                return this.defaultValue;
            }
            set {
                if ((this.defaultValue != value)) {
                    this.defaultValue = value;
                }
            }
        }
        
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="modifiesOtherVariables")]
        public bool ModifiesOtherVariables {
            get {
                return this.modifiesOtherVariables;
            }
            set {
                if ((this.modifiesOtherVariables != value)) {
                    this.modifiesOtherVariables = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="excludedFromDataStorage")]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExcludedFromDataStorage {
            get {
                return this.excludedFromDataStorage;
            }
            set {
                if ((this.excludedFromDataStorage != value)) {
                    this.excludedFromDataStorage = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="RecordItemT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="RecordItemT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class RecordItemT {
        
        private object item;
        
        private TextRefT name;
        
        private TextRefT description;
        
        private byte subindex;
        
        private ushort bitOffset;
        
        private AccessRightsT accessRightRestriction;
        
        private bool accessRightRestrictionSpecified;
        
        public RecordItemT() {
        }
        
        public RecordItemT(object item, TextRefT name, TextRefT description, byte subindex, ushort bitOffset, AccessRightsT accessRightRestriction, bool accessRightRestrictionSpecified) {
            this.item = item;
            this.name = name;
            this.description = description;
            this.subindex = subindex;
            this.bitOffset = bitOffset;
            this.accessRightRestriction = accessRightRestriction;
            this.accessRightRestrictionSpecified = accessRightRestrictionSpecified;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DatatypeRef", typeof(DatatypeRefT))]
        [System.Xml.Serialization.XmlElementAttribute("SimpleDatatype", typeof(SimpleDatatypeT))]
        public object Item {
            get {
                return this.item;
            }
            set {
                if ((object.ReferenceEquals(this.item, value) != true)) {
                    this.item = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Name")]
        public TextRefT Name {
            get {
                return this.name;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.name, value) != true)) {
                    this.name = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Description")]
        public TextRefT Description {
            get {
                return this.description;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Description");
                }
                if ((object.ReferenceEquals(this.description, value) != true)) {
                    this.description = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="subindex")]
        public byte Subindex {
            get {
                return this.subindex;
            }
            set {
                if ((this.subindex != value)) {
                    this.subindex = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="bitOffset")]
        public ushort BitOffset {
            get {
                return this.bitOffset;
            }
            set {
                if ((this.bitOffset != value)) {
                    this.bitOffset = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="accessRightRestriction")]
        public AccessRightsT AccessRightRestriction {
            get {
                return this.accessRightRestriction;
            }
            set {
                if ((this.accessRightRestriction != value)) {
                    this.accessRightRestriction = value;
                }
                this.accessRightRestrictionSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AccessRightRestrictionSpecified {
            get {
                return this.accessRightRestrictionSpecified;
            }
            set {
                if ((this.accessRightRestrictionSpecified != value)) {
                    this.accessRightRestrictionSpecified = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="RecordT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="RecordT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class RecordT : ComplexDatatypeT {
        
        private System.Collections.Generic.List<RecordItemT> recordItem;
        
        private ushort bitLength;
        
        public RecordT() {
        }
        
        public RecordT(System.Collections.Generic.List<RecordItemT> recordItem, ushort bitLength) {
            this.recordItem = recordItem;
            this.bitLength = bitLength;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("RecordItem")]
        public System.Collections.Generic.List<RecordItemT> RecordItem {
            get {
                return this.recordItem;
            }
            set {
                if ((object.ReferenceEquals(this.recordItem, value) != true)) {
                    this.recordItem = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="bitLength")]
        public ushort BitLength {
            get {
                return this.bitLength;
            }
            set {
                if ((this.bitLength != value)) {
                    this.bitLength = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StampT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StampT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StampT {
        
        private StampTChecker checker;
        
        private uint crc;
        
        public StampT() {
        }
        
        public StampT(StampTChecker checker, uint crc) {
            this.checker = checker;
            this.crc = crc;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Checker")]
        public StampTChecker Checker {
            get {
                return this.checker;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Checker");
                }
                if ((object.ReferenceEquals(this.checker, value) != true)) {
                    this.checker = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="crc")]
        public uint Crc {
            get {
                return this.crc;
            }
            set {
                if ((this.crc != value)) {
                    this.crc = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="StampTChecker")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StampTChecker {
        
        private string name;
        
        private string version;
        
        public StampTChecker() {
        }
        
        public StampTChecker(string name, string version) {
            this.name = name;
            this.version = version;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                if ((this.name != value)) {
                    this.name = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                if ((this.version != value)) {
                    this.version = value;
                }
            }
        }
    }
    
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StdVariableRefT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(StdRecordItemRefT))]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdDataItemRefT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StdDataItemRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public abstract class StdDataItemRefT {
        
        private System.Collections.Generic.List<object> items;
        
        private string defaultValue;
        
        public StdDataItemRefT() {
        }
        
        public StdDataItemRefT(System.Collections.Generic.List<object> items, string defaultValue) {
            this.items = items;
            this.defaultValue = defaultValue;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SingleValue", typeof(StdDataItemRefTSingleValue))]
        [System.Xml.Serialization.XmlElementAttribute("StdSingleValueRef", typeof(StdSingleValueRefT))]
        [System.Xml.Serialization.XmlElementAttribute("ValueRange", typeof(StdDataItemRefTValueRange))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.items;
            }
            set {
                if ((object.ReferenceEquals(this.items, value) != true)) {
                    this.items = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="defaultValue")]
        public string DefaultValue {
            get {
                return this.defaultValue;
            }
            set {
                if ((this.defaultValue != value)) {
                    this.defaultValue = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StdRecordItemRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdRecordItemRefT", IsNullable=true)]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdRecordItemRefT : StdDataItemRefT {
        
        private byte subindex;
        
        public StdRecordItemRefT() {
        }
        
        public StdRecordItemRefT(byte subindex) {
            this.subindex = subindex;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="subindex")]
        public byte Subindex {
            get {
                return this.subindex;
            }
            set {
                if ((this.subindex != value)) {
                    this.subindex = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="StdDataItemRefTSingleValue")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdDataItemRefTSingleValue : SingleValueT {
        
        private string value;
        
        public StdDataItemRefTSingleValue() {
        }
        
        public StdDataItemRefTSingleValue(string value) {
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value")]
        public string Value {
            get {
                return this.value;
            }
            set {
                if ((this.value != value)) {
                    this.value = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="StdDataItemRefTValueRange")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdDataItemRefTValueRange : ValueRangeT {
        
        private string lowerValue;
        
        private string upperValue;
        
        public StdDataItemRefTValueRange() {
        }
        
        public StdDataItemRefTValueRange(string lowerValue, string upperValue) {
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="lowerValue")]
        public string LowerValue {
            get {
                return this.lowerValue;
            }
            set {
                if ((this.lowerValue != value)) {
                    this.lowerValue = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="upperValue")]
        public string UpperValue {
            get {
                return this.upperValue;
            }
            set {
                if ((this.upperValue != value)) {
                    this.upperValue = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdErrorTypeRefT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StdErrorTypeRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdErrorTypeRefT {
        
        private byte code;
        
        private bool codeSpecified;
        
        private byte additionalCode;
        
        public StdErrorTypeRefT() {
            this.code = 128;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="code")]
        public byte Code {
            get {
                return this.code;
            }
            set {
                if ((this.code != value)) {
                    this.code = value;
                    this.codeSpecified = true;
                }
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CodeSpecified {
            get {
                return this.codeSpecified;
            }
            set {
                if ((this.codeSpecified != value)) {
                    this.codeSpecified = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="additionalCode")]
        public byte AdditionalCode {
            get {
                return this.additionalCode;
            }
            set {
                if ((this.additionalCode != value)) {
                    this.additionalCode = value;
                }
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdEventRefT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StdEventRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdEventRefT {
        
        private ushort code;
        
        public StdEventRefT() {
        }
        
        public StdEventRefT(ushort code) {
            this.code = code;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="code")]
        public ushort Code {
            get {
                return this.code;
            }
            set {
                if ((this.code != value)) {
                    this.code = value;
                }
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdSingleValueRefT", IsNullable=true)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StdSingleValueRefT", Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    public class StdSingleValueRefT {
        
        private string value;
        
        public StdSingleValueRefT() {
        }
        
        public StdSingleValueRefT(string value) {
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value")]
        public string Value {
            get {
                return this.value;
            }
            set {
                if ((this.value != value)) {
                    this.value = value;
                }
            }
        }
    }
}
