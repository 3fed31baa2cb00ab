using System;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// A variable of a signature and, for an inherited one, the name of the base it comes from.
	/// </summary>
	internal class VariableInfo
	{
		public readonly IVariable Variable;
		public readonly string InheritedFrom;

		internal VariableInfo(IVariable variable, string stInheritedFrom)
		{
			Variable = variable;
			InheritedFrom = stInheritedFrom;
		}
	}

	/// <summary>
	/// Whether the input assistant hides a signature or variable: those marked with the attribute
	/// 'hide' and the compiler's own (a name holding "__").
	/// </summary>
	internal static class VisibilityUtil
	{
		internal static bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags)
		{
			if (signature == null)
				return true;
			return signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE) || signature.OrgName.IndexOf("__") >= 0;
		}

		internal static bool IsHiddenVariable(IVariable var, GUIHidingFlags flags)
		{
			if (var == null)
				return true;
			return var.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE) || var.OrgName.IndexOf("__") >= 0;
		}
	}
}
