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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="LanguageT")]
    [XmlInclude(typeof(PrimaryLanguageT))]
    [XmlRootAttribute("LanguageT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LanguageT {
        
        private System.Collections.Generic.List<TextDefinitionT> textField;
        
        private string langField;
        
        public LanguageT() {
        }
        
        public LanguageT(System.Collections.Generic.List<TextDefinitionT> text, string lang) {
            this.textField = text;
            this.langField = lang;
        }
        
        /// <remarks/>
        [XmlElementAttribute("Text")]
        public System.Collections.Generic.List<TextDefinitionT> Text {
            get {
                return this.textField;
            }
            set {
                if ((object.ReferenceEquals(this.textField, value) != true)) {
                    this.textField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.w3.org/XML/1998/namespace", AttributeName="lang")]
        public string Lang {
            get {
                return this.langField;
            }
            set {
                if ((string.Equals(this.langField, value) != true)) {
                    this.langField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
