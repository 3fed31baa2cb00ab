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
        ParamUnicodeStringSz = 8,
        // The names of the parameter types as the configuration editors read them.
        INT32 = ParamInteger,
        UINT32 = ParamDWord,
        INT16 = ParamShort,
        UINT16 = ParamUnsignedShort,
        UINT8 = ParamChar,
        INT8 = ParamSignedChar,
        BOOL = ParamBool,
        STRING = ParamAnsiStringSz,
        WSTRING = ParamUnicodeStringSz,
        INT64 = 9,
        UINT64 = 10,
        CHAR = 11,
        FLOAT = 12,
        LFLOAT = 13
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

    public static class GatewayParamDescriptionExtensions
    {
        /// <summary>Throws where the value is no value of the parameter's type (null stands for no value).</summary>
        public static void Validate(this IGatewayParamDescription description, object value)
        {
            if (value == null)
                return;
            System.Type type;
            switch (description.ParamType)
            {
                case ParamType.INT8: type = typeof(sbyte); break;
                case ParamType.UINT8: type = typeof(byte); break;
                case ParamType.INT16: type = typeof(short); break;
                case ParamType.UINT16: type = typeof(ushort); break;
                case ParamType.INT32: type = typeof(int); break;
                case ParamType.UINT32: type = typeof(uint); break;
                case ParamType.INT64: type = typeof(long); break;
                case ParamType.UINT64: type = typeof(ulong); break;
                case ParamType.CHAR: type = typeof(char); break;
                case ParamType.FLOAT: type = typeof(float); break;
                case ParamType.LFLOAT: type = typeof(double); break;
                case ParamType.BOOL: type = typeof(bool); break;
                default: type = typeof(string); break;
            }
            if (value.GetType() != type)
                throw new System.ArgumentException(string.Format("The value of the parameter \"{0}\" must be of the type {1}.", description.Name, type.Name));
        }
    }
}
