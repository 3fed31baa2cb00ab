// Part of the stand-in for the platform: the exception of the language model utilities (a constant or context
// that the precompile utilities cannot evaluate).
using System;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
    public class LanguageModelUtilitiesException : Exception
    {
        public LanguageModelUtilitiesException(string stMessage)
            : base(stMessage)
        {
        }
    }
}
