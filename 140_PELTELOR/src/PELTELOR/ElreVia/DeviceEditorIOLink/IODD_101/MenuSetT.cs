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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="MenuSetT")]
    [XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MenuSetT {
        
        private UIMenuRefSimpleT identificationMenuField;
        
        private UIMenuRefSimpleT parameterMenuField;
        
        private UIMenuRefSimpleT observationMenuField;
        
        private UIMenuRefSimpleT diagnosisMenuField;
        
        public MenuSetT() {
        }
        
        public MenuSetT(UIMenuRefSimpleT identificationMenu, UIMenuRefSimpleT parameterMenu, UIMenuRefSimpleT observationMenu, UIMenuRefSimpleT diagnosisMenu) {
            this.identificationMenuField = identificationMenu;
            this.parameterMenuField = parameterMenu;
            this.observationMenuField = observationMenu;
            this.diagnosisMenuField = diagnosisMenu;
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="IdentificationMenu")]
        public UIMenuRefSimpleT IdentificationMenu {
            get {
                return this.identificationMenuField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("IdentificationMenu");
                }
                if ((object.ReferenceEquals(this.identificationMenuField, value) != true)) {
                    this.identificationMenuField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ParameterMenu")]
        public UIMenuRefSimpleT ParameterMenu {
            get {
                return this.parameterMenuField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ParameterMenu");
                }
                if ((object.ReferenceEquals(this.parameterMenuField, value) != true)) {
                    this.parameterMenuField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="ObservationMenu")]
        public UIMenuRefSimpleT ObservationMenu {
            get {
                return this.observationMenuField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("ObservationMenu");
                }
                if ((object.ReferenceEquals(this.observationMenuField, value) != true)) {
                    this.observationMenuField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="DiagnosisMenu")]
        public UIMenuRefSimpleT DiagnosisMenu {
            get {
                return this.diagnosisMenuField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("DiagnosisMenu");
                }
                if ((object.ReferenceEquals(this.diagnosisMenuField, value) != true)) {
                    this.diagnosisMenuField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
