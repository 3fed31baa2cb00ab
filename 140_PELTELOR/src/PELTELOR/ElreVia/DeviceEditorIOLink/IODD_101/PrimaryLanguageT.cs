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
    [XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2009/11", TypeName="PrimaryLanguageT")]
    [XmlRootAttribute("PrimaryLanguageT", Namespace="http://www.io-link.com/IODD/2009/11", IsNullable=true)]
    public class PrimaryLanguageT : LanguageT {
        
        public PrimaryLanguageT() {
        }
    }
}

#pragma warning restore 1591
