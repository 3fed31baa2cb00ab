using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Collects the flat list of the input assistant: each accepted signature (with its qualified
	/// name) and, where the selector takes variables, the variables of the accepted signatures. The
	/// variables of the edited object and of top-level signatures are listed by their own name,
	/// the others qualified by their signature.
	/// </summary>
	internal class FlatSignatureCollector : SignatureCollector
	{
		public FlatSignatureCollector(ISelector selector, InputAssistantScope iasScope, bool bSort)
			: base(selector, iasScope, bSort)
		{
		}

		protected override bool Accept(IAPreCompileContext iapcc)
		{
			return true;
		}

		protected override bool Accept(IAPreCompileContext iapcc, ISignature signature, ISignature signParent, string stQualifier)
		{
			IPreCompileContext pcc = iapcc.PCC;
			if (!CheckSignature(pcc, signature, signParent))
				return false;

			string stQualifiedName = stQualifier.Length > 0 ? stQualifier + "." + signature.OrgName : signature.OrgName;
			if (Selector.signatureCallback != null)
			{
				// As in the structured list: a signature is picked where no variables are asked for.
				bool bSelectable = Selector.variableCallback == null || Selector.GetFlag(SelectorFlags.SignaturesSelectable);
				AddResult(new SignatureInputAssistantItem(_iasScope, iapcc, signature, null, signature.OrgName, stQualifiedName, bSelectable));
			}
			if (Selector.variableCallback != null)
				AddVariables(iapcc, signature, stQualifiedName);
			return true;
		}

		private void AddVariables(IAPreCompileContext iapcc, ISignature signature, string stQualifiedName)
		{
			IPreCompileContext pcc = iapcc.PCC;
			IVariable2[] variables = _iasScope.GetAllVariables(signature, pcc.ApplicationGuid);
			if (variables == null)
				return;
			bool bOwnNames = signature.ObjectGuid == Selector.objectGuid || _iasScope.IsTopLevel(pcc, signature, _signCurrent, false);
			foreach (IVariable variable in variables)
			{
				if (variable.Type == null || !Selector.variableCallback(pcc, signature, variable, signature))
					continue;
				string stName = bOwnNames ? variable.OrgName : stQualifiedName + "." + variable.OrgName;
				AddResult(new VariableInputAssistantItem(iapcc, variable, stName, stName, IsAllowedType(pcc, variable.Type, Selector),
					signature, Selector, Common.IsStructured(variable.Type)));
			}
		}
	}
}
