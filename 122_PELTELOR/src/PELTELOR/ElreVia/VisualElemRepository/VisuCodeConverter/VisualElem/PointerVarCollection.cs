/*
 * Collects a signature's pointer variables that carry a given attribute, including those nested in
 * user-defined structures and those inherited from base signatures, and maps each one's dotted
 * path to its data type code. The constructor runs two steps in fixed order:
 * DetermineAllSignatureVariables fills the variable list, then DetermineDataTypes reads that list
 * to fill the path-to-type dictionary that TryGetType queries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuCodeConverter.VisualElem
{
	/// <summary>
	/// Provides special handling for defined Variables (in Signature) that describe TargetPointerNodes and SourcePointerNodes.
	/// </summary>
	internal sealed class PointerVarCollection
	{
		/// <summary>
		/// Attribute name a pointer variable must carry to be recorded.
		/// </summary>
		private string _stAttributeFilter;
		private List<PointerVarCollection.VariableInfo> _lstVariables;
		private Dictionary<string, string> _htDatatypes;

		internal PointerVarCollection(ISignature signature, IConverterContext converterContext, string stAttributeFilter)
		{
			_stAttributeFilter = stAttributeFilter;
			_lstVariables = new List<VariableInfo>();

			// Keys ignore case, so "inst.pTarget" and "Inst.PTARGET" hit the same entry.
			_htDatatypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			DetermineAllSignatureVariables(signature, converterContext.CompileContext, converterContext.IdentifierGenerator, string.Empty);
			DetermineDataTypes(converterContext);
		}

		/// <summary>
		/// Returns false, with stType null, for any path that was not recorded.
		/// </summary>
		internal bool TryGetType(string stQualifiedParentNodeName, out string stType)
		{
			return (_htDatatypes.TryGetValue(stQualifiedParentNodeName, out stType));
		}

		/// <summary>
		/// Walks the given signature and then its chain of base signatures; for a user-defined
		/// variable it recurses into the structure's signature with the prefix extended by the
		/// normalized name and a dot, so pointer p inside structure variable s yields "s.p".
		/// </summary>
		private void DetermineAllSignatureVariables(ISignature signature, ICompileContext comcon, IIdentifierGenerator identifierGenerator, string stOwnerPrefix)
		{
			Debug.Assert(null != signature, "sign != null");
			Debug.Assert(null != comcon, "comcon != null");
			Debug.Assert(null != stOwnerPrefix, "stOwnerPrefix != null");

			// look in whole stack (signature + derivates)
			while (null != signature)
			{
				// check all variables
				foreach (IVariable var in signature.All)
				{
					// Variables of any other type class are skipped entirely.
					if ((TypeClass.Pointer == var.Type.Class || TypeClass.Userdef == var.Type.Class))
					{
						// get normalized signature for compare the variable name
						string stNormalized = identifierGenerator.GetNormalizedIdentifier(var.OrgName, IdentifierType.Variable);

						// only add the pointer variable
						if ((TypeClass.Pointer == var.Type.Class) && (var.HasAttribute(_stAttributeFilter)))
						{
							// The signature stored is the one that declares the variable, possibly
							// a base or structure signature, which the signature-based type lookup
							// needs later.
							_lstVariables.Add(new VariableInfo((stOwnerPrefix + stNormalized), var, signature));
						}

						// determine also contained structures
						if (TypeClass.Userdef == var.Type.Class)
						{
							IUserdefType userType = var.Type as IUserdefType;
							// A signature id of -1 means there is no structure signature to
							// descend into.
							if (null != userType && -1 != userType.SignatureId)
							{
								// get structure recursive
								ISignature subSign = comcon.GetSignatureById(userType.SignatureId);
								this.DetermineAllSignatureVariables(subSign, comcon, identifierGenerator, stOwnerPrefix + stNormalized + ".");
							}
						}
					}
				}

				// check for derivate (in stack) to get all signature based variables
				if (-1 == signature.BaseSignatureId)
				{
					// A base id of -1 ends the walk up the inheritance chain.
					signature = null;
				}
				else
				{
					signature = comcon.GetSignatureById(signature.BaseSignatureId);
				}
			}
		}

		/// <summary>
		/// For each recorded variable an explicitly overridden data type wins; the signature-aware
		/// IUtilities2 overloads are used when available, otherwise the plain ones, and the type
		/// factory's code is the fallback.
		/// </summary>
		private void DetermineDataTypes(IConverterContext converterContext)
		{
			// variables
			IUtilities utils = converterContext.Utilities;
			IUtilities2 utils2 = utils as IUtilities2;
			foreach (VariableInfo info in this._lstVariables)
			{
				string stType = null;
				bool bExplicitDataTypeFound = false;
				if (null == utils2)
				{
					// check for explicit datatype
					if (utils.IsExplicitlyOverridenDatatype(converterContext, info.m_Variable))
					{
						bExplicitDataTypeFound = true;
						stType = utils.GetDataType(converterContext, info.m_Variable);
					}
				}
				else
				{
					// based on signatures
					if (utils2.IsExplicitlyOverridenDatatype(converterContext, info.m_Variable, info.m_Signature))
					{
						bExplicitDataTypeFound = true;
						stType = utils2.GetDataType(converterContext, info.m_Variable, info.m_Signature);
					}
				}
				if (!bExplicitDataTypeFound)
				{
					// otherwise take standard data type
					IDataType type = converterContext.DataTypeFactory.GetDataType(info.m_Variable.Type);
					stType = type.GetCode(converterContext);
				}

				// When paths collide, case-insensitively, the first recorded variable keeps its
				// type; derived signatures are walked before their bases, so their variables come
				// first.
				if (!_htDatatypes.ContainsKey(info.m_CompletePath))
				{
					_htDatatypes.Add(info.m_CompletePath, stType);
				}
			}
		}
	
		[DebuggerDisplay("{m_CompletePath}")]
		private class VariableInfo
		{
			internal string m_CompletePath;
			internal IVariable m_Variable;
			internal ISignature m_Signature;
			internal VariableInfo(string completePath, IVariable variable, ISignature signature)
			{
				m_CompletePath = completePath;
				m_Variable = variable;
				m_Signature = signature;
			}
		}
	}
}
