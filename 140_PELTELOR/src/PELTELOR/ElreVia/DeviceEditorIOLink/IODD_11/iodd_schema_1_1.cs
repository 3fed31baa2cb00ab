namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="StdVariableRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StdVariableRefT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StdVariableRefT : StdDataItemRefT {
        
        private System.Collections.Generic.List<StdRecordItemRefT> stdRecordItemRef;
        
        private string id;
        
        private byte fixedLengthRestriction;

        private bool fixedLengthRestrictionSpecified;

        private bool excludedFromDataStorage;

        public StdVariableRefT() {
            this.excludedFromDataStorage = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StdRecordItemRef")]
        public System.Collections.Generic.List<StdRecordItemRefT> StdRecordItemRef {
            get {
                return this.stdRecordItemRef;
            }
            set {
                if ((this.stdRecordItemRef != value)) {
                    this.stdRecordItemRef = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="id")]
        public string Id {
            get {
                return this.id;
            }
            set {
                if ((this.id != value)) {
                    this.id = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="fixedLengthRestriction")]
        public byte FixedLengthRestriction {
            get {
                return this.fixedLengthRestriction;
            }
            set {
                if ((this.fixedLengthRestriction != value)) {
                    this.fixedLengthRestriction = value;
                    this.fixedLengthRestrictionSpecified = true;
                }
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FixedLengthRestrictionSpecified {
            get {
                return this.fixedLengthRestrictionSpecified;
            }
            set {
                if ((this.fixedLengthRestrictionSpecified != value)) {
                    this.fixedLengthRestrictionSpecified = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="StringT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="StringT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class StringT : SimpleDatatypeT {
        
        private byte fixedLength;
        
        private CharacterEncodingT encoding;
        
        public StringT() {
        }
        
        public StringT(byte fixedLength, CharacterEncodingT encoding) {
            this.fixedLength = fixedLength;
            this.encoding = encoding;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="fixedLength")]
        public byte FixedLength {
            get {
                return this.fixedLength;
            }
            set {
                if ((this.fixedLength != value)) {
                    this.fixedLength = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="encoding")]
        public CharacterEncodingT Encoding {
            get {
                return this.encoding;
            }
            set {
                if ((this.encoding != value)) {
                    this.encoding = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="SupportedAccessLocksT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="SupportedAccessLocksT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class SupportedAccessLocksT {
        
        private bool parameter;
        
        private bool dataStorage;
        
        private bool localParameterization;
        
        private bool localUserInterface;
        
        public SupportedAccessLocksT() {
        }
        
        public SupportedAccessLocksT(bool parameter, bool dataStorage, bool localParameterization, bool localUserInterface) {
            this.parameter = parameter;
            this.dataStorage = dataStorage;
            this.localParameterization = localParameterization;
            this.localUserInterface = localUserInterface;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="parameter")]
        public bool Parameter {
            get {
                return this.parameter;
            }
            set {
                if ((this.parameter != value)) {
                    this.parameter = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="dataStorage")]
        public bool DataStorage {
            get {
                return this.dataStorage;
            }
            set {
                if ((this.dataStorage != value)) {
                    this.dataStorage = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="localParameterization")]
        public bool LocalParameterization {
            get {
                return this.localParameterization;
            }
            set {
                if ((this.localParameterization != value)) {
                    this.localParameterization = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="localUserInterface")]
        public bool LocalUserInterface {
            get {
                return this.localUserInterface;
            }
            set {
                if ((this.localUserInterface != value)) {
                    this.localUserInterface = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="TextDefinitionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="TextDefinitionT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class TextDefinitionT {
        
        private string id;
        
        private string value;
        
        public TextDefinitionT() {
        }
        
        public TextDefinitionT(string id, string value) {
            this.id = id;
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="id")]
        public string Id {
            get {
                return this.id;
            }
            set {
                if ((this.id != value)) {
                    this.id = value;
                }
            }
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="TextRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="TextRefT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class TextRefT {
        
        private string textId;
        
        public TextRefT() {
        }
        
        public TextRefT(string textId) {
            this.textId = textId;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="textId")]
        public string TextId {
            get {
                return this.textId;
            }
            set {
                if ((this.textId != value)) {
                    this.textId = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="TimeSpanT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="TimeSpanT", IsNullable=true)]
    [System.Serializable()]
    public class TimeSpanT : SimpleDatatypeT {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="TimeT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="TimeT", IsNullable=true)]
    [System.Serializable()]
    public class TimeT : SimpleDatatypeT {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIRecordItemRefT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIVariableRefT))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIDataItemRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIDataItemRefT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public abstract class UIDataItemRefT : ProcessDataInfoT {
        
        private ButtonT button;
        
        private string variableId;
        
        private AccessRightsT accessRightRestriction;

        private bool accessRightRestrictionSpecified;

        public UIDataItemRefT() {
        }
        
        public UIDataItemRefT(ButtonT button, string variableId, AccessRightsT accessRightRestriction, bool accessRightRestrictionSpecified) {
            this.button = button;
            this.variableId = variableId;
            this.accessRightRestriction = accessRightRestriction;
            this.accessRightRestrictionSpecified = accessRightRestrictionSpecified;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Button")]
        public ButtonT Button {
            get {
                return this.button;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Button");
                }
                if ((this.button != value)) {
                    this.button = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="variableId")]
        public string VariableId {
            get {
                return this.variableId;
            }
            set {
                if ((this.variableId != value)) {
                    this.variableId = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UIMenuRefT))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIMenuRefSimpleT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIMenuRefSimpleT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIMenuRefSimpleT {
        
        private string menuId;
        
        public UIMenuRefSimpleT() {
        }
        
        public UIMenuRefSimpleT(string menuId) {
            this.menuId = menuId;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="menuId")]
        public string MenuId {
            get {
                return this.menuId;
            }
            set {
                if ((this.menuId != value)) {
                    this.menuId = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIMenuRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIMenuRefT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIMenuRefT : UIMenuRefSimpleT {
        
        private ConditionT condition;
        
        public UIMenuRefT() {
        }
        
        public UIMenuRefT(ConditionT condition) {
            this.condition = condition;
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
                if ((this.condition != value)) {
                    this.condition = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIntegerT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIntegerT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIntegerT : NumberT {
        
        private System.Collections.Generic.List<AbstractValueT> items;
        
        private ushort bitLength;
        
        public UIntegerT() {
        }
        
        public UIntegerT(System.Collections.Generic.List<AbstractValueT> items, ushort bitLength) {
            this.items = items;
            this.bitLength = bitLength;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SingleValue", typeof(UIntegerValueT))]
        [System.Xml.Serialization.XmlElementAttribute("ValueRange", typeof(UIntegerValueRangeT))]
        public System.Collections.Generic.List<AbstractValueT> Items {
            get {
                return this.items;
            }
            set {
                if ((this.items != value)) {
                    this.items = value;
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIntegerValueRangeT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIntegerValueRangeT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIntegerValueRangeT : ValueRangeT {
        
        private ulong lowerValue;
        
        private ulong upperValue;
        
        public UIntegerValueRangeT() {
        }
        
        public UIntegerValueRangeT(ulong lowerValue, ulong upperValue) {
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="lowerValue")]
        public ulong LowerValue {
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
        public ulong UpperValue {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIntegerValueT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIntegerValueT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIntegerValueT : SingleValueT {
        
        private ulong value;
        
        public UIntegerValueT() {
        }
        
        public UIntegerValueT(ulong value) {
            this.value = value;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="value")]
        public ulong Value {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIRecordItemRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIRecordItemRefT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UIRecordItemRefT : UIDataItemRefT {
        
        private byte subindex;
        
        public UIRecordItemRefT() {
        }
        
        public UIRecordItemRefT(byte subindex) {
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UIVariableRefT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UIVariableRefT", IsNullable=true)]
    [System.Serializable()]
    public class UIVariableRefT : UIDataItemRefT {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UnitCollectionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UnitCollectionT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UnitCollectionT : CollectionT {
        
        private System.Collections.Generic.List<UnitCollectionTUnit> unit;
        
        public UnitCollectionT() {
        }
        
        public UnitCollectionT(System.Collections.Generic.List<UnitCollectionTUnit> unit) {
            this.unit = unit;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Unit")]
        public System.Collections.Generic.List<UnitCollectionTUnit> Unit {
            get {
                return this.unit;
            }
            set {
                if ((this.unit != value)) {
                    this.unit = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UnitCollectionTUnit")]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UnitCollectionTUnit {
        
        private string code;
        
        private string abbr;
        
        private string textId;
        
        public UnitCollectionTUnit() {
        }
        
        public UnitCollectionTUnit(string code, string abbr, string textId) {
            this.code = code;
            this.abbr = abbr;
            this.textId = textId;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger", AttributeName="code")]
        public string Code {
            get {
                return this.code;
            }
            set {
                if ((this.code != value)) {
                    this.code = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="abbr")]
        public string Abbr {
            get {
                return this.abbr;
            }
            set {
                if ((this.abbr != value)) {
                    this.abbr = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="textId")]
        public string TextId {
            get {
                return this.textId;
            }
            set {
                if ((this.textId != value)) {
                    this.textId = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="UserInterfaceT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="UserInterfaceT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class UserInterfaceT {
        
        private System.Collections.Generic.List<ProcessDataRefT> processDataRefCollection;
        
        private MenuCollectionT menuCollection;
        
        private MenuSetT observerRoleMenuSet;
        
        private MenuSetT maintenanceRoleMenuSet;
        
        private MenuSetT specialistRoleMenuSet;
        
        public UserInterfaceT() {
        }
        
        public UserInterfaceT(System.Collections.Generic.List<ProcessDataRefT> processDataRefCollection, MenuCollectionT menuCollection, MenuSetT observerRoleMenuSet, MenuSetT maintenanceRoleMenuSet, MenuSetT specialistRoleMenuSet) {
            this.processDataRefCollection = processDataRefCollection;
            this.menuCollection = menuCollection;
            this.observerRoleMenuSet = observerRoleMenuSet;
            this.maintenanceRoleMenuSet = maintenanceRoleMenuSet;
            this.specialistRoleMenuSet = specialistRoleMenuSet;
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(ElementName="ProcessDataRefCollection")]
        [System.Xml.Serialization.XmlArrayItemAttribute("ProcessDataRef", IsNullable=false)]
        public System.Collections.Generic.List<ProcessDataRefT> ProcessDataRefCollection {
            get {
                return this.processDataRefCollection;
            }
            set {
                if ((this.processDataRefCollection != value)) {
                    this.processDataRefCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="MenuCollection")]
        public MenuCollectionT MenuCollection {
            get {
                return this.menuCollection;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("MenuCollection");
                }
                if ((this.menuCollection != value)) {
                    this.menuCollection = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ObserverRoleMenuSet")]
        public MenuSetT ObserverRoleMenuSet {
            get {
                return this.observerRoleMenuSet;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ObserverRoleMenuSet");
                }
                if ((this.observerRoleMenuSet != value)) {
                    this.observerRoleMenuSet = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="MaintenanceRoleMenuSet")]
        public MenuSetT MaintenanceRoleMenuSet {
            get {
                return this.maintenanceRoleMenuSet;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("MaintenanceRoleMenuSet");
                }
                if ((this.maintenanceRoleMenuSet != value)) {
                    this.maintenanceRoleMenuSet = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="SpecialistRoleMenuSet")]
        public MenuSetT SpecialistRoleMenuSet {
            get {
                return this.specialistRoleMenuSet;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("SpecialistRoleMenuSet");
                }
                if ((this.specialistRoleMenuSet != value)) {
                    this.specialistRoleMenuSet = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="VariableCollectionT")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2010/10", ElementName="VariableCollectionT", IsNullable=true)]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class VariableCollectionT : CollectionT {
        
        private System.Collections.Generic.List<StdVariableRefT> stdVariableRef;
        
        private AbstractVariableT directParameterOverlay;
        
        private System.Collections.Generic.List<VariableCollectionTVariable> variable;
        
        public VariableCollectionT() {
        }
        
        public VariableCollectionT(System.Collections.Generic.List<StdVariableRefT> stdVariableRef, AbstractVariableT directParameterOverlay, System.Collections.Generic.List<VariableCollectionTVariable> variable) {
            this.stdVariableRef = stdVariableRef;
            this.directParameterOverlay = directParameterOverlay;
            this.variable = variable;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("StdVariableRef")]
        public System.Collections.Generic.List<StdVariableRefT> StdVariableRef {
            get {
                return this.stdVariableRef;
            }
            set {
                if ((this.stdVariableRef != value)) {
                    this.stdVariableRef = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DirectParameterOverlay")]
        public AbstractVariableT DirectParameterOverlay {
            get {
                return this.directParameterOverlay;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DirectParameterOverlay");
                }
                if ((this.directParameterOverlay != value)) {
                    this.directParameterOverlay = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Variable")]
        public System.Collections.Generic.List<VariableCollectionTVariable> Variable {
            get {
                return this.variable;
            }
            set {
                if ((this.variable != value)) {
                    this.variable = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="VariableCollectionTVariable")]
    [System.Serializable()]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class VariableCollectionTVariable : VariableT {
        
        private string defaultValue;
        
        public VariableCollectionTVariable() {
        }
        
        public VariableCollectionTVariable(string defaultValue) {
            this.defaultValue = defaultValue;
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
}
