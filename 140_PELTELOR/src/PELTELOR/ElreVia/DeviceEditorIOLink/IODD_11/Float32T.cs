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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "Float32T")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "Float32T", IsNullable = true)]
    public class Float32T : NumberT
    {
        
        public Float32T()
        {
        }

        public Float32T(List<AbstractValueT> items)
        {
            this.items = items;
        }

        private List<AbstractValueT> items;

        [XmlElementAttribute("SingleValue", typeof(Float32ValueT))]
        [XmlElementAttribute("ValueRange", typeof(Float32ValueRangeT))]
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
    }
}
