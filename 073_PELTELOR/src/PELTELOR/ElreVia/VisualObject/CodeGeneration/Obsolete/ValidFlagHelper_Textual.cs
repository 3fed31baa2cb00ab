/*
 * Produces an assignment of the node's current flag value in hexadecimal, for example dest :=
 * 16#1A for 26, or returns null when the value is zero.
 */
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
  public sealed class ValidFlagHelper_Textual : ValidFlagHelper
  {
    public string OptionalGenerateFlagAssignment(IBasicTypeNode node, string stAssignDest)
    {
      int iFlag = GetCurrentFlagValue(node);
      if (iFlag != 0)
      {
        return string.Format("{0} := 16#{1:X}", stAssignDest, iFlag);
      }
      return null;
    }
  }
}
