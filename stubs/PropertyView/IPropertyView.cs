// Part of the stand-in for the platform: the property view (IPropertyView, IPropertyViewEx2, IPropertyViewEx3).
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyView
    {
        void UpdateModel();
    }

    public interface IPropertyViewEx2 : IPropertyView
    {
        event PropertyViewModelEventHandler ChangedViewProperties;
    }

    public interface IPropertyViewEx3 : IPropertyViewEx2
    {
        IPropertyViewNode[] GetSelectedNodes();
        void ChangeSelection(IPropertyViewNode[] nodes);
        void CheckEditorViewInFront();
        long GetEditPositionOffset(IPropertyViewNode node, int nColumnIndex);
        void SetEditPositionOffset(IPropertyViewNode node, int nColumnIndex, long lPositionOffset, bool bSelect);
    }
}
