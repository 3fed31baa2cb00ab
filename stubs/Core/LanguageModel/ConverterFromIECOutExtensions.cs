// Part of the stand-in for the platform: the forms of IConverterFromIEC.GetInteger and GetReal that give
// the value and the type class as out parameters.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class ConverterFromIECOutExtensions
    {
        public static void GetInteger(this IConverterFromIEC converter, string stLiteral, out object value, out TypeClass typeClass)
        {
            value = null;
            typeClass = default(TypeClass);
            converter.GetInteger(stLiteral, ref value, ref typeClass);
        }

        public static void GetReal(this IConverterFromIEC converter, string stLiteral, out object value, out TypeClass typeClass)
        {
            value = null;
            typeClass = default(TypeClass);
            converter.GetReal(stLiteral, ref value, ref typeClass);
        }
    }
}
