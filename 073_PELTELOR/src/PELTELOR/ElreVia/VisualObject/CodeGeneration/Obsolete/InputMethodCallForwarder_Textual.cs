/*
 * Builds a single textual call statement, such as prefix.Method(a, b);, that forwards an input
 * event method to a complex input's method. The wrapper given at construction picks the input
 * method to call. InputsFbUtil supplies the variables that the calling method declares. The
 * arguments are those caller variable names that match the target method's input or in-out
 * variables, taken in the target's variable order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Generates calls of input classes methods in textual languages
	/// </summary>
  internal class InputMethodCallForwarder_Textual
	{
		#region ctors

		public InputMethodCallForwarder_Textual(ComplexInputFbWrapper wrapper)
		{
			if (wrapper == null)
			{
				throw new ArgumentNullException("wrapper");
			}
			_wrapper = wrapper;
		}
	
		#endregion
		#region Code Generation

		public string ForwardCall(string stInstancePrefix, string stMethodCalling)
		{
			if (stMethodCalling == null)
			{
				throw new ArgumentNullException("stMethodCalling");
			}
			IVisualElementInputMethod methodcall = _wrapper.GetMethodInfoToCallInEventMethod(stMethodCalling);
			System.Diagnostics.Debug.Assert(methodcall != null);

			StringBuilder sb = new StringBuilder(200);
			if (stInstancePrefix != null)
			{
				sb.Append(stInstancePrefix);
				// A null prefix gives an unqualified call, and a prefix that already ends in a dot
				// does not get a second one.
				if (!stInstancePrefix.EndsWith("."))
				{
					sb.Append('.');
				}
			}
			StringBuilder sbParams = new StringBuilder(200);

			IVisualElementInputVariable[] inputs = GetInputsToCall(methodcall);
			bool bFirstVarAdded = true;

      foreach (IVisualElementInputVariable iv in inputs)
      {
        foreach (VarInfo var in InputsFbUtil.GetMethodVariables(stMethodCalling))
        {
          // An input matches a caller variable by case-insensitive name. It also matches when the
          // caller variable is InputsFbUtil's owning-element variable and the input has the
          // OwningElement attribute. Only the first match for each input is added, and an input
          // with no match is left out of the argument list.
          if (string.Compare(iv.Name, var.name, StringComparison.OrdinalIgnoreCase) == 0
            || String.Compare(var.name, InputsFbUtil.OwningElemVariable, StringComparison.OrdinalIgnoreCase) == 0 && iv.HasAttribute("OwningElement"))
          {
            if (!bFirstVarAdded)
            {
              sbParams.Append(", ");
            }
            sbParams.Append(var.name);
            bFirstVarAdded = false;
            break;
          }
        }
      }

    sb.AppendFormat("{0}({1});", methodcall.MethodName, sbParams.ToString());

		return sb.ToString();
		}

		private static IVisualElementInputVariable[] GetInputsToCall(IVisualElementInputMethod mth)
		{
			List<IVisualElementInputVariable> lstInputs = new List<IVisualElementInputVariable>();
			foreach (IVisualElementInputVariable iv in mth.Variables)
			{
				if (iv.VariableType == Operator.VarInput || iv.VariableType == Operator.VarInOut)
				{
					lstInputs.Add(iv);
				}
			}
			return lstInputs.ToArray();
		}
		#endregion
		
		private ComplexInputFbWrapper _wrapper;
	}
}
