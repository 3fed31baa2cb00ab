// Part of the stand-in for the platform: a message position in a unit conversion object: the conversion id, a type or condition flag and the kind's entry.
namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IUnitConversionSourcePosition
    {
        long SetConversionTypePos(int ConversionId, int TypeInfo);

        long SetConditionSettingPos(int ConversionId, int ConditionInfo);

        long Position { get; set; }

        int ConversionId { get; set; }

        int InfoEntry { get; set; }

        bool ConversionType { get; set; }

        bool ConditionSetting { get; set; }
    }
}
