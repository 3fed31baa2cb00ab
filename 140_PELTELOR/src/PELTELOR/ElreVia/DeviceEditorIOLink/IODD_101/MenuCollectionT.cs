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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="MenuCollectionT")]
    [XmlRootAttribute("MenuCollectionT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MenuCollectionT : CollectionT {
        
        private System.Collections.Generic.List<MenuT> menuField;
        
        public MenuCollectionT() {
        }
        
        public MenuCollectionT(System.Collections.Generic.List<MenuT> menu) {
            this.menuField = menu;
        }
        
        /// <remarks/>
        [XmlElementAttribute("Menu")]
        public System.Collections.Generic.List<MenuT> Menu {
            get {
                return this.menuField;
            }
            set {
                if ((object.ReferenceEquals(this.menuField, value) != true)) {
                    this.menuField = value;
                }
            }
        }
    }
}

#pragma warning restore 1591
