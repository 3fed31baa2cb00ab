// Part of the stand-in for the platform: the interface IHotkeyInput2 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
using System.Collections.Generic;
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IHotkeyInput2 : PELTELOR.ElreVia.VisualElem.IHotkeyInput
    {
        List<IVisuAccessRightHotkeyInfo> AccessRights { get; set; }
    }
}
