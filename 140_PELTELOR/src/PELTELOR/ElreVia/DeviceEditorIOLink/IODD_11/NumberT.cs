using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "NumberT")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlInclude(typeof(IntegerT))]
    [XmlInclude(typeof(Float32T))]
    [XmlInclude(typeof(UIntegerT))]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "NumberT", IsNullable = true)]
    public abstract class NumberT : SimpleDatatypeT
    {
        public NumberT()
        {
        }
    }
}
