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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="ProcessDataCollectionT")]
    [XmlRootAttribute("ProcessDataCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ProcessDataCollectionT : CollectionT {
        
        private System.Collections.Generic.List<ProcessDataT> processDataField;
        
        public ProcessDataCollectionT() {
        }
        
        public ProcessDataCollectionT(System.Collections.Generic.List<ProcessDataT> processData) {
            this.processDataField = processData;
        }
        
        /// <remarks/>
        [XmlElementAttribute("ProcessData")]
        public System.Collections.Generic.List<ProcessDataT> ProcessData {
            get {
                return this.processDataField;
            }
            set {
                if ((object.ReferenceEquals(this.processDataField, value) != true)) {
                    this.processDataField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
