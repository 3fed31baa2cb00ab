// Part of the stand-in for the platform: the interface IAlarmTableComplexElementDelegate3 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IAlarmTableComplexElementDelegate3 : IAlarmTableComplexElementDelegate
    {
        string GetAlarmConfigurationContainingApplication();

        /// <summary>The application holding the alarm configuration of the visualization.</summary>
        PELTELOR.ElreVia.Core.Objects.IMetaObjectStub GetAlarmConfigurationContainingApplication(PELTELOR.ElreVia.Core.Objects.IMetaObject moVisu);
    }
}
