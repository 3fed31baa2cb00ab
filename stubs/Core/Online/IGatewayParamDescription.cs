// Part of the stand-in for the platform: the description of a gateway driver's parameter and the
// types that a parameter's value has (as the gateway client library passes them, by number).
namespace PELTELOR.ElreVia.Core.Online
{
    public enum ParamType
    {
        ParamInteger = 0,
        ParamDWord = 1,
        ParamShort = 2,
        ParamUnsignedShort = 3,
        ParamChar = 4,
        ParamSignedChar = 5,
        ParamBool = 6,
        ParamAnsiStringSz = 7,
        ParamUnicodeStringSz = 8
    }

    public interface IGatewayParamDescription
    {
        /// <summary>The parameter's id in the gateway's parameters.</summary>
        long Id { get; }

        string Name { get; }

        ParamType ParamType { get; }

        /// <summary>The driver's default value, null where it has none.</summary>
        object Default { get; }
    }

    public interface IGatewayParamDescription2 : IGatewayParamDescription
    {
        /// <summary>Whether the user may change the value.</summary>
        bool ReadOnly { get; set; }
    }
}
