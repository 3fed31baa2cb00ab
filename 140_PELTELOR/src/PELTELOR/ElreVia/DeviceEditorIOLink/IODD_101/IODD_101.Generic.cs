namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="ExternalTextDocumentT")]
    [System.Xml.Serialization.XmlRootAttribute("ExternalTextDocument", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false, ElementName="ExternalTextDocumentT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class ExternalTextDocumentT {
        
        private DocumentInfoT documentInfoField;
        
        private LanguageT languageField;
        
        private StampT stampField;
        
        /// <remarks/>
        public ExternalTextDocumentT() {
        }
        
        /// <remarks/>
        public ExternalTextDocumentT(DocumentInfoT documentInfo, LanguageT language, StampT stamp) {
            this.documentInfoField = documentInfo;
            this.languageField = language;
            this.stampField = stamp;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DocumentInfo")]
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
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Language")]
        public LanguageT Language {
            get {
                return this.languageField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Language");
                }
                if ((object.ReferenceEquals(this.languageField, value) != true)) {
                    this.languageField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Stamp")]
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.7.6319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="IODDStandardDefinitionsT")]
    [System.Xml.Serialization.XmlRootAttribute("IODDStandardDefinitions", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=false, ElementName="IODDStandardDefinitionsT")]
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class IODDStandardDefinitionsT {
        
        private DocumentInfoT documentInfoField;
        
        private IODDStandardVariableCollectionT variableCollectionField;
        
        private ExternalTextCollectionT externalTextCollectionField;
        
        private StampT stampField;
        
        /// <remarks/>
        public IODDStandardDefinitionsT() {
        }
        
        /// <remarks/>
        public IODDStandardDefinitionsT(DocumentInfoT documentInfo, IODDStandardVariableCollectionT variableCollection, ExternalTextCollectionT externalTextCollection, StampT stamp) {
            this.documentInfoField = documentInfo;
            this.variableCollectionField = variableCollection;
            this.externalTextCollectionField = externalTextCollection;
            this.stampField = stamp;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DocumentInfo")]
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
        [System.Xml.Serialization.XmlElementAttribute(ElementName="VariableCollection")]
        public IODDStandardVariableCollectionT VariableCollection {
            get {
                return this.variableCollectionField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("VariableCollection");
                }
                if ((object.ReferenceEquals(this.variableCollectionField, value) != true)) {
                    this.variableCollectionField = value;
                }
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ExternalTextCollection")]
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
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Stamp")]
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
