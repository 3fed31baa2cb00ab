#pragma warning disable 1591

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.CodeDom.Compiler;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODDStandardUnitDefinitionsT")]
    [XmlRootAttribute("IODDStandardUnitDefinitions", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false, ElementName="IODDStandardUnitDefinitionsT")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class IODDStandardUnitDefinitionsT {
        
        private DocumentInfoT documentInfoField;
        
        private UnitCollectionT unitCollectionField;
        
        private ExternalTextCollectionT externalTextCollectionField;
        
        private StampT stampField;
        
        public IODDStandardUnitDefinitionsT() {
        }
        
        public IODDStandardUnitDefinitionsT(DocumentInfoT documentInfo, UnitCollectionT unitCollection, ExternalTextCollectionT externalTextCollection, StampT stamp) {
            this.documentInfoField = documentInfo;
            this.unitCollectionField = unitCollection;
            this.externalTextCollectionField = externalTextCollection;
            this.stampField = stamp;
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="DocumentInfo")]
        public DocumentInfoT DocumentInfo {
            get {
                return this.documentInfoField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DocumentInfo");
                }
                if ((object.ReferenceEquals(this.documentInfoField, value) != true)) {
                    this.documentInfoField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="UnitCollection")]
        public UnitCollectionT UnitCollection {
            get {
                return this.unitCollectionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("UnitCollection");
                }
                if ((object.ReferenceEquals(this.unitCollectionField, value) != true)) {
                    this.unitCollectionField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ExternalTextCollection")]
        public ExternalTextCollectionT ExternalTextCollection {
            get {
                return this.externalTextCollectionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ExternalTextCollection");
                }
                if ((object.ReferenceEquals(this.externalTextCollectionField, value) != true)) {
                    this.externalTextCollectionField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="Stamp")]
        public StampT Stamp {
            get {
                return this.stampField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Stamp");
                }
                if ((object.ReferenceEquals(this.stampField, value) != true)) {
                    this.stampField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
