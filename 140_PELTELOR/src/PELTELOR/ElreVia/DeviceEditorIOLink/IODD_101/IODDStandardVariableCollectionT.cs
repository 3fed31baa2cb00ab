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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODDStandardVariableCollectionT")]
    [XmlRootAttribute("IODDStandardVariableCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IODDStandardVariableCollectionT : CollectionT {
        
        private System.Collections.Generic.List<IODDStandardVariableT> variableField;
        
        public IODDStandardVariableCollectionT() {
        }
        
        public IODDStandardVariableCollectionT(System.Collections.Generic.List<IODDStandardVariableT> variable) {
            this.variableField = variable;
        }
        
        /// <remarks/>
        [XmlElementAttribute("Variable")]
        public System.Collections.Generic.List<IODDStandardVariableT> Variable {
            get {
                return this.variableField;
            }
            set {
                if ((object.ReferenceEquals(this.variableField, value) != true)) {
                    this.variableField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
