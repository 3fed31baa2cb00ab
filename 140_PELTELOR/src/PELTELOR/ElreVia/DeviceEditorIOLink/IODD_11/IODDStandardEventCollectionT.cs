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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardEventCollectionT")]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "IODDStandardEventCollectionT", IsNullable = true)]
    public class IODDStandardEventCollectionT : CollectionT
    {

        public IODDStandardEventCollectionT()
        {
        }

        public IODDStandardEventCollectionT(List<EventDescT> @event)
        {
            this.@event = @event;
        }

        private List<EventDescT> @event;

        [XmlElementAttribute("Event")]
        public List<EventDescT> Event
        {
            get
            {
                return this.@event;
            }
            set
            {
                if ((System.Object.ReferenceEquals(this.@event, value) != true))
                {
                    this.@event = value;
                }
            }
        }
    }
}
