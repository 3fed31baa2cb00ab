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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "Float32ValueT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "Float32ValueT", IsNullable = true)]
    public class Float32ValueT : SingleValueT
    {
        public Float32ValueT()
        {
        }

        public Float32ValueT(float value)
        {
            this.value = value;
        }

        private float value;

        [XmlAttributeAttribute(AttributeName = "value")]
        public float Value
        {
            get
            {
                return this.value;
            }
            set
            {
                if ((this.value.Equals(value) != true))
                {
                    this.value = value;
                }
            }
        }
    }
}
