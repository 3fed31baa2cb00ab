/*
 * Emits an INT array declaration of the element IDs in _ElemIds, tagged with the blob-init and
 * online-change attributes.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
  internal class VisuBlobElemIdInitialization_Textual : VisuBlobElemIdInitialization_Base
  {
    public VisuBlobElemIdInitialization_Textual(string varName)
      : base (varName)
    {
    }

    /// <summary>
    /// Return the variable declaration
    /// </summary>
    /// <returns>Declaration code</returns>
    public string GetVariableDeclaration()
    {
      StringBuilder sb = new StringBuilder(2000);
      sb.AppendLine(string.Format("{{attribute '{0}'}}", CompileAttributes.ATTRIBUTE_BLOBINITCONST));
      sb.AppendLine("{attribute 'init_on_onlchange'}");
      // The upper bound is count minus 1 and never below 0, so an empty list still gives
      // ARRAY[0..0] initialized with 0. For example, IDs 4 and 7 give ARRAY[0..1] OF INT := [4,7].
      sb.AppendLine(string.Format("{0} : ARRAY[0..{1}] OF INT := [{2}];", _stVarName, Math.Max(0, _ElemIds.Count - 1), InitializationValue()));
      return sb.ToString();
    }

    private string InitializationValue()
    {
      if (_ElemIds.Count == 0)
        return "0";

      StringBuilder sb = new StringBuilder(2000);
      for (int i = 0; i < _ElemIds.Count; i++)
      {
        sb.Append(_ElemIds[i]);
        if (i < _ElemIds.Count - 1)
        {
          sb.Append(",");
        }
      }
      return sb.ToString();
    }
  }
}
