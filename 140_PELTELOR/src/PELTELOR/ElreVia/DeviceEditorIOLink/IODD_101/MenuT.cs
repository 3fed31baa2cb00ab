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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="MenuT")]
    [XmlRootAttribute(Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MenuT {
        
        private TextRefT nameField;
        
        private System.Collections.Generic.List<object> itemsField;
        
        private string idField;
        
        public MenuT() {
        }
        
        public MenuT(TextRefT name, System.Collections.Generic.List<object> items, string id) {
            this.nameField = name;
            this.itemsField = items;
            this.idField = id;
        }
        
        /// <remarks/>
        [XmlElementAttribute(ElementName="Name")]
        public TextRefT Name {
            get {
                return this.nameField;
            }
            set {
                if ((value == null)) {
                    throw new System.ArgumentNullException("Name");
                }
                if ((object.ReferenceEquals(this.nameField, value) != true)) {
                    this.nameField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlElementAttribute("MenuRef", typeof(UIMenuRefT))]
        [XmlElementAttribute("VariableRef", typeof(UIVariableRefT))]
        [XmlElementAttribute("RecordItemRef", typeof(UIRecordItemRefT))]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                if ((object.ReferenceEquals(this.itemsField, value) != true)) {
                    this.itemsField = value;
                }
            }
        }
        
        /// <remarks/>
        [XmlAttributeAttribute(DataType="token", AttributeName="id")]
        public string Id {
            get {
                return this.idField;
            }
            set {
                if ((string.Equals(this.idField, value) != true)) {
                    this.idField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
