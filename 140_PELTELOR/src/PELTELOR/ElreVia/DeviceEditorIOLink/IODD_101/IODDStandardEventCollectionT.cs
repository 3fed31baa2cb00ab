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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODDStandardEventCollectionT")]
    [XmlRootAttribute("IODDStandardEventCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IODDStandardEventCollectionT : CollectionT {
        
        private System.Collections.Generic.List<EventT> eventField;
        
        public IODDStandardEventCollectionT() {
        }
        
        public IODDStandardEventCollectionT(System.Collections.Generic.List<EventT> @event) {
            this.eventField = @event;
        }
        
        /// <remarks/>
        [XmlElementAttribute("Event")]
        public System.Collections.Generic.List<EventT> Event {
            get {
                return this.eventField;
            }
            set {
                if ((object.ReferenceEquals(this.eventField, value) != true)) {
                    this.eventField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
