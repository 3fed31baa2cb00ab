// Part of the stand-in for the platform: the interface IPropertyViewRenderer of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface IPropertyViewRenderer
    {
        void DrawCell(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g);

        System.Drawing.Rectangle GetEditableArea(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g);

        int GetPreferredWidth(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, System.Drawing.Graphics g);

        string GetStringRepresentation(IPropertyViewNodeDescription nodeDescription, int nColumnIndex);
    }
}
