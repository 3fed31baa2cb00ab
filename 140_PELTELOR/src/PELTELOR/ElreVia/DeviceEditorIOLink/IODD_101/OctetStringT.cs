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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="OctetStringT")]
    [XmlRootAttribute("OctetStringT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OctetStringT : SimpleDatatypeT {

        private byte fixedLengthField;

        public OctetStringT() {
        }

        public OctetStringT(byte fixedLength) {
            this.fixedLengthField = fixedLength;
        }

        /// <remarks/>
        [XmlAttributeAttribute(AttributeName="fixedLength")]
        public byte FixedLength {
            get {
                return this.fixedLengthField;
            }
            set {
                if ((this.fixedLengthField.Equals(value) != true)) {
                    this.fixedLengthField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
