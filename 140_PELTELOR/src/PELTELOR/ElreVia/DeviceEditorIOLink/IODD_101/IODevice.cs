#pragma warning disable 1591

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODevice")]
    [XmlRootAttribute("IODevice", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IODevice {
        
        private DocumentInfoT documentInfoField;
        
        private ProfileHeaderT profileHeaderField;
        
        private ProfileBodyT profileBodyField;
        
        private CommNetworkProfileT commNetworkProfileField;
        
        private ExternalTextCollectionT externalTextCollectionField;
        
        private StampT stampField;
        
        public IODevice() {
        }
        
        public IODevice(DocumentInfoT documentInfo, ProfileHeaderT profileHeader, ProfileBodyT profileBody, CommNetworkProfileT commNetworkProfile, ExternalTextCollectionT externalTextCollection, StampT stamp) {
            this.documentInfoField = documentInfo;
            this.profileHeaderField = profileHeader;
            this.profileBodyField = profileBody;
            this.commNetworkProfileField = commNetworkProfile;
            this.externalTextCollectionField = externalTextCollection;
            this.stampField = stamp;
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="DocumentInfo")]
        public DocumentInfoT DocumentInfo {
            get {
                return this.documentInfoField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DocumentInfo");
                }
                if ((object.ReferenceEquals(this.documentInfoField, value) != true)) {
                    this.documentInfoField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ProfileHeader")]
        public ProfileHeaderT ProfileHeader {
            get {
                return this.profileHeaderField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ProfileHeader");
                }
                if ((object.ReferenceEquals(this.profileHeaderField, value) != true)) {
                    this.profileHeaderField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ProfileBody")]
        public ProfileBodyT ProfileBody {
            get {
                return this.profileBodyField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ProfileBody");
                }
                if ((object.ReferenceEquals(this.profileBodyField, value) != true)) {
                    this.profileBodyField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="CommNetworkProfile")]
        public CommNetworkProfileT CommNetworkProfile {
            get {
                return this.commNetworkProfileField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("CommNetworkProfile");
                }
                if ((object.ReferenceEquals(this.commNetworkProfileField, value) != true)) {
                    this.commNetworkProfileField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ExternalTextCollection")]
        public ExternalTextCollectionT ExternalTextCollection {
            get {
                return this.externalTextCollectionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ExternalTextCollection");
                }
                if ((object.ReferenceEquals(this.externalTextCollectionField, value) != true)) {
                    this.externalTextCollectionField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="Stamp")]
        public StampT Stamp {
            get {
                return this.stampField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Stamp");
                }
                if ((object.ReferenceEquals(this.stampField, value) != true)) {
                    this.stampField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
