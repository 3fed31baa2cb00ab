// Part of the stand-in for the platform: the interface IApplicationConfigurationEvaluator of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IApplicationConfigurationEvaluator
    {
        string GetDataContainingApplication(IVisualElem visuElem);
        PELTELOR.ElreVia.Core.Objects.IMetaObjectStub GetDataContainingApplication(PELTELOR.ElreVia.Core.Objects.IMetaObject moVisu, IVisualElem visuElem);

    }
}
