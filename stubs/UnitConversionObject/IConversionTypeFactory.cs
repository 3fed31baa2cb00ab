// Part of the stand-in for the platform: the factory of a kind of unit conversion; the editor offers each loaded factory, ordered by Index.
using System.Drawing;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeFactory
    {
        int Index { get; }

        string Name { get; }

        Icon SmallIcon { get; }

        IConversionType CreateConversionType();
    }
}
