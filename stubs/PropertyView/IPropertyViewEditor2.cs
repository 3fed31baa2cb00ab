// Part of the stand-in for the platform: the interface IPropertyViewEditor2 of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewEditor2 : IPropertyViewEditor
    {
        void SetPositionOffset(long lPositionOffset, System.Windows.Forms.Control control);

        long GetPositionOffset(System.Windows.Forms.Control control);
    }
}
