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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardDefinitionsT")]
    [XmlRootAttribute("IODDStandardDefinitions", Namespace = "http://www.io-link.com/IODD/2010/10", IsNullable = false, ElementName = "IODDStandardDefinitionsT")]
    public class IODDStandardDefinitionsT
    {
        
        public IODDStandardDefinitionsT()
        {
        }
        
        public IODDStandardDefinitionsT(DocumentInfoT documentInfo, DatatypeCollectionT datatypeCollection, IODDStandardVariableCollectionT variableCollection, IODDStandardErrorTypeCollectionT errorTypeCollection, IODDStandardEventCollectionT eventCollection, ExternalTextCollectionT externalTextCollection, StampT stamp)
        {
            this.documentInfo = documentInfo;
            this.datatypeCollection = datatypeCollection;
            this.variableCollection = variableCollection;
            this.errorTypeCollection = errorTypeCollection;
            this.eventCollection = eventCollection;
            this.externalTextCollection = externalTextCollection;
            this.stamp = stamp;
        }
        
        private DocumentInfoT documentInfo;

        private DatatypeCollectionT datatypeCollection;

        private IODDStandardVariableCollectionT variableCollection;

        private IODDStandardErrorTypeCollectionT errorTypeCollection;

        private IODDStandardEventCollectionT eventCollection;

        private ExternalTextCollectionT externalTextCollection;

        private StampT stamp;

        [XmlElementAttribute(ElementName = "DocumentInfo")]
        public DocumentInfoT DocumentInfo
        {
            get
            {
                return this.documentInfo;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("DocumentInfo");
                }
                if ((System.Object.ReferenceEquals(this.documentInfo, value) != true))
                {
                    this.documentInfo = value;
                }
            }
        }
        
        [XmlElementAttribute(ElementName = "DatatypeCollection")]
        public DatatypeCollectionT DatatypeCollection
        {
            get
            {
                return this.datatypeCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("DatatypeCollection");
                }
                if ((System.Object.ReferenceEquals(this.datatypeCollection, value) != true))
                {
                    this.datatypeCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "VariableCollection")]
        public IODDStandardVariableCollectionT VariableCollection
        {
            get
            {
                return this.variableCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("VariableCollection");
                }
                if ((System.Object.ReferenceEquals(this.variableCollection, value) != true))
                {
                    this.variableCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "ErrorTypeCollection")]
        public IODDStandardErrorTypeCollectionT ErrorTypeCollection
        {
            get
            {
                return this.errorTypeCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ErrorTypeCollection");
                }
                if ((System.Object.ReferenceEquals(this.errorTypeCollection, value) != true))
                {
                    this.errorTypeCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "EventCollection")]
        public IODDStandardEventCollectionT EventCollection
        {
            get
            {
                return this.eventCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("EventCollection");
                }
                if ((System.Object.ReferenceEquals(this.eventCollection, value) != true))
                {
                    this.eventCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "ExternalTextCollection")]
        public ExternalTextCollectionT ExternalTextCollection
        {
            get
            {
                return this.externalTextCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("ExternalTextCollection");
                }
                if ((System.Object.ReferenceEquals(this.externalTextCollection, value) != true))
                {
                    this.externalTextCollection = value;
                }
            }
        }

        [XmlElementAttribute(ElementName = "Stamp")]
        public StampT Stamp
        {
            get
            {
                return this.stamp;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("Stamp");
                }
                if ((System.Object.ReferenceEquals(this.stamp, value) != true))
                {
                    this.stamp = value;
                }
            }
        }
    }
}
