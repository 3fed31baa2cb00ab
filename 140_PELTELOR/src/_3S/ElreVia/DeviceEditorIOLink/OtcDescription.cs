using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


namespace PELTELOR.ElreVia.DeviceEditorIOLink {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DeviceDescription")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", IsNullable=false, ElementName="DeviceDescription")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescription {
        
        private DeviceDescriptionTypes types;

        private DeviceDescriptionParameterFilterFlags parameterFilterFlags;


		private List<DeviceDescriptionStrings> strings;

        private DeviceDescriptionFiles files;
        
        private DeviceDescriptionDevice device;

		private List<DeviceDescriptionModule> modules;
        
        public DeviceDescription() {
        }
        
		public DeviceDescription(
			DeviceDescriptionTypes types,
			DeviceDescriptionParameterFilterFlags parameterFilterFlags,
			List<DeviceDescriptionStrings> strings,
			DeviceDescriptionFiles files,
			DeviceDescriptionDevice device,
			List<DeviceDescriptionModule> modules)
		{
            this.types = types;
            this.parameterFilterFlags = parameterFilterFlags;
            this.strings = strings;
            this.files = files;
            this.device = device;
            this.modules = modules;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="Types")]
        public DeviceDescriptionTypes Types {
            get {
                return this.types;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Types");
                }
                if ((this.types != value)) {
                    this.types = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="ParameterFilterFlags")]
        public DeviceDescriptionParameterFilterFlags ParameterFilterFlags {
            get {
                return this.parameterFilterFlags;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ParameterFilterFlags");
                }
                if ((this.parameterFilterFlags != value)) {
                    this.parameterFilterFlags = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Strings", Order=2)]
		public List<DeviceDescriptionStrings> Strings
		{
			get {
                return this.strings;
            }
            set {
                if ((this.strings != value)) {
                    this.strings = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3, ElementName="Files")]
        public DeviceDescriptionFiles Files {
            get {
                return this.files;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Files");
                }
                if ((this.files != value)) {
                    this.files = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, ElementName="Device")]
        public DeviceDescriptionDevice Device {
            get {
                return this.device;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Device");
                }
                if ((this.device != value)) {
                    this.device = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Module", IsNullable=false)]
        [System.Xml.Serialization.XmlArrayAttribute(Order=5, ElementName="Modules")]
		public List<DeviceDescriptionModule> Modules
		{
			get {
                return this.modules;
            }
            set {
                if ((this.modules != value)) {
                    this.modules = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DeviceDescriptionTypes")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DeviceDescriptionTypes {
        
        private object[] items;
        
        private ItemsChoiceType[] itemsElementName;
        
        private string namespaceField;
        
        public DeviceDescriptionTypes() {
        }
        
        public DeviceDescriptionTypes(object[] items, ItemsChoiceType[] itemsElementName, string @namespace) {
            this.items = items;
            this.itemsElementName = itemsElementName;
            this.namespaceField = @namespace;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ArrayType", typeof(ArraydefType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("BitfieldType", typeof(BitfielddefType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("EnumType", typeof(EnumdefType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("RangeType", typeof(RangedefType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("StructType", typeof(StructdefType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("UnionType", typeof(StructdefType), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.items;
            }
            set {
                if ((this.items != value)) {
                    this.items = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName", Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName {
            get {
                return this.itemsElementName;
            }
            set {
                if ((this.itemsElementName != value)) {
                    this.itemsElementName = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="namespace", DataType="NCName")]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="DimensionType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", IsNullable=true, ElementName="DimensionType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class DimensionType {
        
        private int lowerBorder;
        
        private int upperBorder;
        
        public DimensionType() {
        }
        
        public DimensionType(int lowerBorder, int upperBorder) {
            this.lowerBorder = lowerBorder;
            this.upperBorder = upperBorder;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="LowerBorder")]
        public int LowerBorder {
            get {
                return this.lowerBorder;
            }
            set {
                if ((this.lowerBorder != value)) {
                    this.lowerBorder = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="UpperBorder")]
        public int UpperBorder {
            get {
                return this.upperBorder;
            }
            set {
                if ((this.upperBorder != value)) {
                    this.upperBorder = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="ArraydefTypeFirstDimension")]
    public class ArraydefTypeFirstDimension : DimensionType {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="ArraydefType")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd"
												, IsNullable=true, ElementName="ArraydefType")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ArraydefType {
        
        private ArraydefTypeFirstDimension firstDimension;
        
        private DimensionType secondDimension;
        
        private DimensionType thirdDimension;

		private List<System.Xml.XmlElement> any;


		private string basetype;
        
        private string name;
        
        public ArraydefType() {
        }
        
		public ArraydefType(
			ArraydefTypeFirstDimension firstDimension,
			DimensionType secondDimension,
			DimensionType thirdDimension,
			List<System.Xml.XmlElement> any,
			string basetype,
			string name) {
            this.firstDimension = firstDimension;
            this.secondDimension = secondDimension;
            this.thirdDimension = thirdDimension;
            this.any = any;
            this.basetype = basetype;
            this.name = name;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="FirstDimension")]
        public ArraydefTypeFirstDimension FirstDimension {
            get {
                return this.firstDimension;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("FirstDimension");
                }
                if ((this.firstDimension != value)) {
                    this.firstDimension = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="SecondDimension")]
        public DimensionType SecondDimension {
            get {
                return this.secondDimension;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("SecondDimension");
                }
                if ((this.secondDimension != value)) {
                    this.secondDimension = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2, ElementName="ThirdDimension")]
        public DimensionType ThirdDimension {
            get {
                return this.thirdDimension;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ThirdDimension");
                }
                if ((this.thirdDimension != value)) {
                    this.thirdDimension = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=3)]
		public List<System.Xml.XmlElement> Any
		{
            get {
                return this.any;
            }
            set {
                if ((this.any != value)) {
                    this.any = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="basetype", DataType="NMTOKEN")]
        public string Basetype {
            get {
                return this.basetype;
            }
            set {
                if ((this.basetype != value)) {
                    this.basetype = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="name", DataType="NCName")]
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
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="ChildObjectType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", IsNullable=true, ElementName="ChildObjectType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ChildObjectType {
        
        private string objectGuid;
        
        private string objectName;

		private List<ChildObjectType> childObject;
        
        private bool required;
        
        public ChildObjectType() {
			required = false;
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, ElementName="ObjectGuid")]
        public string ObjectGuid {
            get {
                return this.objectGuid;
            }
            set {
                if ((this.objectGuid != value)) {
                    this.objectGuid = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, ElementName="ObjectName")]
        public string ObjectName {
            get {
                return this.objectName;
            }
            set {
                if ((this.objectName != value)) {
                    this.objectName = value;
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ChildObject", Order=2)]
		public List<ChildObjectType> ChildObject
		{
			get {
                return this.childObject;
            }
            set {
                if ((this.childObject != value)) {
                    this.childObject = value;
                }
            }
        }
        
		[System.ComponentModel.DefaultValueAttribute(false)]
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="required")]
		public bool Required {
            get {
                return this.required;
            }
            set {
                if ((this.required != value)) {
                    this.required = value;
                }
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName="ConnectorGroupType")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", IsNullable=true, ElementName="ConnectorGroupType")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ConnectorGroupType {
        
        private ConnectorType[] items;
        
        public ConnectorGroupType() {
        }
        
        public ConnectorGroupType(ConnectorType[] items) {
            this.items = items;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Connector", Order=0)]
        public ConnectorType[] Items {
            get {
                return this.items;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Items");
                }
                if ((this.items != value)) {
                    this.items = value;
                }
            }
        }
    }
}
