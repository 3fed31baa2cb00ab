using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// Data type provider
	/// </summary>
	[TypeGuid("{476E7A2E-5867-46DF-86B3-C12A944BCDDC}")]
	public class TypeProvider : INWLTypeProvider
	{

		#region INWLTypeProvider Members

		private int _nProjectHandle = 0;
		private Guid _guidObject = Guid.Empty;
		private IPreCompileContext _precom = null;
		private IPrecompileScope5 _prescope = null;

		/// <summary>
		/// Initialize
		/// </summary>
		/// <param name="nProjectHandle"></param>
		/// <param name="obj"></param>
		public void Initialize(int nProjectHandle, Guid obj)
		{
			// Call this before any lookup. Until it runs, _precom is null and
			// GetOperandDeclarationInfo returns null.
			_nProjectHandle = nProjectHandle;
			_guidObject = obj;

			ISignature si = SystemInstances.LanguageModelMgr.FindSignature(obj, out _precom);
			// A scope is created only when both the signature and the precompile context are
			// found. Otherwise lookups go through _precom directly.
			if (_precom != null && si != null)
				_prescope = _precom.CreatePrecompileScope(si.ObjectGuid) as IPrecompileScope5;
		}

		private bool GetEnByPropertyOrParam(IBoxTreeBox ibtb)
		{
			// An explicit En value wins. Only when it is unset is the first input parameter name
			// checked, and that name must be exactly "EN", case-sensitive.
			bool? valueEn = (ibtb as IBoxTreeBox5).En;
			if (valueEn != null)
			{
				bool? valueEnProperty = (ibtb as IBoxTreeBox5).En;
				return (bool)valueEnProperty;
			}

			string[] stParams = ibtb.InputParams.Names;
			return (stParams.Length >= 1 && stParams[0] == "EN");
		}

		/// <summary>
		/// Retrieving the declaration information for an operand
		/// </summary>
		/// <param name="iop"></param>
		/// <returns></returns>
		public IIdentifierInfo[] GetOperandDeclarationInfo(IOperand iop)
		{
			IIdentifierInfo[] idents = null;
			// Null means no declaration information. That happens when the operand has no
			// expression, Initialize found no context, or the object Guid is empty.
			if (iop.OperandExpr != null && _precom != null && _guidObject != Guid.Empty)
			{
				if (_prescope != null)
				{
					idents = _prescope.GetIdentifierInfo(iop.OperandExpr);
				}
				else
				{
					if (_precom != null)
					{
						idents = _precom.GetIdentifierInfo(_guidObject, iop.OperandExpr);
					}
				}
			}
			return idents;
		}

		/// <summary>
		/// Checks the declared type of an operand
		/// </summary>
		/// <param name="iop"></param>
		/// <returns></returns>
		private bool? IsBooleanFromDeclaration(IOperand iop)
		{
			IIdentifierInfo[] idents = GetOperandDeclarationInfo(iop);
			if (idents != null && idents.Length > 0 && idents[0].Type != null)
			{
				// Only the first identifier match counts. The comparison ignores case, so "bool"
				// and "SafeBool" both qualify.
				string stDeclaration = idents[0].Type.ToString().ToUpperInvariant();
				if (stDeclaration == "BOOL" || stDeclaration == "SAFEBOOL")
					return true;
				return false; // definetly not true
			}
			// Null means the declaration is unknown, which lets IsBoolean fall back to the
			// embedded type.
			return null;
		}

		/// <summary>
		/// Checks the type stored at the operand
		/// </summary>
		/// <param name="iop"></param>
		/// <returns></returns>
		private bool? IsBooleanFromEmbedded(IOperand iop)
		{
			if (iop.Type != null)
			{
				string stType = iop.Type.ToString().Trim().ToUpperInvariant();
				// A type that is blank after trimming counts as unknown, not as non-boolean.
				if (!String.IsNullOrEmpty(stType))
				{
					if (stType == "BOOL" || stType == "SAFEBOOL")
						return true;
					return false;
				}
			}
			return null;
		}

		/// <summary>
		/// The typ of an operand is testet  
		/// </summary>
		/// <param name="iop"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool IsBoolean(IOperand iop, TypeHandlingMode mode)
		{
			// An unknown result stays null and is reported as false. A mode not handled by the
			// switch also gives false.
			bool? bIsTypeBool = null;

			switch (mode)
			{
				case TypeHandlingMode.Declaration:
					bIsTypeBool = IsBooleanFromDeclaration(iop);
					break;
				case TypeHandlingMode.Embedded:
					bIsTypeBool = IsBooleanFromEmbedded(iop);
					break;
				case TypeHandlingMode.DeclarationFirst:
					bIsTypeBool = IsBooleanFromDeclaration(iop);
					if (bIsTypeBool == null)
						bIsTypeBool = IsBooleanFromEmbedded(iop);
					break;
				case TypeHandlingMode.EmbeddedFirst:
					bIsTypeBool = IsBooleanFromEmbedded(iop);
					if (bIsTypeBool == null)
						bIsTypeBool = IsBooleanFromDeclaration(iop);
					break;
			}

			return bIsTypeBool == true;
		}

		/// <summary>
		/// Checking if it is possible to convert the graphic representation of a FBD network into a LD network 
		/// </summary>
		/// <param name="ibt"></param>
		/// <param name="dm"></param>
		/// <param name="mode"></param>
		/// <param name="bFirst"></param>
		/// <param name="stLegacyBranches"></param>
		/// <returns></returns>
		public bool IsPureLadder(IBoxTree ibt, NWLDisplayMode dm, TypeHandlingMode mode, bool bFirst, string[] stLegacyBranches)
		{
			// Outside LD display mode, nothing counts as pure ladder.
			bool isLD = dm == NWLDisplayMode.Ld;
			if (!isLD)
				return false;

			//Those things that are not allowed inside LD
			if (ibt as IBoxTreeDemux != null)
				return true; // this is a known exception

			//Wired literal FALSE
			IBoxTreeOperand ibto = ibt as IBoxTreeOperand;
			if (ibto != null)
			{
				// An operand whose expression exactly matches one of stLegacyBranches is rejected
				// even if it is BOOL.
				if (stLegacyBranches != null)
				{
					foreach (string s in stLegacyBranches)
					{
						if (s == ibto.Operand.OperandExpr)
							return false;
					}
				}

				//Must be stored in a BOOL variable
				return IsBoolean(ibto.Operand, mode);
			}

			// Assignments never count as pure ladder.
			if (ibt as IBoxTreeAssign != null)
			{
				return false;
			}

			IBoxTreeBox ibtb = ibt as IBoxTreeBox;
			if (ibtb != null)
			{
				// Trimmed upper-case copy for the AND/OR checks. For example, " and" matches "AND"
				// here.
				string stUpperBoxType = ibtb.BoxType.ToUpperInvariant().Trim();
				IBoxTree[] input = (ibtb as IBoxTreeBox).InputItemList;
				IBoxTreeBox6 ibtb6 = ibt as IBoxTreeBox6;

				//Neither MUX or DEMUX are allowed

				// OR and AND operator can modified by FlagsModifier.Or and FlagsModifier.And
				if (stUpperBoxType == "AND"
					|| stUpperBoxType == "OR")
				{
					// An XOR modifier on the box itself rules out a ladder form.
					if ((((IBoxTreeBox)ibt).Flags as IFlags2).Modifier == FlagsModifier.Xor)
						return false;
				}

				if (ibtb6 != null)
				{
					// check if VAR_OUTPUTS are modified (not supported in NWL FBD and NWL LD)
					if (stUpperBoxType == "OR" || stUpperBoxType == "AND")
					{
						for (int i = 0; i < ibtb6.InputFlags.Length; i++)
						{
							if (ibtb6.InputFlags[i].Modifier == FlagsModifier.Xor)
							{
								return false;
							}
							
							// Rising- or falling-edge flags on any input of an AND/OR box also
							// rule out a ladder form.
							if (ibtb6.InputFlags[i].Ftrig || ibtb6.InputFlags[i].Rtrig)
							{
								return false;
							}
						}
					}
				}
				// Special logic for boxes
				if (bFirst && stUpperBoxType == "OR")
				{
					//All pins have to be boolean
					for (int i = 0; i < input.Length; i++)
					{
						// For a top-level OR, only inputs that are operands are checked, and each
						// must be BOOL, looking at the embedded type first. Other inputs are
						// accepted without recursing into them.
						if (input[i].IsOperand() && IsBoolean((input[i] as IBoxTreeOperand).Operand, TypeHandlingMode.EmbeddedFirst) == false)
							return false;
					}
					return true;
				}
				else if (stUpperBoxType == "AND" || stUpperBoxType == "OR")
				{
					if (!bFirst)
					{
						// Nested AND/OR boxes with Negation2 set are rejected. Top-level boxes
						// skip this check.
						if ((((IBoxTreeBox)ibt).Flags as IFlags2).Negation2)  //negation not allowed inside LD or on AND branches
							return false;
					}

					// Example: a top-level AND with inputs a, b, c checks only b and c. A nested
					// AND or OR checks every input.
					int nStart = 0;
					//skip first input in case of AND, after wireing every input is explicit
					if (bFirst && stUpperBoxType == "AND")
						nStart = 1;
					for (int i = nStart; i < input.Length; i++)
					{
						//demux not allowed inside LD
						if (input[i] as IBoxTreeDemux != null)
							return false;

						// Each input is checked recursively as a nested element (bFirst false)
						// with EmbeddedFirst typing, whatever mode the caller passed. A null input
						// fails the whole check.
						if (input[i] == null || IsPureLadder(input[i], dm, TypeHandlingMode.EmbeddedFirst, false, stLegacyBranches) == false)
							return false;

						//demux ist not allowed LD
						if (i > 0 && input[i] as IBoxTreeDemux != null)
							return false;
					}
					return true;
				}
			}

			//Only branches are allowed in LD
			if (ibt as IBoxTreeParallel != null)
				return true;

			// Every other element kind, including boxes other than AND/OR, is not pure ladder.
			return false;
		}

		/// <summary>
		/// Check if a ladder branch is wired.
		/// </summary>
		/// <param name="ibtb"></param>
		/// <param name="dm"></param>
		/// <param name="mode"></param>
		/// <param name="bFirst"></param>
		/// <param name="legacyBranches"></param>
		/// <returns></returns>
		public bool Wired(IBoxTreeBox ibtb, NWLDisplayMode dm, TypeHandlingMode mode, bool bFirst, string[] legacyBranches)
		{
			//Special behavior
			//a box#s EN property is set
			if (GetEnByPropertyOrParam(ibtb))
				return false;

			// A box with EN set is reported as not wired before any ladder check is made.
			// Otherwise the box is checked as a top-level element.
			return IsPureLadder(ibtb, dm, mode, true, legacyBranches);
		}

		#endregion
	}
}
