// Part of the stand-in for the platform: the names of the compile attributes ({attribute '...'} pragmas) that the code generators look for.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public static class CompileAttributes
    {
        /// <summary>The POU is a C++ function outside (no return value pointer is passed).</summary>
        public const string ATTRIBUTE_CPPEXTERNAL = "cpp-external";
        /// <summary>The POU is called like a C++ function (return value in registers).</summary>
        public const string ATTRIBUTE_CPPCOMPATIBLE = "cpp-compatible";
    }
}
