// Part of the stand-in for the platform: a kind of unit conversion whose settings can be read and replaced as a list of values.
using System.Collections.Generic;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeReplacer
    {
        List<string> GetTypeSetting();

        void UpdateTypeSetting(List<string> lstUpdatedValues);
    }
}
