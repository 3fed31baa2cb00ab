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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IntegerT")]
    [XmlRootAttribute("IntegerT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IntegerT : NumberT {
        
        private System.Collections.Generic.List<AbstractValueT> itemsField;
        
        private ushort bitLengthField;
        
        public IntegerT() {
        }
        
        public IntegerT(System.Collections.Generic.List<AbstractValueT> items, ushort bitLength) {
            this.itemsField = items;
            this.bitLengthField = bitLength;
        }
        
        [XmlElementAttribute("ValueRange", typeof(IntegerValueRangeT))]
        [XmlElementAttribute("SingleValue", typeof(IntegerValueT))]
        public System.Collections.Generic.List<AbstractValueT> Items {
            get {
                return this.itemsField;
            }
            set {
                if ((object.ReferenceEquals(this.itemsField, value) != true)) {
                    this.itemsField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="bitLength")]
        public ushort BitLength {
            get {
                return this.bitLengthField;
            }
            set {
                if ((this.bitLengthField.Equals(value) != true)) {
                    this.bitLengthField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
