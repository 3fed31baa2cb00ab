// Part of the stand-in for the platform: the progress callback of the visual element repository's long updates
// (part 122 names it; no part defines it): the percentage finished so far.
namespace PELTELOR.ElreVia.VisualElemRepository
{
    public delegate void PercentageLongRunningCallback(int iPercentFinished);
}
