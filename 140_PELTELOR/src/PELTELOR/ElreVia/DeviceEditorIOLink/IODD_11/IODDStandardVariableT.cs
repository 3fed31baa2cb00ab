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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardVariableT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IODDStandardVariableT", IsNullable = true)]
    public class IODDStandardVariableT : VariableT
    {
        public IODDStandardVariableT()
        {
            this.mandatory = ((bool)(System.ComponentModel.TypeDescriptor.GetConverter(typeof(bool)).ConvertFromInvariantString("false")));
        }

        private bool mandatory;
        
        [XmlAttributeAttribute(AttributeName = "mandatory")]
        [DefaultValueAttribute(false)]
        public bool Mandatory
        {
            get
            {
                return this.mandatory;
            }
            set
            {
                if ((this.mandatory.Equals(value) != true))
                {
                    this.mandatory = value;
                }
            }
        }
    }
}
