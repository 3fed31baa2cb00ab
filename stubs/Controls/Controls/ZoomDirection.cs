// Part of the stand-in for the platform: the direction of a zoom step (PELTELOR.ElreVia.Controls.Controls).
namespace PELTELOR.ElreVia.Controls.Controls
{
    public enum ZoomDirection
    {
        In,
        Out,
        Normal
    }
}
