// Part of the stand-in for the platform: the image property of a POU (the picture that the graphical
// view of the library manager draws inside the POU's box).
using System.Drawing;

namespace PELTELOR.ElreVia.POUImage
{
    public interface IPOUImageProperty
    {
        Image RenderedImage { get; }

        Image OriginalImage { get; }
        Color TransparencyColor { get; }
    }
}
