using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODevice", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IODevice", IsNullable = false)]
    public class IODevice
    {
        
        public IODevice()
        {
        }
        
        public IODevice(DocumentInfoT documentInfo, ProfileHeaderT profileHeader, ProfileBodyT profileBody, CommNetworkProfileT commNetworkProfile, ExternalTextCollectionT externalTextCollection, StampT stamp)
        {
            this.documentInfo = documentInfo;
            this.profileHeader = profileHeader;
            this.profileBody = profileBody;
            this.commNetworkProfile = commNetworkProfile;
            this.externalTextCollection = externalTextCollection;
            this.stamp = stamp;
        }
        
        private DocumentInfoT documentInfo;

        private ProfileHeaderT profileHeader;

        private ProfileBodyT profileBody;

        private CommNetworkProfileT commNetworkProfile;

        private ExternalTextCollectionT externalTextCollection;

        private StampT stamp;

        [XmlElementAttribute(ElementName = "DocumentInfo")]
        public DocumentInfoT DocumentInfo
        {
            get
            {
                return this.documentInfo;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("DocumentInfo");
                }
                if ((System.Object.ReferenceEquals(this.documentInfo, value) != true))
                {
                    this.documentInfo = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "ProfileHeader")]
        public ProfileHeaderT ProfileHeader
        {
            get
            {
                return this.profileHeader;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ProfileHeader");
                }
                if ((System.Object.ReferenceEquals(this.profileHeader, value) != true))
                {
                    this.profileHeader = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "ProfileBody")]
        public ProfileBodyT ProfileBody
        {
            get
            {
                return this.profileBody;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ProfileBody");
                }
                if ((System.Object.ReferenceEquals(this.profileBody, value) != true))
                {
                    this.profileBody = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "CommNetworkProfile")]
        public CommNetworkProfileT CommNetworkProfile
        {
            get
            {
                return this.commNetworkProfile;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("CommNetworkProfile");
                }
                if ((System.Object.ReferenceEquals(this.commNetworkProfile, value) != true))
                {
                    this.commNetworkProfile = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "ExternalTextCollection")]
        public ExternalTextCollectionT ExternalTextCollection
        {
            get
            {
                return this.externalTextCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ExternalTextCollection");
                }
                if ((System.Object.ReferenceEquals(this.externalTextCollection, value) != true))
                {
                    this.externalTextCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "Stamp")]
        public StampT Stamp
        {
            get
            {
                return this.stamp;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Stamp");
                }
                if ((System.Object.ReferenceEquals(this.stamp, value) != true))
                {
                    this.stamp = value;
                }
            }
        }
    }
}
