// Part of the stand-in for the platform: an editor view factory that draws an object's icon from the object's state.
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IHasDynamicComplexIcons
    {
        Image GetSmallComplexIcon(IMetaObjectStub mos);

        Image GetLargeComplexIcon(IMetaObjectStub mos);
    }
}
