// Part of the stand-in for the platform: the sizes of declared variables in the stand-in compiler's precompile context.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    internal partial class PreCompileContext
    {
        public void CalculateVariableSizes(List<ISignature> signatures, List<IVariable> variables, ref List<int> locations)
        {
            if (locations == null)
                locations = new List<int>();
            foreach (IVariable variable in variables)
            {
                int nSize = -1;
                ICompiledType type = variable != null ? variable.Type as ICompiledType : null;
                if (type != null)
                {
                    try
                    {
                        nSize = type.Size(null);
                    }
                    catch (Exception)
                    {
                        nSize = -1;
                    }
                }
                locations.Add(nSize);
            }
        }
    }
}
