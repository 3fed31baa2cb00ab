/*
 * Small data holders for the library editor, plus a helper that decides what the GUI hides.
 * VariableInfo pairs a variable with the name it is inherited from and an editable initial
 * expression. SignatureOrPropertyInfo wraps either a signature or a PropertyInfo, whose getter and
 * setter visibility flags are read once when it is built. VisibilityUtil hands the decision to the
 * language model manager when it implements ILanguageModelManager15, and otherwise applies its own
 * attribute, name and flag checks.
 */
#region Using Directives

using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.LibManEditor
{
	internal class VariableInfo
	{
		#region Fields (instance, public)

		public readonly IVariable Variable;
		public readonly string InheritedFrom;

		public IExpression ExpInitialValue;

		#endregion
		
		#region Constructors (internal)

		internal VariableInfo(IVariable variable, string stInheritedFrom)
		{
			Variable = variable;
			InheritedFrom = stInheritedFrom;
			// The initial expression is copied once from the variable but stays writable, unlike
			// the two readonly fields. The variable has to be non-null, or this dereference
			// throws.
			ExpInitialValue = variable.Initial;
		}
		
		#endregion		
	}

	internal class SignatureOrPropertyInfo
	{
		#region Fields (instance, private)

		private ISignature _signature;
		private PropertyInfo _propertyInfo;
		
		#endregion

		#region Constructors (internal)

		/// <summary>
		/// Each constructor sets just one of the two fields, so the other property returns null.
		/// </summary>
		internal SignatureOrPropertyInfo(ISignature signature)
		{
			_signature = signature;
		}

		internal SignatureOrPropertyInfo(PropertyInfo propertyInfo)
		{
			_propertyInfo = propertyInfo;
		}

		#endregion

		#region Properties (instance, internal)

		internal ISignature Signature
		{
			get
			{
				return _signature;
			}
		}

		internal PropertyInfo PropertyInfo
		{
			get
			{
				return _propertyInfo;
			}
		}
		
		#endregion
	}

	internal class PropertyInfo
	{
		#region Fields (instance, private)

		private IVariable _variable;
		private SignatureFlag _getterVisibility;
		private SignatureFlag _setterVisibility;

		#endregion

		#region Constructors (internal)

		internal PropertyInfo(IVariable variable, ISignature getterSignature, ISignature setterSignature)
		{
			_variable = variable;
			// Both flag sets are extracted here and stored, so the properties below only return
			// the saved values.
			_getterVisibility = Common.ExtractVisibilityFlags(getterSignature);
			_setterVisibility = Common.ExtractVisibilityFlags(setterSignature);
		}

		#endregion

		#region Properties (instance, internal)

		internal IVariable Variable
		{
			get
			{
				return _variable;
			}
		}

		internal SignatureFlag GetterVisibility
		{
			get
			{
				return _getterVisibility;
			}
		}

		internal SignatureFlag SetterVisibility
		{
			get
			{
				return _setterVisibility;
			}
		}

		#endregion
	}
	
	internal static class VisibilityUtil
	{
		#region Methods (static, internal)
		
		internal static bool IsHiddenSignature(ISignature signature, GUIHidingFlags flags)
		{
			ILanguageModelManager15 langMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager15;
			
			// A capable manager's answer is final; the local checks below run only when the cast
			// fails.
			if (langMgr != null) {
				return langMgr.IsHiddenSignature(signature, flags);
			}

			if (signature == null)
				return true;

			// The hide attribute, or a double underscore anywhere in the original name, hides a
			// signature whatever flags are asked for.
			if (signature.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE) || (signature.OrgName.IndexOf("__") >= 0))
				return true;
			
			// Each of the five GUIHidingFlags bits maps to the SignatureFlag of the same name. For
			// example, HF_AMETHOD|HF_PROPERTY checks just those two signature flags.
			SignatureFlag checkFlags = 0;
			if ((flags & GUIHidingFlags.HF_AMETHOD) != 0) {
				checkFlags |= SignatureFlag.HF_AMETHOD;
			}
			if ((flags & GUIHidingFlags.HF_DATATYPE) != 0) {
				checkFlags |= SignatureFlag.HF_DATATYPE;
			}
			if ((flags & GUIHidingFlags.HF_PROPERTY) != 0) {
				checkFlags |= SignatureFlag.HF_PROPERTY;
			}
			if ((flags & GUIHidingFlags.HF_APROPERTY) != 0) {
				checkFlags |= SignatureFlag.HF_APROPERTY;
			}
			if ((flags & GUIHidingFlags.HF_NODEDITFB) != 0) {
				checkFlags |= SignatureFlag.HF_NODEDITFB;
			}

			// If none of the five bits were requested, only the attribute and name rules apply.
			if (checkFlags == 0) {
				return false;
			}

			// A single matching flag on the signature is enough to hide it.
			foreach (Enum e in EnumHelper.GetFlags(checkFlags)) {
				if (signature.GetFlag((SignatureFlag)e)) {
					return true;
				}
			}
			
			return false;
		}

		internal static bool IsHiddenVariable(IVariable var, GUIHidingFlags flags)
		{
			ILanguageModelManager15 langMgr = SystemInstances.LanguageModelMgr as ILanguageModelManager15;
			
			if (langMgr != null) {
				return langMgr.IsHiddenVariable(var, flags);
			}

			if (var == null)
				return true;
			
			VarFlag checkFlags = 0;
			if ((flags & GUIHidingFlags.HF_NODEDIT) != 0) {
				// HF_NODEDIT is the only GUIHidingFlags bit that maps onto a variable flag.
				checkFlags = VarFlag.HF_NODEDIT;
			}
			
			return var.HasAttribute(CompileAttributes.ATTRIBUTE_HIDE) || (var.OrgName.IndexOf("__") >= 0) || var.HasFlag(checkFlags);
		}

		#endregion		
	}
}
