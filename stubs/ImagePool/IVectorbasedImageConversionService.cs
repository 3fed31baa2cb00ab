// Part of the stand-in for the platform: the service that renders a vector image file (SVG) to a bitmap
// (part 121 asks for it by GUID; no part defines it), as far as 121 uses it.
using System.Drawing;

namespace PELTELOR.ElreVia.ImagePool
{
    public interface IVectorbasedImageConversionService
    {
        Image RenderVectorImageIntrinsicSize(string stPath);

        Image RenderVectorImage(string stPath, Size size, ImageScalingMode scalingMode);
    }
}
