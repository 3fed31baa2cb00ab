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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IntegerValueRangeT")]
    [XmlRootAttribute("IntegerValueRangeT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IntegerValueRangeT : ValueRangeT {
        
        private long lowerValueField;
        
        private long upperValueField;
        
        public IntegerValueRangeT() {
        }
        
        public IntegerValueRangeT(long lowerValue, long upperValue) {
            this.lowerValueField = lowerValue;
            this.upperValueField = upperValue;
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="lowerValue")]
        public long LowerValue {
            get {
                return this.lowerValueField;
            }
            set {
                if ((this.lowerValueField.Equals(value) != true)) {
                    this.lowerValueField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="upperValue")]
        public long UpperValue {
            get {
                return this.upperValueField;
            }
            set {
                if ((this.upperValueField.Equals(value) != true)) {
                    this.upperValueField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
