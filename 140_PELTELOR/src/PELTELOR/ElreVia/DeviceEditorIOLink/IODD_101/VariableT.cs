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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="VariableT")]
    [XmlInclude(typeof(IODDStandardVariableT))]
    [XmlRootAttribute("VariableT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VariableT : AbstractVariableT {
        
        private ushort indexField;
        
        public VariableT() {
        }
        
        public VariableT(ushort index) {
            this.indexField = index;
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="index")]
        public ushort Index {
            get {
                return this.indexField;
            }
            set {
                if ((this.indexField.Equals(value) != true)) {
                    this.indexField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
