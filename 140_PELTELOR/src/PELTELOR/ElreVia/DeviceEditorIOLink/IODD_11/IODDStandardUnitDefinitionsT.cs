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
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IODDStandardUnitDefinitionsT")]
    [XmlRootAttribute("IODDStandardUnitDefinitions", Namespace = "http://www.io-link.com/IODD/2010/10", IsNullable = false, ElementName = "IODDStandardUnitDefinitionsT")]
    public class IODDStandardUnitDefinitionsT
    {
        
        public IODDStandardUnitDefinitionsT()
        {
        }
        
        public IODDStandardUnitDefinitionsT(DocumentInfoT documentInfo, UnitCollectionT unitCollection, ExternalTextCollectionT externalTextCollection, StampT stamp)
        {
            this.documentInfo = documentInfo;
            this.unitCollection = unitCollection;
            this.externalTextCollection = externalTextCollection;
            this.stamp = stamp;
        }
        
        private DocumentInfoT documentInfo;

        private UnitCollectionT unitCollection;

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

        [XmlElementAttribute(ElementName = "UnitCollection")]
        public UnitCollectionT UnitCollection
        {
            get
            {
                return this.unitCollection;
            }
            set
            {
                if ((value == null))
                {
                    throw new System.ArgumentNullException("UnitCollection");
                }
                if ((System.Object.ReferenceEquals(this.unitCollection, value) != true))
                {
                    this.unitCollection = value;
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
