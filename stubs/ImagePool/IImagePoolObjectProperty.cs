// Part of the stand-in for the platform: the interface IImagePoolObjectProperty of the visualization (part 073 names it; no part
// defines it), as far as it is used.
namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolObjectProperty
    {
        /// <summary>Only the images that the visualizations use go to the device.</summary>
        bool DownloadOnlyUsedImages { get; set; }
    }
}
