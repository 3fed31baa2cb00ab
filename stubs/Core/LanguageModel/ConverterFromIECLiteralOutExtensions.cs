// Part of the stand-in for the platform: the form of IConverterFromIEC.GetLiteralValue that gives its results as out
// arguments (the CANopen editors, part 032, call it so).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class ConverterFromIECLiteralOutExtensions
    {
        public static void GetLiteralValue(this IConverterFromIEC converter, string stLiteral, out object value, out TypeClass typeClass)
        {
            value = null;
            typeClass = TypeClass.None;
            converter.GetLiteralValue(stLiteral, ref value, ref typeClass);
        }
    }
}
