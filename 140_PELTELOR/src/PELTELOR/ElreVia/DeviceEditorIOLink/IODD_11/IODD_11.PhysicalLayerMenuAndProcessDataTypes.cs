using System.Xml.Serialization;
using System;
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
	///<summary>
	///<para>Physical Layer</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("IOLinkPhysicalLayerT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkPhysicalLayerT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkPhysicalLayerT {
		private System.Collections.Generic.List<ConnectionT> connection;
		private IOLinkPhysicalLayerTBitrate bitrateField;
		private uint minCycleTime;
		private bool sioSupported;
		private byte mSequenceCapability;
		public IOLinkPhysicalLayerT() {}
		public IOLinkPhysicalLayerT(System.Collections.Generic.List<ConnectionT> connection, IOLinkPhysicalLayerTBitrate bitrate, uint minCycleTime, bool sioSupported, byte mSequenceCapability) {
			this.connection = connection;
			this.bitrateField = bitrate;
			this.minCycleTime = minCycleTime;
			this.sioSupported = sioSupported;
			this.mSequenceCapability = mSequenceCapability;
		}
		[System.Xml.Serialization.XmlElementAttribute("Connection")]
		public System.Collections.Generic.List<ConnectionT> Connection {
			get {
				return this.connection;
			}
			set {
				if (!object.ReferenceEquals(this.connection, value)) {
					this.connection = value;
				}
			}
		}
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="bitrate")]
		public IOLinkPhysicalLayerTBitrate Bitrate {
			get {
				return this.bitrateField;
			}
			set {
				if ((this.bitrateField.Equals(value) != true)) {
					this.bitrateField = value;
				}
			}
		}
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="minCycleTime")]
		public uint MinCycleTime {
			get {
				return this.minCycleTime;
			}
			set {
				if ((this.minCycleTime.Equals(value) != true)) {
					this.minCycleTime = value;
				}
			}
		}
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="sioSupported")]
		public bool SioSupported {
			get {
				return this.sioSupported;
			}
			set {
				if ((this.sioSupported.Equals(value) != true)) {
					this.sioSupported = value;
				}
			}
		}
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="mSequenceCapability")]
		public byte MSequenceCapability {
			get {
				return this.mSequenceCapability;
			}
			set {
				if ((this.mSequenceCapability.Equals(value) != true)) {
					this.mSequenceCapability = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Test vendor specific configurations</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("IOLinkTestConfig7T", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkTestConfig7T")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkTestConfig7T {
		private System.Collections.Generic.List<IOLinkTestEventT> eventTrigger;
		private ushort index;
		public IOLinkTestConfig7T() {}
		public IOLinkTestConfig7T(System.Collections.Generic.List<IOLinkTestEventT> eventTrigger, ushort index) {
			this.eventTrigger = eventTrigger;
			this.index = index;
		}
		[System.Xml.Serialization.XmlElementAttribute("EventTrigger")]
		public System.Collections.Generic.List<IOLinkTestEventT> EventTrigger {
			get {
				return this.eventTrigger;
			}
			set {
				if (!object.ReferenceEquals(this.eventTrigger, value)) {
					this.eventTrigger = value;
				}
			}
		}
		/// <summary>
		/// Addressed index
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="index")]
		public ushort Index {
			get {
				return this.index;
			}
			set {
				if ((this.index.Equals(value) != true)) {
					this.index = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Config</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("IOLinkTestConfigT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkTestConfigT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkTestConfigT {
		private ushort index;
		private string testValue;
		public IOLinkTestConfigT() {}
		public IOLinkTestConfigT(ushort index, string testValue) {
			this.index = index;
			this.testValue = testValue;
		}
		/// <summary>
		/// Addressed Index
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="index")]
		public ushort Index {
			get {
				return this.index;
			}
			set {
				if ((this.index.Equals(value) != true)) {
					this.index = value;
				}
			}
		}
		/// <summary>
		/// Test Value
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="testValue")]
		public string TestValue {
			get {
				return this.testValue;
			}
			set {
				if ((object.ReferenceEquals(this.testValue, value) != true)) {
					this.testValue = value;
				}
			}
		}
	}
	/// <summary>
	/// Link quality test command
	/// </summary>
	[System.Xml.Serialization.XmlRootAttribute("IOLinkTestEventT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkTestEventT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkTestEventT {
		private byte appearValue;
		private byte disappearValue;
		public IOLinkTestEventT() {}
		public IOLinkTestEventT(byte appearValue, byte disappearValue) {
			this.appearValue = appearValue;
			this.disappearValue = disappearValue;
		}
		/// <summary>
		/// Trigger Event Appear Value
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="appearValue")]
		public byte AppearValue {
			get {
				return this.appearValue;
			}
			set {
				if ((this.appearValue.Equals(value) != true)) {
					this.appearValue = value;
				}
			}
		}
		/// <summary>
		/// Trigger Event Disappear Value
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="disappearValue")]
		public byte DisappearValue {
			get {
				return this.disappearValue;
			}
			set {
				if ((this.disappearValue.Equals(value) != true)) {
					this.disappearValue = value;
				}
			}
		}
	}
	
	[System.Xml.Serialization.XmlRootAttribute("IOLinkTestT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkTestT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkTestT {
		private IOLinkTestConfigT config1;
		private IOLinkTestConfigT config2;
		private IOLinkTestConfigT config3;
		private IOLinkTestConfig7T config7;
		public IOLinkTestT() {}
		public IOLinkTestT(IOLinkTestConfigT config1, IOLinkTestConfigT config2, IOLinkTestConfigT config3, IOLinkTestConfig7T config7) {
			this.config1 = config1;
			this.config2 = config2;
			this.config3 = config3;
			this.config7 = config7;
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Config1")]
		public IOLinkTestConfigT Config1 {
			get {
				return this.config1;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("Config1");
				}
				if (!object.ReferenceEquals(this.config1, value)) {
					this.config1 = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Config2")]
		public IOLinkTestConfigT Config2 {
			get {
				return this.config2;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("Config2");
				}
				if (!object.ReferenceEquals(this.config2, value)) {
					this.config2 = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Config3")]
		public IOLinkTestConfigT Config3 {
			get {
				return this.config3;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("Config3");
				}
				if (!object.ReferenceEquals(this.config3, value)) {
					this.config3 = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="Config7")]
		public IOLinkTestConfig7T Config7 {
			get {
				return this.config7;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("Config7");
				}
				if (!object.ReferenceEquals(this.config7, value)) {
					this.config7 = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Transport layers of the various protocols</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("IOLinkTransportLayersT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="IOLinkTransportLayersT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class IOLinkTransportLayersT {
		private IOLinkPhysicalLayerT physicalLayer;
		public IOLinkTransportLayersT() {}
		public IOLinkTransportLayersT(IOLinkPhysicalLayerT physicalLayer) {
			this.physicalLayer = physicalLayer;
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="PhysicalLayer")]
		public IOLinkPhysicalLayerT PhysicalLayer {
			get {
				return this.physicalLayer;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("PhysicalLayer");
				}
				if (!object.ReferenceEquals(this.physicalLayer, value)) {
					this.physicalLayer = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Text vailble in a given language (mulitlanguage support)</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("LanguageT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(PrimaryLanguageT))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="LanguageT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class LanguageT {
		private TextDefinitionT[] items;
		private ItemsChoiceType[] itemsElementName;
		private string lang;
		public LanguageT() {}
		public LanguageT(TextDefinitionT[] items, ItemsChoiceType[] itemsElementName, string lang) {
			this.items = items;
			this.itemsElementName = itemsElementName;
			this.lang = lang;
		}
		[System.Xml.Serialization.XmlElementAttribute("Text", typeof(TextDefinitionT))]
		[System.Xml.Serialization.XmlElementAttribute("TextRedefine", typeof(TextDefinitionT))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
		public TextDefinitionT[] Items {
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
		[System.Xml.Serialization.XmlElementAttribute("ItemsElementName"), System.Xml.Serialization.XmlIgnoreAttribute()]
		public ItemsChoiceType[] ItemsElementName {
			get {
				return this.itemsElementName;
			}
			set {
				if ((object.ReferenceEquals(this.itemsElementName, value) != true)) {
					this.itemsElementName = value;
				}
			}
		}
		/// <summary>
		/// iso639-1 language code
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/XML/1998/namespace", AttributeName="lang")]
		public string Lang {
			get {
				return this.lang;
			}
			set {
				if ((object.ReferenceEquals(this.lang, value) != true)) {
					this.lang = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>M12 4pin Connector</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("M124ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="M12-4ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class M124ConnectionT : ConnectionT {
		public M124ConnectionT() {}
	}
	
	///<summary>
	///<para>M12 5pin Connector</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("M125ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(TypeName="M12-5ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class M125ConnectionT : ConnectionT {
		public M125ConnectionT() {}
	}
	
	///<summary>
	///<para>M5 3pin Connector</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("M5ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="M5ConnectionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class M5ConnectionT : ConnectionT {
		public M5ConnectionT() {}
	}
	
	///<summary>
	///<para>M8 4pin Connector</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("M8ConnectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="M8ConnectionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class M8ConnectionT : ConnectionT {
		public M8ConnectionT() {}
	}
	///<summary>
	///<para>Collection of menus, members of this collection are e.g.:
	///ISDU menu collection, Process Data menu collection or Datastorage menu
	///collection.</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("MenuCollectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="MenuCollectionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MenuCollectionT : CollectionT {
		private System.Collections.Generic.List<MenuT> menu;
		public MenuCollectionT() {}
		public MenuCollectionT(System.Collections.Generic.List<MenuT> menu) {
			this.menu = menu;
		}
		[System.Xml.Serialization.XmlElementAttribute("Menu")]
		public System.Collections.Generic.List<MenuT> Menu {
			get {
				return this.menu;
			}
			set {
				if (!object.ReferenceEquals(this.menu, value)) {
					this.menu = value;
				}
			}
		}
	}
	///<summary>
	///<para>Container for the four standard menus defined for each device.</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("MenuSetT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="MenuSetT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MenuSetT {
		private UIMenuRefSimpleT identificationMenu;
		private UIMenuRefSimpleT parameterMenu;
		private UIMenuRefSimpleT observationMenu;
		private UIMenuRefSimpleT diagnosisMenu;
		public MenuSetT() {}
		public MenuSetT(UIMenuRefSimpleT identificationMenu, UIMenuRefSimpleT parameterMenu, UIMenuRefSimpleT observationMenu, UIMenuRefSimpleT diagnosisMenu) {
			this.identificationMenu = identificationMenu;
			this.parameterMenu = parameterMenu;
			this.observationMenu = observationMenu;
			this.diagnosisMenu = diagnosisMenu;
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="IdentificationMenu")]
		public UIMenuRefSimpleT IdentificationMenu {
			get {
				return this.identificationMenu;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("IdentificationMenu");
				}
				if (!object.ReferenceEquals(this.identificationMenu, value)) {
					this.identificationMenu = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="ParameterMenu")]
		public UIMenuRefSimpleT ParameterMenu {
			get {
				return this.parameterMenu;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("ParameterMenu");
				}
				if (!object.ReferenceEquals(this.parameterMenu, value)) {
					this.parameterMenu = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="ObservationMenu")]
		public UIMenuRefSimpleT ObservationMenu {
			get {
				return this.observationMenu;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("ObservationMenu");
				}
				if (!object.ReferenceEquals(this.observationMenu, value)) {
					this.observationMenu = value;
				}
			}
		}
		[System.Xml.Serialization.XmlElementAttribute(ElementName="DiagnosisMenu")]
		public UIMenuRefSimpleT DiagnosisMenu {
			get {
				return this.diagnosisMenu;
			}
			set {
				if ((value == null)) {
					throw new System.ArgumentNullException("DiagnosisMenu");
				}
				if (!object.ReferenceEquals(this.diagnosisMenu, value)) {
					this.diagnosisMenu = value;
				}
			}
		}
	}
	///<summary>
	///<para>A physical separating position or point which limits a part of a
	///extent and is closed separately (e.g. a sheet of paper).</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("MenuT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="MenuT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MenuT {
		private TextRefT name;
		private object[] items;
		private string id;
		public MenuT() {}
		public MenuT(TextRefT name, object[] items, string id) {
			this.name = name;
			this.items = items;
			this.id = id;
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
		[System.Xml.Serialization.XmlElementAttribute("RecordItemRef", typeof(UIRecordItemRefT))]
		[System.Xml.Serialization.XmlElementAttribute("MenuRef", typeof(UIMenuRefT))]
		[System.Xml.Serialization.XmlElementAttribute("VariableRef", typeof(UIVariableRefT))]
		public object[] Items {
			get {
				return this.items;
			}
			set {
				if ((object.ReferenceEquals(this.items, value) != true)) {
					this.items = value;
				}
			}
		}
		/// <summary>
		/// ID which is used in the MenuCollection (e.g. in MenuReference elements)
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="id")]
		public string Id {
			get {
				return this.id;
			}
			set {
				if ((object.ReferenceEquals(this.id, value) != true)) {
					this.id = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Octet String type defines the representation of
	///values consisting of an undifferentiated sequence of
	///octets.</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("OctetStringT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="OctetStringT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class OctetStringT : SimpleDatatypeT {
		private byte fixedLengthField;
		public OctetStringT() {}
		public OctetStringT(byte fixedLength) {
			this.fixedLengthField = fixedLength;
		}
		/// <summary>
		/// Length of an unspecified Variable
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="fixedLength")]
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
	}
	
	///<summary>
	///<para>Other Connector</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("OtherConnectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="OtherConnectionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class OtherConnectionT : ConnectionT {
		public OtherConnectionT() {}
	}
	///<summary>
	///<para>Text in a certain language which should be used by default (except
	///the language of the ISDU)</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("PrimaryLanguageT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="PrimaryLanguageT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class PrimaryLanguageT : LanguageT {
		public PrimaryLanguageT() {}
	}
	
	///<summary>
	///<para>Collection of Process Data items</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataCollectionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataCollectionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ProcessDataCollectionT : CollectionT {
		private System.Collections.Generic.List<ProcessDataT> processData;
		public ProcessDataCollectionT() {}
		public ProcessDataCollectionT(System.Collections.Generic.List<ProcessDataT> processData) {
			this.processData = processData;
		}
		[System.Xml.Serialization.XmlElementAttribute("ProcessData")]
		public System.Collections.Generic.List<ProcessDataT> ProcessData {
			get {
				return this.processData;
			}
			set {
				if (!object.ReferenceEquals(this.processData, value)) {
					this.processData = value;
				}
			}
		}
	}
	///<summary>
	///<para>Attributes valid for each process data</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataInfoT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataInfoT")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataRecordItemInfoT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIDataItemRefT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIRecordItemRefT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(UIVariableRefT))]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ProcessDataInfoT {
		private decimal gradient;
		private bool gradientSpecified;
		private decimal offset;
		private bool offsetSpecified;
		private string unitCode;
		private string displayFormat;
		public ProcessDataInfoT() {}
		public ProcessDataInfoT(decimal gradient, bool gradientSpecified, decimal offset, bool offsetSpecified, string unitCode, string displayFormat) {
			this.gradient = gradient;
			this.gradientSpecified = gradientSpecified;
			this.offset = offset;
			this.offsetSpecified = offsetSpecified;
			this.unitCode = unitCode;
			this.displayFormat = displayFormat;
		}
		/// <summary>
		/// Gradient of linear transformation
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="gradient")]
		public decimal Gradient {
			get {
				return this.gradient;
			}
			set {
				if ((this.gradient.Equals(value) != true)) {
					this.gradient = value;
					// Set the 'Specified' flag
					if (!this.GradientSpecified){
						this.GradientSpecified = true;
					}
				}
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool GradientSpecified {
			get {
				return this.gradientSpecified;
			}
			set {
				if ((this.gradientSpecified.Equals(value) != true)) {
					this.gradientSpecified = value;
				}
			}
		}
		/// <summary>
		/// Offset of linear transformation
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="offset")]
		public decimal Offset {
			get {
				return this.offset;
			}
			set {
				if ((this.offset.Equals(value) != true)) {
					this.offset = value;
					// Set the 'Specified' flag
					if (!this.OffsetSpecified){
						this.OffsetSpecified = true;
					}
				}
			}
		}
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool OffsetSpecified {
			get {
				return this.offsetSpecified;
			}
			set {
				if ((this.offsetSpecified.Equals(value) != true)) {
					this.offsetSpecified = value;
				}
			}
		}
		/// <summary>
		/// Reference to a Unit (unitCode reference), the 'unitCode' has to be defined inside the Device element of the DeviceIdentityT container!
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="positiveInteger", AttributeName="unitCode")]
		public string UnitCode {
			get {
				return this.unitCode;
			}
			set {
				if ((object.ReferenceEquals(this.unitCode, value) != true)) {
					this.unitCode = value;
				}
			}
		}
		/// <summary>
		/// c.f. IODD Documentation for Format
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="displayFormat")]
		public string DisplayFormat {
			get {
				return this.displayFormat;
			}
			set {
				if ((object.ReferenceEquals(this.displayFormat, value) != true)) {
					this.displayFormat = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Union of Process Data items which are not present at the
	///same time</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataUnionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataUnionT")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataInUnionT))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ProcessDataOutUnionT))]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public abstract class ProcessDataUnionT : DatatypeT {
		public ProcessDataUnionT() {}
	}
	
	///<summary>
	///<para>Union of Process Data items which are not present at the
	///same time</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataInUnionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataInUnionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class ProcessDataInUnionT : ProcessDataUnionT {
		public ProcessDataInUnionT() {}
	}
	///<summary>
	///<para>Single process data item, direction is controlled by it's
	///embedding context</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataItemT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataItemT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ProcessDataItemT : DataItemT {
		private TextRefT name;
		private ushort bitLength;
		public ProcessDataItemT() {}
		public ProcessDataItemT(TextRefT name, ushort bitLength) {
			this.name = name;
			this.bitLength = bitLength;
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
		/// <summary>
		/// count of bits in value
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute(AttributeName="bitLength")]
		public ushort BitLength {
			get {
				return this.bitLength;
			}
			set {
				if ((this.bitLength.Equals(value) != true)) {
					this.bitLength = value;
				}
			}
		}
	}
	
	///<summary>
	///<para>Union of Process Data items which are not present at the
	///same time</para>
	///</summary>
	[System.Xml.Serialization.XmlRootAttribute("ProcessDataOutUnionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=true)]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProcessDataOutUnionT")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public class ProcessDataOutUnionT : ProcessDataUnionT {
		public ProcessDataOutUnionT() {}
	}
}
