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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODDStandardVariableT")]
    [XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IODDStandardVariableT : VariableT {
        
        private bool mandatoryField;
        
        public IODDStandardVariableT() {
            this.mandatoryField = false;
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="mandatory")]
        [DefaultValueAttribute(false)]
        public bool Mandatory {
            get {
                return this.mandatoryField;
            }
            set {
                if ((this.mandatoryField.Equals(value) != true)) {
                    this.mandatoryField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
