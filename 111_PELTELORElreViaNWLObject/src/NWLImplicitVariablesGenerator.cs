/*
 * Works out which items of an IL network or a box-tree network need an implicit variable, and
 * records each one in an ImplicitVariablesList as the owning action's name (or null), an item id
 * and an index. The constructors do all the work, and Vars only hands out the result afterwards.
 * The IL constructor walks the lines in order. Flags track whether a value has been loaded and
 * whether it was stored, and a stack saves that state across parentheses. The box-tree constructor
 * visits the tree with this object as visitor. The visit methods share two pieces of state:
 * _bTopLevelElement marks the root element, and _ibtaTopLevel holds a root assignment while its
 * right-hand side is visited.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.NWLObject
{
	/// <summary>
	/// An instance is single-use: the visit methods are meant to run only as callbacks of
	/// ibt.Visit(this) inside the box-tree constructor.
	/// </summary>
	public class NWLImplicitVariablesGenerator : IBoxTreeVisitor4, IBoxTreeVisitor3, IBoxTreeVisitor2, IBoxTreeVisitor
	{
		/// <summary>
		/// Each entry is added with the action name (null when the owner is not an action), an item
		/// id and an index that is usually 0.
		/// </summary>
		private ImplicitVariablesList _implVars = new ImplicitVariablesList();

		private INWLImplementationObject _implObj = null;
		/// <summary>
		/// True only until the first element of the box tree is entered; the visit methods clear
		/// it, so only the root sees it set.
		/// </summary>
		private bool _bTopLevelElement = false;
		private string _stActionName = null;

		/// <summary>
		/// Set by VisitAssign only for the root assignment, just before its right-hand value is
		/// visited, so that a box directly below it can see it; VisitBox, VisitDemux and
		/// Visit(IBoxTreeParallel) clear it.
		/// </summary>
		private IBoxTreeAssign _ibtaTopLevel = null;

		/// <summary>
		/// One entry per open "(" in the IL text, holding the flag state to restore at the matching
		/// ")".
		/// </summary>
		private LStack<ILStackEntry> _stack = new LStack<ILStackEntry>();

		/// <summary>
		/// Creates an instance of an NWLImplicitVariablesGenerator for a complete IL-Network.
		/// </summary>
		/// <param name="inwil">The IL-Network to analyze.</param>
		/// <param name="implObj">The optional parent nwl implementation object.</param>
		/// <remarks>The constructor generates the list of needed implicit variables.</remarks>
		public NWLImplicitVariablesGenerator(INetworkWithIL inwil, INWLImplementationObject implObj)
			: this(implObj)
		{
			// Only an action owner contributes a name to the entries; every other owner, or no
			// owner, leaves _stActionName null.
			if (_implObj != null && _implObj.OwnerObject != null && typeof(IActionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
			{
				_stActionName = _implObj.OwnerObject.MetaObject.Name;
			}
			else
			{
				_stActionName = null;
			}

			_implVars.RemoveAll();
			// IL networks owned by a transition get no implicit variables, so the list stays
			// empty.
			if (_implObj != null && _implObj.OwnerObject != null && typeof(ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
			{
				return;
			}
			// bStatementFound means a value is loaded and not yet consumed, bAssignmentFound means
			// that value was stored, bCallFound means a CAL is still open until a ")" postfix, and
			// bStatementAfterInFixOperator is restored when a ")" closes an operator that opened
			// with "(".
			bool bCallFound = false;
			bool bStatementFound = false;
			bool bAssignmentFound = false;
			bool bStatementAfterInFixOperator = false;

			// The scanner starts with empty text and is re-initialized with each operator further
			// down, to test whether its first token is an assignment operator.
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);

			for (int i = 0; i < inwil.ILLineCount; ++i )
			{
				IILStatement stmt = inwil.GetILLine(i);

				string stOperator = string.Empty;
				string stOperand = string.Empty;

				if (stmt.Operator != null) 
				{
					// Operators are upper-cased and trimmed so that, for example, "ld " matches
					// "LD".
					stOperator = stmt.Operator.ToUpperInvariant().Trim();
				}

				if (stmt.Operand != null && stmt.Operand.OperandExpr != null) 
				{
					stOperand = stmt.Operand.OperandExpr.Trim();
				}


				//EOL-commentline, EOL comment, emptyline
				if (stOperator == "" && !(stmt.Operand != null && stmt.Operand.OperandExpr != null && stmt.Operand.OperandExpr.TrimEnd() != "") && 
					!(stmt.PreFix != null && stmt.PreFix.TrimEnd() != ""))
				{
					// Lines with no operator, no non-blank operand and no non-blank prefix are
					// skipped without changing any flag.
					continue;
				}

				// Simple statement operators
				if ((stOperator == "LD") || (stOperator == "LDN"))
				{
					// A load starts a new value, and any earlier store no longer counts.
					bStatementFound = true;
					bAssignmentFound = false;
				}
				else if ((stOperator == "ST") || (stOperator == "STN") || 
					(stOperator == "S") || (stOperator == "R"))
				{
					bAssignmentFound = true;
				}
				else if ((stOperator == "JMP") || (stOperator == "RET"))
				{
					// A jump or return that takes a value which was loaded but never stored
					// records the line id. For example, "LD a" then "JMP l" records an entry,
					// while "LD a", "ST b", "JMP l" does not.
					if (bStatementFound && !bAssignmentFound)
					{
						_implVars.Add(_stActionName, stmt.Id, 0);
					}
					bAssignmentFound = false;
					bStatementFound = false;
				}
				else if ((stOperator == "JMPC") || (stOperator == "JMPCN") || 
					(stOperator == "RETC") || (stOperator == "RETCN"))
				{
					// Conditional jumps and returns consume the value as their condition and never
					// record an entry.
					bAssignmentFound = false;
					bStatementFound = false;
				}
				else if (stOperator == "CAL")
				{
					// CAL records like JMP does and also marks a call as pending.
					if (bStatementFound && !bAssignmentFound)
					{
						_implVars.Add(_stActionName, stmt.Id, 0);
					}
					bCallFound = true;
					bAssignmentFound = false;
					bStatementFound = false;
				}
				else if ((stOperator == "CALC") || (stOperator == "CALCN"))
				{
					bCallFound = true;
					bAssignmentFound = false;
					bStatementFound = false;
				}
				// Compound statements
				else if ((stmt.PreFix == ":=") || (stmt.PreFix == "=>") )
				{
					//No action, connot happen;
				}
				else if (stmt.PreFix == ")")
				{
					// On ")" the flags saved at the matching "(" come back; with an empty stack
					// the flags stay unchanged.
					if (_stack.Count > 0)
					{
						ILStackEntry entry = _stack.Pop();
						bStatementFound = !String.IsNullOrEmpty(entry.CurrentLine);
						bStatementAfterInFixOperator = !String.IsNullOrEmpty(entry.LastInFixOperator);
						bAssignmentFound = !String.IsNullOrEmpty(entry.LastAssign);
					}
				}
				else if (stOperator == "")				// No operator or function call
				{
					if (stmt.PreFix == "(")
					{
						// A "(" with no operator saves the current state and then starts a nested
						// value that counts as loaded.
						if (!bStatementAfterInFixOperator)
						{
							bStatementFound = true;
						}
						ILStackEntry entry = new ILStackEntry(bStatementFound ? "statement" : string.Empty, bStatementAfterInFixOperator ? "lastinfix" : string.Empty, bAssignmentFound ? "assigned" : string.Empty, false);
						_stack.Push(entry);
						bStatementAfterInFixOperator = false;
						bStatementFound = true;
						bAssignmentFound = false;
					}
					// A line with only an operand also counts as a loaded value.
					bStatementFound = true;
				}
				else if (stOperator.Length > 0)
				{
					if (stmt.PreFix == "(")
					{
						if (!bStatementAfterInFixOperator)
						{
							bStatementFound = true;
						}
						// With an operator such as "AND(", the operator is saved as
						// LastInFixOperator, so the matching ")" sets
						// bStatementAfterInFixOperator; the nested value counts as loaded only if
						// an operand follows the "(".
						ILStackEntry entry = new ILStackEntry(bStatementFound ? "statement" : string.Empty, stOperator, bAssignmentFound ? "assigned" : string.Empty, false);
						_stack.Push(entry);
						bStatementAfterInFixOperator = false;
						bStatementFound = !String.IsNullOrEmpty(stOperand);
						bAssignmentFound = false;
					}
					else
					{
						bStatementFound = true;
						scanner.Initialize(stOperator);
						IToken token;
						// Any other operator loads a value; if its first token scans as an
						// assignment operator, the value also counts as stored.
						if (scanner.GetNext(out token) == TokenType.AssignOperator)
						{
							bAssignmentFound = bStatementFound;
						}
					}
				}

				// close a pending CAL, CALC, CALCN after the binary operator expression after the ')'
				if (stmt.PostFix == ")")
				{
					// A ")" postfix closes a pending CAL, CALC or CALCN and clears the flags, so
					// this value records no entry.
					if (bCallFound)
					{
						bCallFound = false;
						bAssignmentFound = false;
						bStatementFound = false;
					}
				}

			}
			// A value still unstored after the last line records an entry under the network id
			// rather than a line id.
			if (bStatementFound && !bAssignmentFound)
			{
				_implVars.Add(_stActionName, inwil.Id, 0);
			}
		}

		/// <summary>
		/// Creates an instance of an NWLImplicitVariablesGenerator for a complete NWL.
		/// </summary>
		/// <param name="ibt">The NWL to analyze.</param>
		/// <param name="implObj">The optional parent nwl implementation object.</param>
		/// <remarks>The constructor generates the list of needed implicit variables.</remarks>
		public NWLImplicitVariablesGenerator(IBoxTree ibt, INWLImplementationObject implObj)
			: this(implObj)
		{
			// Set before the visit so that the first element visited knows it is the root.
			_bTopLevelElement = true;
			_ibtaTopLevel = null;

			if (_implObj != null && _implObj.OwnerObject != null && typeof(IActionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
			{
				_stActionName = _implObj.OwnerObject.MetaObject.Name;
			}
			else
			{
				_stActionName = null;
			}

			_implVars.RemoveAll();
			// Transitions are skipped only for compiler versions before V3_4_2_0; from then on
			// they are analysed like other owners.
			if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_2_0)
			{
				if (_implObj != null && _implObj.OwnerObject != null && typeof(ITransitionObject).IsAssignableFrom(_implObj.OwnerObject.GetType()))
				{
					return;
				}
			}
			ibt.Visit(this);
		}


		/// <summary>
		/// The constructor to create an instance of an NWLImplicitVariablesGenerator.
		/// </summary>
		/// <param name="implObj">The optional parent nwl implementation object.</param>
		private NWLImplicitVariablesGenerator(INWLImplementationObject implObj)
		{
			_implObj = implObj;
		}
			
		/// <summary>
		/// Accesses the generated list of needed variables.
		/// </summary>
		public ImplicitVariablesList Vars
		{
			get { return _implVars; }
		}

		#region IBoxTreeVisitor2 Members

		public void VisitOperand(IBoxTreeOperand ibto)
		{
			// no action yet
		}

		public void VisitBox(IBoxTreeBox ibtb)
		{
			IBoxTree[] aInputs = ibtb.InputItemList;
			IOperand[] aOutputs = ibtb.Outputs.List;

			// The entry state is saved here because the code below clears both fields before
			// visiting inputs.
			bool bSavTopLevel = _bTopLevelElement;

			IBoxTreeAssign ibtaSavTopLevel = _ibtaTopLevel;
			_ibtaTopLevel = null;

			bool bIsFunctionCall = Common.OperatorLikeCall(ibtb);
			bool bIsFCAssignedENinOLDxx = ibtb.CallType == Operator.AssignParameter && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0;

			bool bEnInput = Common.GetEnByPropertyOrParam(ibtb);
			bool bEnOutput = Common.GetEnoByPropertyOrParam(ibtb);
			bool bBothEN = bEnInput && bEnOutput;

			int nInputNWLOperatorIndex = 0;		// CALL has 1 input for NWL-Operators

			// In version range B, a box directly under the root assignment that has EN but no ENO
			// records its id, unless it is a comparison operator.
			if (Common.InVersionsRangeB(Common.CompilerVersionManager.CompilerVersionToUse()) 
				&& (ibtaSavTopLevel != null))
			{
				if (bEnInput && !bEnOutput)
				{
					if (!Common.IsComparisonOperator(ibtb))
					{
						_implVars.Add(_stActionName, ibtb.Id, 0);
					}
				}
			}

			if (bEnInput)
			{
				// With EN, input 0 is the EN input and is visited first, so the later input loops
				// start at 1.
				nInputNWLOperatorIndex = 1;		// CALL has 1 input for NWL-Operators
				_bTopLevelElement = false;
				aInputs[0].Visit(this);
			}

			{
				int? nNWLOperatorIndex = Common.GetBoxMainOutputIndex(ibtb);

				if (bBothEN)
				{
					// With both EN and ENO, each null output from index 1 on adds one entry with
					// the box id; for example, outputs [x, null, null] add two.
					for (int i = 1; i < aOutputs.Length; ++i)
					{
						if (aOutputs[i] == null)
						{
							_bTopLevelElement = false;
							_implVars.Add(_stActionName, ibtb.Id, 0);
						}
					}
				}

				if (bEnOutput)
				{
					if (bSavTopLevel && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
					{
						_implVars.Add(_stActionName, ibtb.Id, 0);
					}
				}

				// Because && binds tighter than ||, this branch runs for call-like boxes with
				// OperatorInfo, or for the AssignParameter case from V3_4_1_0 on.
				if (bIsFunctionCall && ((BoxTreeBox)ibtb).OperatorInfo != null || bIsFCAssignedENinOLDxx)
				{
					if (bSavTopLevel)
					{
						// A root call with no outputs, or with one null output, records its id,
						// except a JumpIfFalse box from V3_4_1_0 on.
						if ((aOutputs.Length == 0) || (aOutputs.Length == 1 && aOutputs[0] == null))
						{
							_bTopLevelElement = false;
							if ( !(Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0 && ibtb.CallType == Operator.JumpIfFalse ) )   // #3-327141:: if it's a JMPC with UNUSED ENO-output do not gen a var
							{
							_implVars.Add(_stActionName, ibtb.Id, 0);
						}
					}
					}
					if (bBothEN && ibtb.Outputs.List.Length > 1)
					{
						IOperand invoutop = ibtb.Outputs.List[1];
						if (invoutop != null)
						{
							// A second output that is blank or starts with "?" records an entry
							// under that operand's id.
							if (invoutop.OperandExpr.Trim().StartsWith("?") || invoutop.OperandExpr.Trim() == "")
							{
								_implVars.Add(_stActionName, invoutop.Id, 0);
							}
						}
					}
					_bTopLevelElement = false;
					// Call boxes visit every input after EN, including empty operands, and return
					// without taking the general path below.
					for (int i = nInputNWLOperatorIndex; i < aInputs.Length; ++i)
					{
						aInputs[i].Visit(this);
					}
					return;
				}

				_bTopLevelElement = false;

				if (bBothEN && ibtb.Outputs.List.Length > 1)
				{
					if (ibtb.CallType == Operator.Jump || ibtb.CallType == Operator.Return)
					{
						IOperand invoutop = ibtb.Outputs.List[1];
						// For jump and return boxes with EN and ENO, a "?" second output records
						// under the operand's id.
						if (invoutop != null && invoutop.OperandExpr.Trim().StartsWith("?"))
						{
							_implVars.Add(_stActionName, invoutop.Id, 0);
						}
					}
				}


				if (nNWLOperatorIndex.HasValue && nNWLOperatorIndex > 0 && Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
				{
					if (ibtb.CallType == Operator.Jump || ibtb.CallType == Operator.Return)
					{
						// Here a nonzero main-output index becomes the entry index instead of 0.
						_implVars.Add(_stActionName, ibtb.Id, nNWLOperatorIndex.Value);
					}
				}

				for (int i = nInputNWLOperatorIndex; i < aInputs.Length; ++i)
				{
					IBoxTreeOperand ibtoInput = aInputs[i] as IBoxTreeOperand;
					// Null inputs are skipped, subtrees that are not operands are always visited,
					// and operands are visited only if their expression is not blank.
					if ( ( aInputs[i] != null && ibtoInput == null ) || ( ibtoInput != null && ibtoInput.Operand.OperandExpr.Trim().Length != 0 ) )
					{
						aInputs[i].Visit(this);
					}
				}
			}


		}

		public void VisitAssign(IBoxTreeAssign ibta)
		{
			// Only the root assignment counts as top-level, because the flag is cleared here
			// before anything below is visited.
			bool bIsTopLevel = _bTopLevelElement;
			if (_bTopLevelElement)
			{
				_bTopLevelElement = false;
			}

			IOperand[] aOps = ibta.Outputs.List;
			if (aOps != null)
			{
				if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_2_0)
				{
					// From V3_4_2_0, an assignment with several outputs, or one that is nested,
					// records its own id. Then each blank or "?" output that is not a jump or
					// return records its operand id with its position. For example, a root
					// assignment with outputs [a, ?, ""] adds the assignment entry plus entries at
					// indexes 1 and 2.
					if ((aOps.Length > 1) || (bIsTopLevel == false))
					{
						_implVars.Add(_stActionName, ibta.Id, 0);
					}
					for (int i = 0; i < aOps.Length; ++i)
					{
						IOperand op = aOps[i];
						if (!op.Flags.Return && !op.Flags.Jump)
						{
							if (op.OperandExpr.Trim().StartsWith("?") || op.OperandExpr.Trim() == "")
							{
								_implVars.Add(_stActionName, op.Id, i);
							}
						}
					}
				}
				else
				{
					// Before V3_4_2_0, each such output adds the assignment id with index 0, so
					// two placeholders give two identical Add calls.
					foreach (IOperand op in aOps)
					{
						if (!op.Flags.Return && !op.Flags.Jump)
						{
							if (op.OperandExpr.Trim().StartsWith("?") || op.OperandExpr.Trim() == "")
							{
								_implVars.Add(_stActionName, ibta.Id, 0);
							}
						}
					}
				}
			}

			if (bIsTopLevel)
			{
				_ibtaTopLevel = ibta;
			}
			else
			{
				_ibtaTopLevel = null;
			}
			ibta.RValue.Visit(this);
		}

		public void VisitDemux(IBoxTreeDemux ibtdm)
		{
			// A demultiplexer records nothing itself and only passes the visit on to its input.
			_bTopLevelElement = false;
			_ibtaTopLevel = null;
			if (ibtdm.Input != null)
			{
				ibtdm.Input.Visit(this);
			}
		}

		public void VisitMux( IBoxTreeMux ibtm )
		{
		}

		public void Visit(IBoxTreeTerminator ibtt)
		{
		}

		public void Visit(IBoxTreeParallel ibtp)
		{
			bool bSavTopLevel = _bTopLevelElement;
			_ibtaTopLevel = null;
			_bTopLevelElement = false;

			if(ibtp.Input != null)
			{
				ibtp.Input.Visit(this);
			}
			// A root parallel element records its id after its input has been visited; its
			// branches are not visited here.
			if (bSavTopLevel)
			{
				_implVars.Add(_stActionName, ibtp.Id, 0);
			}

		}

		#endregion
	}
}
