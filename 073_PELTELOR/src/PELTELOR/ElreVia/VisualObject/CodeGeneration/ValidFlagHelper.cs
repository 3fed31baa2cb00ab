/*
 * Gathers a flag bitmask from basic nodes whose values trigger animation and gives it out once, at
 * the next node marked as flag variable. The caller first passes each contributing node to
 * OptionalCalculateFlagValue and then asks at the flag variable node through GetCurrentFlagValue
 * or OptionalGenerateFlagAssignment. Reading the value there resets it to zero, so each flag
 * variable gets only the flags gathered since the previous one.
 */
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// An <see cref="IValidFlagHelper"/> works with <see cref="IBasicTypeNode"/>s indepently from each other. It is therefore needed to inform it about
	/// the current node<br></br>
	/// This class just accepts <see cref="IBasicTypeNode.Value"/>s from ConstValue and InputConnection and this only when the node has attribute
	/// "FlagVariable"  and "FlagValue" or "FlagOffset" and "FlagBase" defined.
	/// </summary>
	[TypeGuid("{58734E85-F1D9-471e-BFA2-52E1E055FEDC}")]
	public class ValidFlagHelper : IValidFlagHelper
	{
		/// <summary>
		/// Zero means no flag has been gathered since the last read.
		/// </summary>
		private int _iCurrentFlagValue;

		#region IValidFlagHelper Members

		public void OptionalCalculateFlagValue(IBasicTypeNode node)
		{
            if (!UsedAnimationUtilitiy.NodeTriggersAnimation(node, false))
				return;
				
			// -1 marks "no flag"; it also comes back from GetFlagValueFromText for text that is
			// not a number, so such attributes add nothing.
			int iFlagValue = -1;
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerFlagValue, "FlagValue"))
			{
				string stFlagValue = node.Attributes.GetAttributeValue("FlagValue");
				Debug.Assert(null != stFlagValue);
				iFlagValue = GetFlagValueFromText(stFlagValue);
			}
			else if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerFlagOffset, "FlagOffset")
				&& Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerFlagBase, "FlagBase"))
			{
				string stFlagBase = node.Attributes.GetAttributeValue("FlagBase");
				string stFlagOffset = node.Attributes.GetAttributeValue("FlagOffset");
				Debug.Assert(stFlagBase != null && stFlagOffset != null);
				int iFlagBase = GetFlagValueFromText(stFlagBase);
				int iFlagOffset = GetFlagValueFromText(stFlagOffset);
				// Example: FlagBase 2 and FlagOffset 4 give 8; a zero or unparsed factor leaves
				// -1.
				if (iFlagBase > 0 && iFlagOffset > 0)
				{
					iFlagValue = iFlagBase * iFlagOffset;
				}
			}
			if (iFlagValue != -1)
			{
				// Both branches give the same result, because ORing into zero equals assigning;
				// e.g. 8 then 1 gives 9.
				if (_iCurrentFlagValue == 0)
				{
					_iCurrentFlagValue = iFlagValue;
				}
				else
				{
					_iCurrentFlagValue |= iFlagValue;
				}
			}
		}

		public int GetCurrentFlagValue(IBasicTypeNode node)
		{
			int iFlag = 0;
			// Nodes without FlagVariable get 0 and leave the gathered value in place for a later
			// flag variable.
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MarkerFlagVar, "FlagVariable"))
			{
				if (_iCurrentFlagValue != 0)
				{
					iFlag = _iCurrentFlagValue;
					_iCurrentFlagValue = 0;
				}
			}
			return iFlag;
		}
		#endregion

		internal IStatement OptionalGenerateFlagAssignment(IBasicTypeNode node, LazyDuplicateExpression curAccess, LanguageModelHelper lmHelp)
		{
			Debug.Assert(node != null, "node != null");
			Debug.Assert(curAccess != null, "curAccess != null");
			Debug.Assert(lmHelp != null, "lmHelp != null");
			int flag = GetCurrentFlagValue(node);
			// Returns null when no flag is pending, so no assignment is generated.
			if (flag != 0)
			{
				// Assigns the gathered value as an integer literal to a duplicate of the current
				// access expression.
				return lmHelp.Builder.CreateAssignmentStatement(null
					, lmHelp.Duplicate<IExpression>(curAccess.DuplicatedExpression)
					, lmHelp.Builder.CreateLiteralExpression(null, flag));
			}
			return null;
		}

		#region private helperfunction
		private int GetFlagValueFromText(string stText)
		{
			try
			{
				ulong uli;
				bool bLongLong, bNegative;
				Operator op;
				int iCode;
				uli = 0;
				// The text must begin with a number token; otherwise, or if the scanner throws,
				// the result is -1.
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText, false, false, false, false);
				if ((int)(scanner.Match(TokenType.Number, true, out IToken tokenNumber)) > 0)
				{
					Debug.Assert(null != tokenNumber);
					scanner.GetInteger(tokenNumber, out uli, out bNegative, out op, out bLongLong);
					iCode = (int)uli;
				}
				else
				{
					iCode = -1;
				}
				return iCode;
			}
			catch
			{
				return -1;
			}
		}
		#endregion
	}
}
