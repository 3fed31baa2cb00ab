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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IntegerValueT")]
    [XmlRootAttribute("IntegerValueT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IntegerValueT : SingleValueT {
        
        private long valueField;
        
        public IntegerValueT() {
        }
        
        public IntegerValueT(long value) {
            this.valueField = value;
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="value")]
        public long Value {
            get {
                return this.valueField;
            }
            set {
                if ((this.valueField.Equals(value) != true)) {
                    this.valueField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
