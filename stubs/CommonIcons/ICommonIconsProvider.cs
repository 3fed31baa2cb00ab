// Part of the stand-in for the platform: the interface of the common icon provider (part 107), through
// which other parts get shared icons by name.
using System.Drawing;

namespace PELTELOR.ElreVia.CommonIcons
{
    public interface ICommonIconsProvider
    {
        /// <summary>The icon of that name, or null where there is none.</summary>
        Icon GetIcon(string stIconName);
    }
}
