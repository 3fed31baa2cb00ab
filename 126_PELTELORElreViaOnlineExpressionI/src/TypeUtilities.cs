/*
 * Supplies the INT, STRING and WSTRING types by scanning each name and parsing it as a type
 * declaration with the language model manager. Nothing is cached, so each property read parses the
 * name again.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.OnlineExpressionInterpreter
{
    /// <summary>The elementary types that the standard library's functions return.</summary>
    internal static class TypeUtilities
    {
        internal static ICompiledType IntType
        {
            get { return Parse("INT"); }
        }

        internal static ICompiledType StringType
        {
            get { return Parse("STRING"); }
        }

        internal static ICompiledType WStringType
        {
            get { return Parse("WSTRING"); }
        }

        private static ICompiledType Parse(string stType)
        {
            return SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false)).ParseTypeDeclaration();
        }
    }
}
