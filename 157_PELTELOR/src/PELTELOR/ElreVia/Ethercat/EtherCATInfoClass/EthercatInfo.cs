namespace PELTELOR.ElreVia.Ethercat.EtherCATInfoClass
{
	using System.Xml.Serialization;
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public partial class EtherCATInfo {
		
		private string[] infoReferenceField;
		
		private EtherCATInfoVendor vendorField;
		
		private EtherCATInfoDescriptions descriptionsField;
		
		private string versionField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("InfoReference")]
		public string[] InfoReference {
			get {
				return this.infoReferenceField;
			}
			set {
				this.infoReferenceField = value;
			}
		}
		
		/// <remarks/>
		public EtherCATInfoVendor Vendor {
			get {
				return this.vendorField;
			}
			set {
				this.vendorField = value;
			}
		}
		
		/// <remarks/>
		public EtherCATInfoDescriptions Descriptions {
			get {
				return this.descriptionsField;
			}
			set {
				this.descriptionsField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class VendorType {
		
		private string idField;
		
		private NameType[] nameField;
		
		private NameType[] commentField;
		
		private NameType[] uRLField;
		
		private string descriptionURLField;
		
		private object itemField;
		
		private ItemChoiceType itemElementNameField;
		
		private VendorSpecificType vendorSpecificField;

		private string uniqueNameField;
		
		/// <remarks/>
		public string Id {
			get {
				return this.idField;
			}
			set {
				this.idField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Name")]
		public NameType[] Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Comment")]
		public NameType[] Comment {
			get {
				return this.commentField;
			}
			set {
				this.commentField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("URL")]
		public NameType[] URL {
			get {
				return this.uRLField;
			}
			set {
				this.uRLField = value;
			}
		}
		
		/// <remarks/>
		public string DescriptionURL {
			get {
				return this.descriptionURLField;
			}
			set {
				this.descriptionURLField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
		[System.Xml.Serialization.XmlElementAttribute("Image16x14", typeof(string))]
		[System.Xml.Serialization.XmlElementAttribute("ImageFile16x14", typeof(string))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
		public object Item {
			get {
				return this.itemField;
			}
			set {
				this.itemField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public ItemChoiceType ItemElementName {
			get {
				return this.itemElementNameField;
			}
			set {
				this.itemElementNameField = value;
			}
		}
		
		/// <remarks/>
		public VendorSpecificType VendorSpecific {
			get {
				return this.vendorSpecificField;
			}
			set {
				this.vendorSpecificField = value;
			}
		}

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UniqueName
        {
            get
            {
                return this.uniqueNameField;
            }
            set
            {
                this.uniqueNameField = value;
            }
        }
    }
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class EtherCATInfoVendor : VendorType {
		
		private int fileVersionField;

		private bool fileVersionFieldSpecified;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int FileVersion {
			get {
				return this.fileVersionField;
			}
			set {
				this.fileVersionField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool FileVersionSpecified {
			get {
				return this.fileVersionFieldSpecified;
			}
			set {
				this.fileVersionFieldSpecified = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class NameType {
		
		private string lcIdField;
		
		private string valueField;
		
		public NameType() {
			this.lcIdField = "1033";
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="integer")]
		[System.ComponentModel.DefaultValueAttribute("1033")]
		public string LcId {
			get {
				return this.lcIdField;
			}
			set {
				this.lcIdField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value {
			get {
				return this.valueField;
			}
			set {
				this.valueField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class ModuleType {
		
		private ModuleTypeType typeField;
		
		private NameType[] nameField;
		
		private PdoType[] rxPdoField;
		
		private PdoType[] txPdoField;
		
		private PdoType[] safetyParaMappingField;
		
		private ModuleTypeMailbox mailboxField;
		
		private ProfileType profileField;
		
		private string dcOpModeNameField;
		
		private object itemField;
		
		private ItemChoiceType6 itemElementNameField;
		
		private VendorSpecificType vendorSpecificField;
		
		/// <remarks/>
		public ModuleTypeType Type {
			get {
				return this.typeField;
			}
			set {
				this.typeField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("Name")]
		public NameType[] Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("RxPdo")]
		public PdoType[] RxPdo {
			get {
				return this.rxPdoField;
			}
			set {
				this.rxPdoField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("TxPdo")]
		public PdoType[] TxPdo {
			get {
				return this.txPdoField;
			}
			set {
				this.txPdoField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("SafetyParaMapping")]
		public PdoType[] SafetyParaMapping {
			get {
				return this.safetyParaMappingField;
			}
			set {
				this.safetyParaMappingField = value;
			}
		}
		
		/// <remarks/>
		public ModuleTypeMailbox Mailbox {
			get {
				return this.mailboxField;
			}
			set {
				this.mailboxField = value;
			}
		}
		
		/// <remarks/>
		public ProfileType Profile {
			get {
				return this.profileField;
			}
			set {
				this.profileField = value;
			}
		}
		
		/// <remarks/>
		public string DcOpModeName {
			get {
				return this.dcOpModeNameField;
			}
			set {
				this.dcOpModeNameField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("ImageData16x14", typeof(byte[]), DataType="hexBinary")]
		[System.Xml.Serialization.XmlElementAttribute("Image16x14", typeof(string))]
		[System.Xml.Serialization.XmlElementAttribute("ImageFile16x14", typeof(string))]
		[System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
		public object Item {
			get {
				return this.itemField;
			}
			set {
				this.itemField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public ItemChoiceType6 ItemElementName {
			get {
				return this.itemElementNameField;
			}
			set {
				this.itemElementNameField = value;
			}
		}
		
		/// <remarks/>
		public VendorSpecificType VendorSpecific {
			get {
				return this.vendorSpecificField;
			}
			set {
				this.vendorSpecificField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class ModuleTypeType {
		
		private string moduleIdentField;
		
		private string moduleClassField;
		
		private int modulePdoGroupField;

		private bool modulePdoGroupFieldSpecified;
		
		private bool sRA_ParameterSupportedField;

		private bool sRA_ParameterSupportedFieldSpecified;
		
		private string valueField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ModuleIdent {
			get {
				return this.moduleIdentField;
			}
			set {
				this.moduleIdentField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ModuleClass {
			get {
				return this.moduleClassField;
			}
			set {
				this.moduleClassField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public int ModulePdoGroup {
			get {
				return this.modulePdoGroupField;
			}
			set {
				this.modulePdoGroupField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ModulePdoGroupSpecified {
			get {
				return this.modulePdoGroupFieldSpecified;
			}
			set {
				this.modulePdoGroupFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public bool SRA_ParameterSupported {
			get {
				return this.sRA_ParameterSupportedField;
			}
			set {
				this.sRA_ParameterSupportedField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool SRA_ParameterSupportedSpecified {
			get {
				return this.sRA_ParameterSupportedFieldSpecified;
			}
			set {
				this.sRA_ParameterSupportedFieldSpecified = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlTextAttribute()]
		public string Value {
			get {
				return this.valueField;
			}
			set {
				this.valueField = value;
			}
		}
	}
}
