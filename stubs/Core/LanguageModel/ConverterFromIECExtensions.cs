// Part of the stand-in for the platform: the form of IConverterFromIEC.GetInteger that gives the type
// class as an out parameter.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class ConverterFromIECExtensions
    {
        public static void GetInteger(this IConverterFromIEC converter, string stLiteral, ref object value, out TypeClass typeClass)
        {
            typeClass = default(TypeClass);
            converter.GetInteger(stLiteral, ref value, ref typeClass);
        }
    }
}
