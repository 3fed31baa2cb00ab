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
    [XmlInclude(typeof(IODDStandardVariableT))]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "VariableT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "VariableT", IsNullable = true)]
    public class VariableT : AbstractVariableT
    {
        public VariableT()
        {
        }

        public VariableT(UInt16 index)
        {
            this.index = index;
        }

        private UInt16 index;

        [XmlAttributeAttribute(AttributeName = "index")]
        public UInt16 Index
        {
            get
            {
                return this.index;
            }
            set
            {
                if ((this.index.Equals(value) != true))
                {
                    this.index = value;
                }
            }
        }
    }
}
