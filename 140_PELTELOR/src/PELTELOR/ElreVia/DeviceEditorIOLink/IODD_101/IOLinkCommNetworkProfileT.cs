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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IOLinkCommNetworkProfileT")]
    [XmlRootAttribute("IOLinkCommNetworkProfileT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IOLinkCommNetworkProfileT : CommNetworkProfileT {
        
        private IOLinkCommNetworkProfileTTransportLayers transportLayersField;
        
        private string iolinkRevisionField;
        
        public IOLinkCommNetworkProfileT() {
            this.iolinkRevisionField = "V1.0";
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="TransportLayers")]
        public IOLinkCommNetworkProfileTTransportLayers TransportLayers {
            get {
                return this.transportLayersField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("TransportLayers");
                }
                if ((object.ReferenceEquals(this.transportLayersField, value) != true)) {
                    this.transportLayersField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="iolinkRevision")]
        public string IolinkRevision {
            get {
                return this.iolinkRevisionField;
            }
            set {
                if ((string.Equals(this.iolinkRevisionField, value) != true)) {
                    this.iolinkRevisionField = value;
                }
            }
        }
    }
    
    /// <remarks/>
    [GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IOLinkCommNetworkProfileTTransportLayers")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IOLinkCommNetworkProfileTTransportLayers {
        
        private IOLinkInterfaceT physicalLayerField;
        
        public IOLinkCommNetworkProfileTTransportLayers() {
        }
        
        public IOLinkCommNetworkProfileTTransportLayers(IOLinkInterfaceT physicalLayer) {
            this.physicalLayerField = physicalLayer;
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="PhysicalLayer")]
        public IOLinkInterfaceT PhysicalLayer {
            get {
                return this.physicalLayerField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("PhysicalLayer");
                }
                if ((object.ReferenceEquals(this.physicalLayerField, value) != true)) {
                    this.physicalLayerField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
