namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "StdVariableRefTStdRecordItemRef")]
	public class StdVariableRefTStdRecordItemRef : StdRecordItemRefT {
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "StringT")]
	[System.Xml.Serialization.XmlRootAttribute("StringT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class StringT : SimpleDatatypeT {
		
		private byte fixedLengthField;
		
		private CharacterEncodingT encodingField;
		
		public StringT() {
		}
		
		public StringT(
					byte fixedLength, 
					CharacterEncodingT encoding) {
			this.fixedLengthField = fixedLength;
			this.encodingField = encoding;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("fixedLength")]
		public byte FixedLength {
			get {
				return this.fixedLengthField;
			}
			set {
				if ((this.fixedLengthField.Equals(value) != true)) {
					this.fixedLengthField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("encoding")]
		public CharacterEncodingT Encoding {
			get {
				return this.encodingField;
			}
			set {
				if ((this.encodingField.Equals(value) != true)) {
					this.encodingField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "TextDefinitionT")]
	[System.Xml.Serialization.XmlRootAttribute("TextDefinitionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class TextDefinitionT {
		
		private string idField;
		
		private string valueField;
		
		public TextDefinitionT() {
		}
		
		public TextDefinitionT(
					string id, 
					string value) {
			this.idField = id;
			this.valueField = value;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="id")]
		public string Id {
			get {
				return this.idField;
			}
			set {
				if ((this.idField != value)) {
					this.idField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("value")]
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

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "TextRefT")]
	[System.Xml.Serialization.XmlRootAttribute("TextRefT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class TextRefT {
		
		private string textIdField;
		
		public TextRefT() {
		}
		
		public TextRefT(string textId) {
			this.textIdField = textId;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="textId")]
		public string TextId {
			get {
				return this.textIdField;
			}
			set {
				if ((this.textIdField != value)) {
					this.textIdField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "TimeSpanT")]
	[System.Xml.Serialization.XmlRootAttribute("TimeSpanT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	public class TimeSpanT : SimpleDatatypeT {
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "TimeT")]
	[System.Xml.Serialization.XmlRootAttribute("TimeT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	public class TimeT : SimpleDatatypeT {
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIRecordItemRefT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIVariableRefT))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIDataItemRefT")]
	[System.Xml.Serialization.XmlRootAttribute("UIDataItemRefT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public abstract class UIDataItemRefT {
		
		private string variableIdField;
		
		private decimal gradientField;
		
		private bool gradientSpecifiedField;
		
		private decimal offsetField;
		
		private bool offsetSpecifiedField;
		
		private string unitCodeField;
		
		private AccessRightsT accessRightRestrictionField;
		
		private bool accessRightRestrictionSpecifiedField;
		
		private UIDataItemRefTDisplayFormat displayFormatField;
		
		private bool displayFormatSpecifiedField;
		
		private string buttonValueField;
		
		public UIDataItemRefT() {
		}
		
		public UIDataItemRefT(
					string variableId, 
					decimal gradient, 
					bool gradientSpecified, 
					decimal offset, 
					bool offsetSpecified, 
					string unitCode, 
					AccessRightsT accessRightRestriction, 
					bool accessRightRestrictionSpecified, 
					UIDataItemRefTDisplayFormat displayFormat, 
					bool displayFormatSpecified, 
					string buttonValue) {
			this.variableIdField = variableId;
			this.gradientField = gradient;
			this.gradientSpecifiedField = gradientSpecified;
			this.offsetField = offset;
			this.offsetSpecifiedField = offsetSpecified;
			this.unitCodeField = unitCode;
			this.accessRightRestrictionField = accessRightRestriction;
			this.accessRightRestrictionSpecifiedField = accessRightRestrictionSpecified;
			this.displayFormatField = displayFormat;
			this.displayFormatSpecifiedField = displayFormatSpecified;
			this.buttonValueField = buttonValue;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="variableId")]
		public string VariableId {
			get {
				return this.variableIdField;
			}
			set {
				if ((this.variableIdField != value)) {
					this.variableIdField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("gradient")]
		public decimal Gradient {
			get {
				return this.gradientField;
			}
			set {
				if ((this.gradientField.Equals(value) != true)) {
					this.gradientField = value;
					this.gradientSpecifiedField = true;
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool GradientSpecified {
			get {
				return this.gradientSpecifiedField;
			}
			set {
				if ((this.gradientSpecifiedField.Equals(value) != true)) {
					this.gradientSpecifiedField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("offset")]
		public decimal Offset {
			get {
				return this.offsetField;
			}
			set {
				if ((this.offsetField.Equals(value) != true)) {
					this.offsetField = value;
					this.offsetSpecifiedField = true;
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool OffsetSpecified {
			get {
				return this.offsetSpecifiedField;
			}
			set {
				if ((this.offsetSpecifiedField.Equals(value) != true)) {
					this.offsetSpecifiedField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger", AttributeName="unitCode")]
		public string UnitCode {
			get {
				return this.unitCodeField;
			}
			set {
				if ((this.unitCodeField != value)) {
					this.unitCodeField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("accessRightRestriction")]
		public AccessRightsT AccessRightRestriction {
			get {
				return this.accessRightRestrictionField;
			}
			set {
				if ((this.accessRightRestrictionField.Equals(value) != true)) {
					this.accessRightRestrictionField = value;
					this.accessRightRestrictionSpecifiedField = true;
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool AccessRightRestrictionSpecified {
			get {
				return this.accessRightRestrictionSpecifiedField;
			}
			set {
				if ((this.accessRightRestrictionSpecifiedField.Equals(value) != true)) {
					this.accessRightRestrictionSpecifiedField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("displayFormat")]
		public UIDataItemRefTDisplayFormat DisplayFormat {
			get {
				return this.displayFormatField;
			}
			set {
				if ((this.displayFormatField.Equals(value) != true)) {
					this.displayFormatField = value;
					this.displayFormatSpecifiedField = true;
				}
			}
		}
		
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool DisplayFormatSpecified {
			get {
				return this.displayFormatSpecifiedField;
			}
			set {
				if ((this.displayFormatSpecifiedField.Equals(value) != true)) {
					this.displayFormatSpecifiedField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString", AttributeName="buttonValue")]
		public string ButtonValue {
			get {
				return this.buttonValueField;
			}
			set {
				if ((this.buttonValueField != value)) {
					this.buttonValueField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIMenuRefT))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIMenuRefSimpleT")]
	[System.Xml.Serialization.XmlRootAttribute("UIMenuRefSimpleT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIMenuRefSimpleT {
		
		private string menuIdField;
		
		public UIMenuRefSimpleT() {
		}
		
		public UIMenuRefSimpleT(string menuId) {
			this.menuIdField = menuId;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="menuId")]
		public string MenuId {
			get {
				return this.menuIdField;
			}
			set {
				if ((this.menuIdField != value)) {
					this.menuIdField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIMenuRefT")]
	[System.Xml.Serialization.XmlRootAttribute("UIMenuRefT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIMenuRefT : UIMenuRefSimpleT {
		
		private ConditionT conditionField;
		
		public UIMenuRefT() {
		}
		
		public UIMenuRefT(ConditionT condition) {
			this.conditionField = condition;
		}
		
		[System.Xml.Serialization.XmlElementAttribute("Condition")]
		public ConditionT Condition {
			get {
				return this.conditionField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("Condition");
				if ((ReferenceEquals(this.conditionField, value) != true)) {
					this.conditionField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIntegerT")]
	[System.Xml.Serialization.XmlRootAttribute("UIntegerT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIntegerT : NumberT {
		
		private System.Collections.Generic.List<AbstractValueT> itemsField;
		
		private ushort bitLengthField;
		
		public UIntegerT() {
		}
		
		public UIntegerT(
					System.Collections.Generic.List<AbstractValueT> items, 
					ushort bitLength) {
			this.itemsField = items;
			this.bitLengthField = bitLength;
		}
		
		[System.Xml.Serialization.XmlElementAttribute("SingleValue", typeof(UIntegerValueT))]
		[System.Xml.Serialization.XmlElementAttribute("ValueRange", typeof(UIntegerValueRangeT))]
		public System.Collections.Generic.List<AbstractValueT> Items {
			get {
				return this.itemsField;
			}
			set {
				if ((ReferenceEquals(this.itemsField, value) != true)) {
					this.itemsField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("bitLength")]
		public ushort BitLength {
			get {
				return this.bitLengthField;
			}
			set {
				if ((this.bitLengthField.Equals(value) != true)) {
					this.bitLengthField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIntegerValueRangeT")]
	[System.Xml.Serialization.XmlRootAttribute("UIntegerValueRangeT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIntegerValueRangeT : ValueRangeT {
		
		private ulong lowerValueField;
		
		private ulong upperValueField;
		
		public UIntegerValueRangeT() {
		}
		
		public UIntegerValueRangeT(
					ulong lowerValue, 
					ulong upperValue) {
			this.lowerValueField = lowerValue;
			this.upperValueField = upperValue;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("lowerValue")]
		public ulong LowerValue {
			get {
				return this.lowerValueField;
			}
			set {
				if ((this.lowerValueField.Equals(value) != true)) {
					this.lowerValueField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("upperValue")]
		public ulong UpperValue {
			get {
				return this.upperValueField;
			}
			set {
				if ((this.upperValueField.Equals(value) != true)) {
					this.upperValueField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIntegerValueT")]
	[System.Xml.Serialization.XmlRootAttribute("UIntegerValueT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIntegerValueT : SingleValueT {
		
		private ulong valueField;
		
		public UIntegerValueT() {
		}
		
		public UIntegerValueT(ulong value) {
			this.valueField = value;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("value")]
		public ulong Value {
			get {
				return this.valueField;
			}
			set {
				if ((this.valueField.Equals(value) != true)) {
					this.valueField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIRecordItemRefT")]
	[System.Xml.Serialization.XmlRootAttribute("UIRecordItemRefT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UIRecordItemRefT : UIDataItemRefT {
		
		private byte subindexField;
		
		public UIRecordItemRefT() {
		}
		
		public UIRecordItemRefT(byte subindex) {
			this.subindexField = subindex;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute("subindex")]
		public byte Subindex {
			get {
				return this.subindexField;
			}
			set {
				if ((this.subindexField.Equals(value) != true)) {
					this.subindexField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UIVariableRefT")]
	[System.Xml.Serialization.XmlRootAttribute("UIVariableRefT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	public class UIVariableRefT : UIDataItemRefT {
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UnitCollectionT")]
	[System.Xml.Serialization.XmlRootAttribute("UnitCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UnitCollectionT : CollectionT {
		
		private System.Collections.Generic.List<UnitCollectionTUnit> unitField;
		
		public UnitCollectionT() {
		}
		
		public UnitCollectionT(System.Collections.Generic.List<UnitCollectionTUnit> unit) {
			this.unitField = unit;
		}
		
		[System.Xml.Serialization.XmlElementAttribute("Unit")]
		public System.Collections.Generic.List<UnitCollectionTUnit> Unit {
			get {
				return this.unitField;
			}
			set {
				if ((ReferenceEquals(this.unitField, value) != true)) {
					this.unitField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UnitCollectionTUnit")]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UnitCollectionTUnit {
		
		private string codeField;
		
		private string abbrField;
		
		private string textIdField;
		
		public UnitCollectionTUnit() {
		}
		
		public UnitCollectionTUnit(
					string code, 
					string abbr, 
					string textId) {
			this.codeField = code;
			this.abbrField = abbr;
			this.textIdField = textId;
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger", AttributeName="code")]
		public string Code {
			get {
				return this.codeField;
			}
			set {
				if ((this.codeField != value)) {
					this.codeField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="abbr")]
		public string Abbr {
			get {
				return this.abbrField;
			}
			set {
				if ((this.abbrField != value)) {
					this.abbrField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="token", AttributeName="textId")]
		public string TextId {
			get {
				return this.textIdField;
			}
			set {
				if ((this.textIdField != value)) {
					this.textIdField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "UserInterfaceT")]
	[System.Xml.Serialization.XmlRootAttribute("UserInterfaceT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class UserInterfaceT {
		
		private MenuCollectionT menuCollectionField;
		
		private MenuSetT observerRoleMenuSetField;
		
		private MenuSetT maintenanceRoleMenuSetField;
		
		private MenuSetT specialistRoleMenuSetField;
		
		public UserInterfaceT() {
		}
		
		public UserInterfaceT(
					MenuCollectionT menuCollection, 
					MenuSetT observerRoleMenuSet, 
					MenuSetT maintenanceRoleMenuSet, 
					MenuSetT specialistRoleMenuSet) {
			this.menuCollectionField = menuCollection;
			this.observerRoleMenuSetField = observerRoleMenuSet;
			this.maintenanceRoleMenuSetField = maintenanceRoleMenuSet;
			this.specialistRoleMenuSetField = specialistRoleMenuSet;
		}
		
		[System.Xml.Serialization.XmlElementAttribute("MenuCollection")]
		public MenuCollectionT MenuCollection {
			get {
				return this.menuCollectionField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("MenuCollection");
				if ((ReferenceEquals(this.menuCollectionField, value) != true)) {
					this.menuCollectionField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("ObserverRoleMenuSet")]
		public MenuSetT ObserverRoleMenuSet {
			get {
				return this.observerRoleMenuSetField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("ObserverRoleMenuSet");
				if ((ReferenceEquals(this.observerRoleMenuSetField, value) != true)) {
					this.observerRoleMenuSetField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("MaintenanceRoleMenuSet")]
		public MenuSetT MaintenanceRoleMenuSet {
			get {
				return this.maintenanceRoleMenuSetField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("MaintenanceRoleMenuSet");
				if ((ReferenceEquals(this.maintenanceRoleMenuSetField, value) != true)) {
					this.maintenanceRoleMenuSetField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("SpecialistRoleMenuSet")]
		public MenuSetT SpecialistRoleMenuSet {
			get {
				return this.specialistRoleMenuSetField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("SpecialistRoleMenuSet");
				if ((ReferenceEquals(this.specialistRoleMenuSetField, value) != true)) {
					this.specialistRoleMenuSetField = value;
				}
			}
		}
	}

	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName = "VariableCollectionT")]
	[System.Xml.Serialization.XmlRootAttribute("VariableCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
	[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class VariableCollectionT : CollectionT {
		
		private System.Collections.Generic.List<StdVariableRefT> stdVariableRefField;
		
		private AbstractVariableT stdDirectParameterRefField;
		
		private System.Collections.Generic.List<VariableT> variableField;
		
		public VariableCollectionT() {
		}
		
		public VariableCollectionT(
					System.Collections.Generic.List<StdVariableRefT> stdVariableRef, 
					AbstractVariableT stdDirectParameterRef, 
					System.Collections.Generic.List<VariableT> variable) {
			this.stdVariableRefField = stdVariableRef;
			this.stdDirectParameterRefField = stdDirectParameterRef;
			this.variableField = variable;
		}
		
		[System.Xml.Serialization.XmlElementAttribute("StdVariableRef")]
		public System.Collections.Generic.List<StdVariableRefT> StdVariableRef {
			get {
				return this.stdVariableRefField;
			}
			set {
				if ((ReferenceEquals(this.stdVariableRefField, value) != true)) {
					this.stdVariableRefField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("StdDirectParameterRef")]
		public AbstractVariableT StdDirectParameterRef {
			get {
				return this.stdDirectParameterRefField;
			}
			set {
				if (value == null) throw new System.ArgumentNullException("StdDirectParameterRef");
				if ((ReferenceEquals(this.stdDirectParameterRefField, value) != true)) {
					this.stdDirectParameterRefField = value;
				}
			}
		}
		
		[System.Xml.Serialization.XmlElementAttribute("Variable")]
		public System.Collections.Generic.List<VariableT> Variable {
			get {
				return this.variableField;
			}
			set {
				if ((ReferenceEquals(this.variableField, value) != true)) {
					this.variableField = value;
				}
			}
		}
	}
}
