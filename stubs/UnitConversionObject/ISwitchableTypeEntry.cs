// Part of the stand-in for the platform: an entry of a switchable unit conversion: the conversion it refers to and the value that selects it.
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface ISwitchableTypeEntry : IGenericObject
    {
        int EntryId { get; set; }

        string RefConversionName { get; set; }

        string SwitchConditionValue { get; set; }
    }
}
