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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IOLinkCommNetworkProfileT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IOLinkCommNetworkProfileT", IsNullable = true)]
    public class IOLinkCommNetworkProfileT : CommNetworkProfileT
    {
        
        public IOLinkCommNetworkProfileT()
        {
            this.iolinkRevision = "V1.1";
        }
        
        private IOLinkTransportLayersT transportLayers;

        private IOLinkTestT test;

        private string iolinkRevision;

        private IOLinkCommNetworkProfileTCompatibleWith compatibleWith;

        private bool compatibleWithSpecified;

        [XmlElementAttribute(ElementName = "TransportLayers")]
        public IOLinkTransportLayersT TransportLayers
        {
            get
            {
                return this.transportLayers;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("TransportLayers");
                }
                if ((System.Object.ReferenceEquals(this.transportLayers, value) != true))
                {
                    this.transportLayers = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "Test")]
        public IOLinkTestT Test
        {
            get
            {
                return this.test;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Test");
                }
                if ((System.Object.ReferenceEquals(this.test, value) != true))
                {
                    this.test = value;
                }
            }
        }

        [XmlAttributeAttribute(AttributeName = "iolinkRevision")]
        public string IolinkRevision
        {
            get
            {
                return this.iolinkRevision;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.iolinkRevision, value) != true))
                {
                    this.iolinkRevision = value;
                }
            }
        }

        [XmlAttributeAttribute(AttributeName = "compatibleWith")]
        public IOLinkCommNetworkProfileTCompatibleWith CompatibleWith
        {
            get
            {
                return this.compatibleWith;
            }
            set
            {
                if ((this.compatibleWith.Equals(value) != true))
                {
                    this.compatibleWith = value;
                    this.compatibleWithSpecified = true;
                }
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool CompatibleWithSpecified
        {
            get
            {
                return this.compatibleWithSpecified;
            }
            set
            {
                if ((this.compatibleWithSpecified.Equals(value) != true))
                {
                    this.compatibleWithSpecified = value;
                }
            }
        }
    }
}
