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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardErrorTypeCollectionT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IODDStandardErrorTypeCollectionT", IsNullable = true)]
    public class IODDStandardErrorTypeCollectionT : CollectionT
    {
        public IODDStandardErrorTypeCollectionT()
        {
        }

        public IODDStandardErrorTypeCollectionT(List<ErrorType128T> errorType)
        {
            this.errorType = errorType;
        }

        private List<ErrorType128T> errorType;

        [XmlElementAttribute("ErrorType")]
        public List<ErrorType128T> ErrorType
        {
            get
            {
                return this.errorType;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.errorType, value) != true))
                {
                    this.errorType = value;
                }
            }
        }
    }
}
