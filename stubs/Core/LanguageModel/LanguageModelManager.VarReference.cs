// Part of the stand-in for the platform: the lookup of a variable reference with the further flag of
// ILanguageModelManager9 (its callers all pass true; what it changes is not known from them).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        /// <summary>As the two-argument lookup; the flag changes nothing in the stand-in.</summary>
        public IVarRef GetVarReference(Guid applicationGuid, string stInstancePath, bool bFlag)
        {
            return GetVarReference(applicationGuid, stInstancePath);
        }
    }
}
