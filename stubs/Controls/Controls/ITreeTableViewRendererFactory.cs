// Part of the stand-in for the platform: a factory of the renderers of tree table view cells, as a property
// item of the grid holds it (PELTELOR.ElreVia.Controls.Controls; part 046 names it, no part calls it).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public interface ITreeTableViewRendererFactory
    {
    }
}
