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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "Float32ValueRangeT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "Float32ValueRangeT", IsNullable = true)]
    public class Float32ValueRangeT : ValueRangeT
    {
        public Float32ValueRangeT()
        {
        }

        public Float32ValueRangeT(float lowerValue, float upperValue)
        {
            this.lowerValue = lowerValue;
            this.upperValue = upperValue;
        }

        private float lowerValue;

        private float upperValue;

        [XmlAttributeAttribute(AttributeName = "lowerValue")]
        public float LowerValue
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
        public float UpperValue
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
