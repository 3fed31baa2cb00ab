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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IntegerValueT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IntegerValueT", IsNullable = true)]
    public class IntegerValueT : SingleValueT
    {
        public IntegerValueT()
        {
        }

        public IntegerValueT(System.Int64 value)
        {
            this.value = value;
        }

        private System.Int64 value;

        [XmlAttributeAttribute(AttributeName = "value")]
        public System.Int64 Value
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
