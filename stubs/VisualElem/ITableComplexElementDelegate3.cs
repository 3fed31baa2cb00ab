// Part of the stand-in for the platform: the interface ITableComplexElementDelegate3 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface ITableComplexElementDelegate3 : ITableComplexElementDelegate
    {
        int GetColumnCount();
        int GetNextSelectedColumnIndex(int iCurSelectedColumnIndex);
        int GetVisibleRowCount();
        bool IsGEV3_4_4_0();
    }
}
