// Part of the stand-in for the platform: the IEC 61131-3 languages (keyword and operator tables of the scanner).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum IECLanguage
    {
        ST,
        IL,
        LD,
        FBD,
        SFC,
        CFC
    }
}
