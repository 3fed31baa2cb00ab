using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ValueRangeT")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [XmlInclude(typeof(IntegerValueRangeT))]
    [XmlInclude(typeof(Float32ValueRangeT))]
    [XmlInclude(typeof(UIntegerValueRangeT))]
    [XmlRootAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", ElementName = "ValueRangeT", IsNullable = true)]
    public abstract class ValueRangeT : AbstractValueT
    {
        public ValueRangeT()
        {
        }
    }
}
