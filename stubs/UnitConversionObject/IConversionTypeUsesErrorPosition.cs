// Part of the stand-in for the platform: a kind of unit conversion whose fields are message positions.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeUsesErrorPosition
    {
        string GetPositionText(int iPosition);

        string GetContentString(int iPosition, int nLength, bool bWord);

        void Select(Control control, int iPosition);

        int GetSelection(Control control);
    }
}
