/*
 * Hands out names of the form prefix_N, keeping the next number for each prefix and skipping any
 * name marked invalid, with prefixes and names compared ignoring case.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  internal class UniqueVarNameHelper
  {
    private Dictionary<string, int> _dictPrefixToNextVarNr = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _invalidVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public void InvalidateVarName(string var)
    {
      _invalidVars.Add(var);
    }

    public string GetUniqueVarName(string prefix)
    {
      int iNextVarNr;
      if (!_dictPrefixToNextVarNr.TryGetValue(prefix, out iNextVarNr))
        iNextVarNr = 0;

      string result;

      while(true)
      {
        result = string.Format("{0}_{1}", prefix, iNextVarNr);
        if (!_invalidVars.Contains(result))
          break;

        ++iNextVarNr;
      }

      // Example: prefix "x" with "X_0" invalidated returns "x_1" and stores 2, so the next call
      // for "x" starts at "x_2".
      _dictPrefixToNextVarNr[prefix] = iNextVarNr + 1;

      return result;
    }
  }
}
