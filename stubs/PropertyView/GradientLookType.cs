// Part of the stand-in for the platform: the gradient kinds of the property view (parts 046 and 064 name them;
// no part defines them). The renderer's names are the same values.
namespace PELTELOR.ElreVia.PropertyView
{
    public enum GradientLookType
    {
        Linear = 0,
        Radial = 1,
        Axial = 2,
        Horizontal = Linear,
        Circular = Radial,
        Intense = Axial
    }
}
