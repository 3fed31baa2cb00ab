// Part of the stand-in for the platform: a kind of unit conversion that takes the settings of the older (V2) conversions.
namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IImportV2TypeSettings
    {
    }
}
