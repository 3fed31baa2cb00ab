using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IntegerT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IntegerT", IsNullable = true)]
    public class IntegerT : NumberT
    {
        public IntegerT()
        {
        }

        public IntegerT(List<AbstractValueT> items, UInt16 bitLength)
        {
            this.items = items;
            this.bitLength = bitLength;
        }

        private List<AbstractValueT> items;

        private UInt16 bitLength;

        [XmlElementAttribute("ValueRange", typeof(IntegerValueRangeT))]
        [XmlElementAttribute("SingleValue", typeof(IntegerValueT))]
        public List<AbstractValueT> Items
        {
            get
            {
                return this.items;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.items, value) != true))
                {
                    this.items = value;
                }
            }
        }

        [XmlAttributeAttribute(AttributeName = "bitLength")]
        public UInt16 BitLength
        {
            get
            {
                return this.bitLength;
            }
            set
            {
                if ((this.bitLength.Equals(value) != true))
                {
                    this.bitLength = value;
                }
            }
        }
    }
}
