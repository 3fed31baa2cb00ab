// Part of the stand-in for the platform: the language model manager's members that the visualization elements
// (part 064) read: all precompile contexts, the signatures of all of them as one scope, an application's
// context by the names of its device and itself.
using System;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public IPreCompileContext[] PrecompileContexts
        {
            get { return AllPreCompileContexts(true, true); }
        }

        public IScope GlobalSignatures(bool bWithImplicit)
        {
            Scope scope = new Scope();
            foreach (IPreCompileContext context in AllPreCompileContexts(true, bWithImplicit))
            {
                if (context.AllSignatures != null)
                    scope.Signatures.AddRange(context.AllSignatures.Where(sign => sign != null && !scope.Signatures.Contains(sign)));
            }
            return scope;
        }

        public Guid GetCompileContextGuidByName(string stDevice, string stApplication)
        {
            return GetApplicationGuidByName(stDevice + "." + stApplication);
        }
    }
}
