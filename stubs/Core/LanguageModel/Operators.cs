// Part of the stand-in for the platform: the older names of the scanner's operators, as far as the parts
// compare them with IScanner.GetOperator (same values as Operator).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public enum Operators
    {
        /// <summary>The dot of a qualified access (a.b).</summary>
        ReferenceAccess = Operator.DOT
    }
}
