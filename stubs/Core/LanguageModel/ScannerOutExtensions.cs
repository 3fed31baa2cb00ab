// Part of the stand-in for the platform: the forms of IScanner.GetInteger and GetReal that give their results as out
// arguments (the CANopen editors, part 032, call them so).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class ScannerOutExtensions
    {
        public static void GetInteger(this IScanner scanner, IToken token, out ulong ulValue, out bool bNegative, out Operator op, out bool bError)
        {
            ulValue = 0;
            bNegative = false;
            op = default(Operator);
            bError = false;
            scanner.GetInteger(token, ref ulValue, ref bNegative, ref op, ref bError);
        }

        public static void GetReal(this IScanner scanner, IToken token, out double dValue, out Operator op, out bool bError)
        {
            dValue = 0;
            op = default(Operator);
            bError = false;
            scanner.GetReal(token, ref dValue, ref op, ref bError);
        }
    }
}
