// Part of the stand-in for the platform: the load-and-save options of projects, as far as library
// loading asks them (part 027).
namespace PELTELOR.ElreVia.Core.Objects
{
    public static class LoadAndSaveOptionsHelper
    {
        /// <summary>Whether libraries' language models may be loaded in the background: not in the stand-in,
        /// whose language model manager loads nothing in the background.</summary>
        public static bool EnableBackgroundLoading
        {
            get { return false; }
        }
    }
}
