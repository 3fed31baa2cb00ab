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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardVariableCollectionT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IODDStandardVariableCollectionT", IsNullable = true)]
    public class IODDStandardVariableCollectionT : CollectionT
    {
        public IODDStandardVariableCollectionT()
        {
        }

        public IODDStandardVariableCollectionT(List<IODDStandardVariableT> variable)
        {
            this.variable = variable;
        }

        private List<IODDStandardVariableT> variable;

        [XmlElementAttribute("Variable")]
        public List<IODDStandardVariableT> Variable
        {
            get
            {
                return this.variable;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.variable, value) != true))
                {
                    this.variable = value;
                }
            }
        }
    }
}
