// Part of the stand-in for the platform: the interface IAlarmTableComplexElementDelegate2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    public interface IAlarmTableComplexElementDelegate2 : IAlarmTableComplexElementDelegate
    {
        int GetMaximumNumberOfVisibleRows();
        byte GetPriorityFrom();
        byte GetPriorityTo();
    }
}
