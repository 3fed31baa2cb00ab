using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IntegerValueRangeT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IntegerValueRangeT", IsNullable = true)]
    public class IntegerValueRangeT : ValueRangeT
    {
        public IntegerValueRangeT()
        {
        }

        public IntegerValueRangeT(System.Int64 lowerValue, System.Int64 upperValue)
        {
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
        }

        private System.Int64 lowerValue;

        private System.Int64 upperValue;

        [XmlAttributeAttribute(AttributeName = "lowerValue")]
        public System.Int64 LowerValue
        {
            get
            {
                return this.lowerValue;
            }
            set
            {
                if ((this.lowerValue.Equals(value) != true))
                {
                    this.lowerValue = value;
                }
            }
        }

        [XmlAttributeAttribute(AttributeName = "upperValue")]
        public System.Int64 UpperValue
        {
            get
            {
                return this.upperValue;
            }
            set
            {
                if ((this.upperValue.Equals(value) != true))
                {
                    this.upperValue = value;
                }
            }
        }
    }
}
