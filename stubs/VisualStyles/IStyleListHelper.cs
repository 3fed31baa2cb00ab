// Part of the stand-in for the platform: the interface IStyleListHelper of the visualization styles (part 121 implements it,
// 114 and 122 use it; no part defines it), as far as the parts use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IStyleListHelper
    {
    }
}
