using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// State is kept across visits and nothing resets it: the path stack, the open blob builder,
	/// the selected-column counter and the collected value lists. One instance therefore describes
	/// one walk, and its results are read through GetAssignments and the properties after the walk
	/// has finished.
	/// </summary>
	internal class VarAssignGeneratorVisitor : ITypeNodeVisitor
	{
		//############################################
		#region [private] class AssignFunctionHelper
		//############################################
		private class AssignFunctionHelper
		{
			#region [private] class members
			/// <summary>
			/// Fixed at construction: true when generating the init method, false for the update
			/// method. The location stack below records nesting inside animation regions, and the
			/// properties combine the two. Example: with _bInit false and an empty stack, Init and
			/// Update are both false, so visit(IBasicTypeNode) emits no plain value. After one
			/// PushUpdate, Update becomes true.
			/// </summary>
			private bool _bInit;
			/// <summary>
			/// Only AssignLocation.UPDATE is ever pushed, so a non-zero Count means the visitor is
			/// inside at least one animation pointer or animation function block.
			/// </summary>
			private Stack _LocationStack = new Stack();
			private enum AssignLocation { UPDATE };
			#endregion [private] class members
			 
			//#######################
			#region [public] methods
			//#######################
			public AssignFunctionHelper(bool bInit)
			{
				_bInit = bInit;
			}
			/// <summary>
			/// Every PushUpdate must be matched by a PopUpdate. visit(IPointerTypeNode) and
			/// visit(IStructuredTypeNode) place the pair around their loops over the children.
			/// </summary>
			public void PushUpdate()
			{
				_LocationStack.Push(AssignLocation.UPDATE);
			}
			public void PopUpdate()
			{
				// Debug.Assert does nothing in release builds, so an unmatched call reaches
				// Stack.Pop, which throws InvalidOperationException on an empty stack.
				Debug.Assert(_LocationStack.Count > 0 && (AssignLocation)_LocationStack.Peek() == AssignLocation.UPDATE, "Invalid call to this method, check the caller");
				_LocationStack.Pop();
			}
			#endregion [public] methods
	
			//###########################
			#region [public] properties
			//###########################
			public bool Init
			{
				// True only in the init method while outside every animation region. Entering an
				// animation region turns it off, even in the init method.
				get { return this._LocationStack.Count == 0 && this._bInit; }
			}
			public bool Update
			{
				// True only in the update method while inside at least one animation region.
				// Outside one, update-method plain values are not emitted.
				get { return !this._bInit && this._LocationStack.Count > 0 && (AssignLocation)this._LocationStack.Peek() == AssignLocation.UPDATE; }
			}
			/// <summary>
			/// InitMethod and UpdateMethod ignore nesting. The dynamic-instance, text-string and
			/// bit-offset handlers use them, so those handlers act at any depth.
			/// </summary>
			public bool InitMethod
			{
				get { return this._bInit; }
			}
			public bool UpdateMethod
			{
				get { return !this._bInit; }
			}
			#endregion [public] properties
		}
		#endregion [private] class AssignFunctionHelper

		#region [private] class FrameInterfaceAssignmentCaseGenerator
		/// <summary>
		/// Groups update-method parameter assignments by visualization instance name and turns them
		/// into a single CASE. Case labels 0, 1, 2 … follow the order in which each name was first
		/// added. Example: adding statements for "A", "B" and then "a" gives A two statements under
		/// label 0 and B one under label 1, because keys are compared ordinal and
		/// case-insensitively.
		/// </summary>
		private class FrameInterfaceAssignmentCaseGenerator
		{
			#region _public_ methods
			/// <summary>
			/// The stored expressions are duplicated each time they are used, because
			/// _frameVisuIndex appears twice in the generated statement and the others are reused
			/// on every call.
			/// </summary>
			public FrameInterfaceAssignmentCaseGenerator(CodeGenContext context, IExpression instance, IExpression frameVisuIndex, IExpression clientData)
			{
				this._context = context;
				this._instance = instance;
				this._frameVisuIndex = frameVisuIndex;
				this._clientData = clientData;
			}
			/// <summary>
			/// A name seen for the first time is also appended to _visuRefs, which fixes its case
			/// label. Later statements for the same name are only appended to its list.
			/// </summary>
			public void AddCaseStatement(string instInfo, IStatement stmt)
			{
				List<IStatement> stmts;

				if (!_visuRefExpressions.TryGetValue(instInfo, out stmts))
				{
					stmts = new List<IStatement>();
					stmts.Add(stmt);
					_visuRefExpressions[instInfo] = stmts;
					_visuRefs.Add(instInfo);
				}
				else
				{
					stmts.Add(stmt);
				}
			}
			/// <summary>
			/// Returns null when no statement was ever added, and visit(IDynamicArrayNode) checks
			/// for null before adding the result. The lists are not cleared here, so whatever they
			/// hold is emitted on every call.
			/// </summary>
			public ISequenceStatement2 GenerateCaseStatement()
			{
				if (_visuRefs.Count == 0)
				{
					return null;
				}

				List<ICase> cases = new List<ICase>();
				int iCaseVal = 0;
				ISequenceStatement2 seqStmt;
				List<IStatement> l;
				List<IExpression> labelVals;
				ICaseLabelStatement caseLabel;
				ICase c;

				foreach (string visuRef in _visuRefs)
				{
					seqStmt = null;
					if (_visuRefExpressions.TryGetValue(visuRef, out l))
					{
						seqStmt = LMHelp.CreateSequenceStatement(l.ToArray());
						labelVals = new List<IExpression>();
						// The label is the running position in _visuRefs, so the label numbers
						// depend only on the order of first insertion.
						labelVals.Add(LMBuilder.CreateLiteralExpression(null, iCaseVal));
						caseLabel = LMBuilder.CreateCaseLabelStatement(null, labelVals);
						c = LMBuilder.CreateCase(caseLabel, seqStmt);
						cases.Add(c);
						++iCaseVal;
					}
				}

				// Builds instance.GetVisuIndex(clientData). The result is stored into
				// frameVisuIndex and then used as the CASE selector, giving frameVisuIndex := …;
				// CASE frameVisuIndex OF 0: …; 1: … without an ELSE branch.
				IExpression getVisuIdMethodCall = LMHelp.CreateMethodCallExpression(LMHelp.Duplicate(_instance), "GetVisuIndex", LMHelp.Duplicate(_clientData));
				IStatement visuIndexAssignment = LMBuilder.CreateAssignmentStatement(null, LMHelp.Duplicate(_frameVisuIndex), getVisuIdMethodCall);
				return LMHelp.CreateSequenceStatement(visuIndexAssignment, LMBuilder.CreateCaseStatement(null, LMHelp.Duplicate(_frameVisuIndex), cases, null));
			}
			#endregion _public_ methods

			#region _private_ members
			private CodeGenContext _context;
			private IExpression _instance;
			private IExpression _frameVisuIndex;
			private IExpression _clientData;
			/// <summary>
			/// Keeps first-insertion order, which the dictionary below does not give. The case
			/// labels are numbered by this list.
			/// </summary>
			private List<String> _visuRefs = new List<string>();
			/// <summary>
			/// Key comparison ignores case, so instance names that differ only in case share one
			/// case branch.
			/// </summary>
			private Dictionary<string, List<IStatement>> _visuRefExpressions = new Dictionary<string, List<IStatement>>(StringComparer.OrdinalIgnoreCase);
			#endregion _private_ members

			#region _private_ methods & properties
			/// <summary>
			/// Both properties read the builder through the context's helper each time, so they
			/// follow whatever helper the context holds.
			/// </summary>
			private ILanguageModelBuilder3 LMBuilder { get { return LMHelp.Builder; } }
			private LanguageModelHelper LMHelp { get { return _context.LMHelp; } }
			#endregion _private_ methods & properties
		}
		#endregion [private] class FrameInterfaceAssignmentCaseGenerator

		#region [private] class InstancePathStack
		/// <summary>
		/// Holds the access path as two parallel stacks: the expression for each level, and a flag
		/// telling whether the next PushVariable adds its name. Example: starting from inst,
		/// PushVariable("a") gives inst.a; PushArrayAccessIgnoreInner(2) gives inst.a[2] with the
		/// flag set; a following PushVariable("e") pushes inst.a[2] again instead of inst.a[2].e.
		/// </summary>
		[DebuggerDisplay("InstancePathStack: {Empty ? \"Empty!\" : Peek().ToString()}")]
		private class InstancePathStack
		{
			#region [private] members 
			/// <summary>
			/// This stack and _ignoreVarStack always have the same count, because Push and Pop are
			/// the only members that change them and each touches both.
			/// </summary>
			private Stack<IExpression> _exprStack = new Stack<IExpression>();
			private Stack<bool> _ignoreVarStack = new Stack<bool>();
			private LanguageModelHelper _lmHelp;
			#endregion [private] members 

			//######################
			#region [public] methods
			//######################
			internal InstancePathStack(IExpression expr, LanguageModelHelper lmHelp)
			{
				// The base instance is pushed before _lmHelp is assigned. This order works because
				// Push does not use the helper.
				Debug.Assert(expr != null, "expr != null");
				Debug.Assert(lmHelp != null, "lmHelp != null");
				Push(expr, false);
				_lmHelp = lmHelp;
			}
			/// <summary>
			/// There are three cases. On an empty stack the name becomes a plain variable. If the
			/// top was pushed with the ignore flag, the top expression is repeated. Otherwise the
			/// name becomes a member of the top, for example top.varName. The new entry never
			/// carries the ignore flag.
			/// </summary>
			internal void PushVariable(string varName)
			{
				Debug.Assert(!String.IsNullOrEmpty(varName), "!string.IsNullOrEmpty(varName)");
				if (_exprStack.Count == 0)
				{
					Push(_lmHelp.CreateVarExpr(varName), false);
				}
				else
				{
					if (IgnoreVar)
					{
						Push(PeekExpression(), false);
					}
					else
					{
						Push(_lmHelp.Builder.CreateCompoAccessExpression(null, PeekExpression(), _lmHelp.CreateVarExpr(varName)), false);
					}
				}
			}
			/// <summary>
			/// Pushes top^ so that child nodes of pointers and dynamic arrays are addressed through
			/// the dereference.
			/// </summary>
			internal void PushDeref()
			{
				Debug.Assert(_exprStack.Count > 0, "_exprStack.Count > 0");
				Push(_lmHelp.Builder.CreateDeRefAccessExpression(null, PeekExpression()), false);
			}
			/// <summary>
			/// Pops the top entry, indexes the entry now exposed, keeping the popped entry's ignore
			/// flag, and then pushes a copy with the flag cleared. Example: with [inst, inst.tbl]
			/// and index 3 the stack becomes [inst, inst[3], inst[3]], one longer than before. A
			/// single later Pop therefore leaves inst[3] in place of inst.tbl.
			/// </summary>
			internal void PushIndexAccessForceOverWriteLast(IExpression index)
			{
				bool ignore = IgnoreVar;
				Pop();
				PushIndexAccess(index, ignore);
				Push(PeekExpression(), false);
			}
			/// <summary>
			/// Used once per element by the array and dynamic array visits. The ignore flag makes
			/// the element node's own name add nothing to the path.
			/// </summary>
			internal void PushArrayAccessIgnoreInner(IExpression index)
			{
				PushIndexAccess(index, true);
			}
			private void PushIndexAccess(IExpression index, bool ignoreNext)
			{
				Debug.Assert(index != null, "index != null");
				Debug.Assert(_exprStack.Count > 0, "_exprStack.Count > 0");
				Push(_lmHelp.Builder.CreateIndexAccessExpression(null, PeekExpression(), index), ignoreNext);
			}
			/// <summary>
			/// Removes one level and returns it wrapped in LazyDuplicateExpression. Callers insert
			/// its DuplicatedExpression into statements rather than the stack's own expression
			/// object.
			/// </summary>
			internal LazyDuplicateExpression Pop()
			{
				Debug.Assert(_exprStack.Count > 0, "_exprStack.Count > 0");
				_ignoreVarStack.Pop();
				return new LazyDuplicateExpression(_exprStack.Pop(), _lmHelp);
			}
			/// <summary>
			/// Same wrapping as Pop, but the level stays on the stack. visit(IBasicTypeNode) uses
			/// this for unnamed nodes, which share their parent's path.
			/// </summary>
			internal LazyDuplicateExpression Peek()
			{
				return new LazyDuplicateExpression(PeekExpression(), _lmHelp);
			}
			private IExpression PeekExpression()
			{
				Debug.Assert(_exprStack.Count > 0, "_exprStack.Count > 0");
				return _exprStack.Peek();
			}
			#endregion [public] methods
	
			//###########################
			#region [public] properties
			//###########################
			internal bool Empty { get { return _exprStack.Count == 0; } }
			/// <summary>
			/// visit(IStructuredTypeNode) compares Count before and after its pushes, because the
			/// column-index branch changes the depth differently from a plain PushVariable.
			/// </summary>
			internal int Count { get { return _exprStack.Count; } }
			#endregion [public] properties
	
			//##########################
			#region [private] properties
			//##########################
			private bool IgnoreVar { get { return _ignoreVarStack.Peek(); } }
			#endregion [private] properties

			//####################
			#region [private] helper
			//####################
			private void Push(IExpression expr, bool ignoreNext)
			{
				_exprStack.Push(expr);
				_ignoreVarStack.Push(ignoreNext);
			}
			#endregion [private] helper
		}
		#endregion [private] class InstancePathStack

		#region [public] methods
		/// <summary>
		/// Requires a non-null instance and context. usedDynInstances must be null or a
		/// DynamicInstancesList, because the explicit cast throws InvalidCastException for any
		/// other type. Without dynamic instances, every handler that needs an instance name does
		/// nothing.
		/// </summary>
		internal VarAssignGeneratorVisitor(
			IExpression instance,
			DynamicInstancesList_Base usedDynInstances,
			bool init,
			FunctionBlock fb,
			UniqueVarNameHelper fbVars,
			bool needsCenter,
			VisuBlobInitInitialization blobInit,
			CodeGenContext context,
			VisualSourcePosition optBasePos,
			ITypeNodeTree tnt,
			GeneratedVisuFbVariables variables,
			ElementInstanceNameHelper instanceNameHelp)
		{
			Debug.Assert(instance != null, "instance != null");
			Debug.Assert(context != null, "context != null");
			Debug.Assert(usedDynInstances == null || usedDynInstances is DynamicInstancesList, "usedDynInstances == null || usedDynInstances is DynamicInstancesList");
			_optDynamicInstances = (DynamicInstancesList)usedDynInstances;
			_instancePath = new InstancePathStack(instance, context.LMHelp);
			_assignLocation = new AssignFunctionHelper(init);
			// The converter is passed to TypeNodeValueAssignmentHelper whenever a basic node's
			// value is turned into an expression.
			_converter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.short_);
			_functionBlock = fb;
			_uniqueFunctionBlockVars = fbVars;
			_needsCenter = needsCenter;
			_optBlobInit = blobInit;
			// -1 means that no selected column struct has been met yet. The field initializer
			// already sets the same value.
			_colIndex = -1;
			_context = context;
			_optBasePos = optBasePos;
			_tnt = tnt;
			_instanceNameHelp = instanceNameHelp;
			// The root sequence. Every statement that AddStatement does not divert to the queue
			// ends up here, in visiting order.
			_statements = LMHelp.CreateSequenceStatement();

			// _frameCaseGen stays null unless this flag holds. Every use of it in the file sits
			// behind the same CompilerVersions.GE_V35_3 test.
			if (CompilerVersions.GE_V35_3)
			{
				_frameCaseGen = new FrameInterfaceAssignmentCaseGenerator(
				   context, instance, LMHelp.CreateVarExpr(variables.FrameVisuIndex), LMHelp.CreateVarExpr(variables.ClientDataVar));
			}
		}
		/// <summary>
		/// While a queue is set, statements for nodes where MustOmitColumnVarAssign holds are
		/// enqueued as text. Without a queue, such statements are dropped.
		/// </summary>
		internal void SetStatementQueue(StatementQueue aStatementQueue)
		{
			_optStatementQueue = aStatementQueue;
		}
		/// <summary>
		/// Returns the live sequence itself, so it should be read after the tree has been visited.
		/// </summary>
		public IStatement GetAssignments()
		{
			return _statements;
		}
		#endregion [public] methods

		//#####################
		#region [public] props
		//#####################
		internal IEnumerable<string> AssignmentValuesInit
		{
			// Filled only by GenerateVisuParameterAssignments, with the raw value text of scalar
			// interface parameters whose parsed value is not a literal.
			get { return _assignmentValuesInitialize; }
		}

		internal IEnumerable<string> AssignmentValues
		{
			// Filled only on the plain assignment path of visit(IBasicTypeNode), with
			// value.ToString() for each value actually emitted there.
			get { return _assignmentValues; }
		}

		internal bool UsingInstanceLazies
		{
			// Set once AddInstanceVariable has been asked for a "__LAZY" variable, including for
			// omitted column nodes whose variable is never declared.
			get { return _markMethodAsUsingInstanceLazies; }
		}
		#endregion [public] props

		#region [private] CheckSkipProcessing methods
		/// <summary>
		/// Allows a node to be skipped if a selectable parent column node is not selected.
		/// </summary>
		/// <param name="node">The node to process</param>
		/// <returns>Returns true if the node should be skipped.</returns>
		private bool CheckSkipProcessing(IBasicTypeNode node)
		{
			// The walk checks every ancestor up to the root, not just the nearest one. One
			// selectable ancestor column that is not selected is enough to skip the node.
			Debug.Assert(node != null, "node != null");

			for (ITypeNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				if (parent is IStructuredTypeNode && IsNodeSelectable((IStructuredTypeNode)parent)
					&& !TypeNodeTreeUtilities.IsColumnNodeSelected((IStructuredTypeNode)parent))
				{
					return true;
				}
			}

			return false;
		}
		#endregion [private] CheckSkipProcessing methods

		#region [private] LMBuilder, LMHelp
		private ILanguageModelBuilder3 LMBuilder { get { return LMHelp.Builder; } }
		private LanguageModelHelper LMHelp { get { return _context.LMHelp; } }
		#endregion [private] LMBuilder, LMHelp

		#region [private] Duplicate
		/// <summary>
		/// Every reuse of an expression that is already placed, or will be placed, in another
		/// generated statement goes through this duplicate.
		/// </summary>
		private T DUP<T>(T expr) where T : IExprement
		{
			return LMHelp.Duplicate(expr);
		}
		#endregion [private] Duplicate

		#region [public] ITypeNodeVisitor's visit methods
		public void visit(IBasicTypeNode node)
		{
			// Checks run in a fixed order. OmitAssign, complex-element init with a string value,
			// attached instance variables and column skipping all return before any value is
			// computed.
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.BasicOmitAssign, Attributes.OmitAssign)) { return; }
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.ComplexElementInit, Attributes.ComplexElementInitProvider) 
				&& node.Value != null 
				&& node.Value is string) { return; }

			// Attached instance variables are handled before CheckSkipProcessing, so they are
			// assigned even under an unselected column. The target is a member of the current path
			// top (the parent), named by the attribute value rather than by the node's own name.
			if (Utilities.NodeHasAttribute(node, CommonAttributes.AttachedInstanceVariable, _context.LanguageModelVersionCombined, Attributes.AttachedInstanceVariable))
			{
				string optVarName = node.Attributes.GetAttributeValue(Attributes.AttachedInstanceVariable);

				if (node.Value != null && node.Value is string)
				{
					string expression = (string)node.Value;
					if (!string.IsNullOrEmpty(expression))
					{
						// The node's string value goes through
						// ElementInstanceNameHelper.GetArrayInstanceName and is then parsed as an
						// expression. An empty or non-string value falls through to the normal
						// handling below.
						string address = _instanceNameHelp.GetArrayInstanceName(expression);

						IExpression addrAdrEx = LMBuilder.ParseExpression(address, true);
						IVariableExpression2 addrVarEx = LMHelp.CreateVarExpr(optVarName);

						IExpression addrAdrAccess = LMBuilder.CreateCompoAccessExpression(null, _instancePath.Peek().DuplicatedExpression, addrVarEx);
						IStatement addrAssign = LMBuilder.CreateAssignmentStatement(null, addrAdrAccess, addrAdrEx);

						_statements.AddStatement(addrAssign);
						return;
					}
				}
			}

			if (CheckSkipProcessing(node))
			{
				return;
			}

			LazyDuplicateExpression curAccess;

			// A named node is pushed and popped at once, giving its own access path without
			// leaving it on the stack. An unnamed node uses its parent's path unchanged.
			if (!string.IsNullOrEmpty(node.Name))
			{
				_instancePath.PushVariable(node.Name);
				curAccess = _instancePath.Pop();
			}
			else
			{
				curAccess = _instancePath.Peek();
			}

			if (HandleNamedObjectAssignment(node, curAccess))
				return;

			IExpression value = null;
			// The value can be null. The handlers below and the default checks all check for null
			// before using it.
			value = TypeNodeValueAssignmentHelper.GetBasicNodeAssignmentValue(_converter, node, _context, NodePositionLazy(node), LMHelp);

			// Without an open blob builder, statements are generated. While a blob struct is open,
			// only non-default values are recorded in the builder, under the node's short name.
			if (_blobInitBuilder == null)
			{
				// The valid-flag statement comes first and only in the update method. It is added
				// even when the value is later skipped as a default.
				if (_assignLocation.UpdateMethod)
				{
					_validFlagHelper.OptionalCalculateFlagValue(node);
					IStatement optFlagAssignment = _validFlagHelper.OptionalGenerateFlagAssignment(node, curAccess, LMHelp);

					if (optFlagAssignment != null)
					{
						AddStatement(optFlagAssignment, node);
					}
				}

				// Both calls write a new Value into a later node found by
				// FindBasicTypeNodeByAssignDest. That search only looks after the source node, so
				// the visitor meets the destination later and emits the new value then.
				HandleTypeAssignment(node, value);
				HandleSizeAssignment(node, value);

				bool bStrAssigned = HandleTextStringAssignment(node, curAccess);
				if (bStrAssigned)
					return;

				// Returns whenever the bit-offset attribute is present, even if no statement was
				// produced, so such nodes never reach the plain assignment below.
				bool bBitOffsetAssigned = HandleBitOffsetAssignment(node, curAccess);

				if (bBitOffsetAssigned)
					return;

				if (value != null)
				{
					// A type default such as INT literal 0 or an empty STRING literal is skipped
					// unless the node has UseInitValue. With that attribute, 0 is assigned
					// explicitly.
					if (IsDefaultValue(value, node.Type.Class) && !Utilities.NodeHasAttribute(node, CommonAttributes.UseInitValue, _context.LanguageModelVersionCombined, Attributes.UseInitValue))
					{
						return;
					}

					// The second check skips values that match the fixed paths and literals in
					// IsDefaultInitialisation, and the center coordinates when no center is
					// needed.
					if (IsDefaultInitialisation(node, value, _needsCenter))
					{
						return;
					}

					// Nothing is emitted outside these two contexts. Example: in the update method
					// at top level (not inside an animation region) a non-default value produces
					// no statement.
					if (_assignLocation.Init || _assignLocation.Update)
					{
						IStatement st;

						// Nodes with the AddressAssign attribute get an address assignment instead
						// of a value copy. OnlyVarAccess and ExactType control what
						// GenerateAssignAddress accepts and asserts.
						if (Utilities.NodeHasOldAttribute(node, CommonAttributes.BasicAddressAssign, Attributes.AddressAssign))
						{
							bool bOnlyVarAccess = node.Attributes.HasAttribute(Attributes.OnlyVarAccess);
							string stForcedType = node.Attributes.HasAttribute(Attributes.ExactType) ? node.Attributes.GetAttributeValue(Attributes.ExactType) : null;
							st = GenerateAssignAddress(curAccess, value, bOnlyVarAccess, stForcedType, node);
						}
						else
						{
							// A variable with conversion is copied through a new instance
							// variable: first instvar := conversion result, then path := instvar.
							// This gives two statements in one sequence.
							if (node.Value is IVariableWithConversion)
							{
								IVariableWithConversion nodeConv = node.Value as IVariableWithConversion;

								ISequenceStatement result = LMHelp.CreateSequenceStatement();

								IExpression instance = AddInstanceVariable("__LAZY", node);
								// Example: Conversion "conv" with Variable "x" gives the text
								// conv.Convert(ANY_TO_REAL(x)), which is then parsed.
								string formula = string.Format("{0}.Convert(ANY_TO_REAL({1}))",
									nodeConv.Conversion, nodeConv.Variable);

								IExpression convertLiteral = LMBuilder.ParseExpression(formula);
								if (UseAnyNumCast(node))
								{
									convertLiteral = LMBuilder.CreateConversionExpression(null, TypeClass.Any_num, node.Type.Class, convertLiteral);
								}
								
								result.AddStatement(LMBuilder.CreateAssignmentStatement(null, DUP(instance), convertLiteral));
								result.AddStatement(LMBuilder.CreateAssignmentStatement(null, curAccess.DuplicatedExpression, instance));

								// With AssignConversionSource, the conversion object is also
								// assigned to the struct node named by the attribute, if
								// GenerateConversionAssign finds it.
								if (node.Attributes.HasAttribute(Attributes.AssignConversionSource))
								{
									IStatement assignSourceConv = GenerateConversionAssign(node, nodeConv);
									if (assignSourceConv != null)
									{
										result.AddStatement(assignSourceConv);
									}
								}
								
								st = result;
							}
							else
							{
								// no inference for own lazy types
								IExpression value2 = DUP(value);

								// The numeric cast takes precedence. A node that qualifies for
								// both casts gets only the numeric one.
								if (UseAnyNumCast(node))
								{
									value2 = LMBuilder.CreateConversionExpression(null, TypeClass.Any_num, node.Type.Class, value2);
								}
								else if (Utilities.UseAnyStringCast(node))
								{
									value2 = LMHelp.CreateAnyToStringCast(value2);
								}
								st = LMBuilder.CreateAssignmentStatement(null, curAccess.DuplicatedExpression, value2);
							}
						}

						// Only values that reach this point are recorded. Skipped defaults and
						// address assignments that returned earlier are not recorded.
						_assignmentValues.Add(value.ToString());

						AddStatement(st, node);

						return;
					}
				}
			}
			else
			{
				// Blob-init values use the node's plain name, because the builder tracks nesting
				// itself through OpenStruct and CloseStruct.
				if ((value != null) && (!IsDefaultValue(value, node.Type.Class)))
				{
					_blobInitBuilder.AppendAssignment(LMHelp.CreateVarExpr(node.Name), value);
				}
			}
		}

		/// <summary>
		/// All four conditions must hold: the node accepts an expression, is numeric, has no
		/// ExactType attribute and is visible. Failing any one of them means no Any_num conversion.
		/// </summary>
		private bool UseAnyNumCast(IBasicTypeNode node)
		{
			if (!node.AcceptsExpression)
				return false;

			if (!TypeInformationUtil.IsNumericNodeType(node))
				return false;

			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.ExactType, Attributes.ExactType))
				return false;

			if (!Utilities.NodeIsVisible(node))
				return false;

			return true;
		}

		/// <summary>
		/// A PreventBlobInitRec type is added to the ignore list for this visit and removed again
		/// on both exit paths, so it only affects nested structs.
		/// </summary>
		public void visit(IPointerTypeNode node)
		{
			Debug.Assert(_blobInitBuilder == null);
			string optIgnoreType = null;
			if (_optBlobInit != null)
			{
				if (node.Attributes.HasAttribute(Attributes.PreventBlobInitRec))
				{
					if (!string.IsNullOrEmpty(optIgnoreType = node.Attributes.GetAttributeValue(Attributes.PreventBlobInitRec)))
					{
						_optBlobInit.AddIgnoreType(optIgnoreType);
					}
				}
			}
			// An unnamed pointer works on its parent's path. A named one pushes its own level,
			// which is popped before return.
			LazyDuplicateExpression curAccess = _instancePath.Peek();
			if (!string.IsNullOrEmpty(node.Name))
			{
				// Push a temporary variable onto the stack
				_instancePath.PushVariable(node.Name);
				curAccess = _instancePath.Peek();
			}
			
			// This is a pointer to a dynamically created instance
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.PointerMultipleUsage, "MultipleUsage"))
			{
				HandleMultipleInstancePointer(node, curAccess);

				// Only the right pointer to the animation itself follows.
				// Otherwise continue with the children.
				if (!node.IsPointerToAnimation)
				{
					if (_optBlobInit != null && optIgnoreType != null)
					{
						_optBlobInit.RemoveIgnoreType(optIgnoreType);
					}
					// Pop the temporary off the stack
					if (!string.IsNullOrEmpty(node.Name))
					{
						_instancePath.Pop();
					}	
					return;
				}
			}

			// The address assignment targets the pointer itself, so it runs before PushDeref. The
			// children are then addressed through pointer^.
			HandleAnimationPointers(node, curAccess);

			// Inside an animation pointer the children count as Update in the update method and
			// stop counting as Init in the init method.
			if (node.IsPointerToAnimation)
			{
				_assignLocation.PushUpdate();
			}
			_instancePath.PushDeref();
			foreach (ITypeNode tn in node)
			{
				tn.Accept(this);
			}
			// Removes the dereference level. The named level, if any, is removed next, and only
			// after that is the update context popped.
			_instancePath.Pop();
			
			// Pop the temporary off the stack
			if (!string.IsNullOrEmpty(node.Name))
			{
				_instancePath.Pop();
			}

			if (node.IsPointerToAnimation)
			{
				_assignLocation.PopUpdate();
			}

			if (_optBlobInit != null && optIgnoreType != null)
			{
				_optBlobInit.RemoveIgnoreType(optIgnoreType);
			}
		}

		/// <summary>
		/// Elements are addressed by literal indexes from LowerBound to UpperBound and matched to
		/// the children in enumeration order. Example: bounds 1..3 visit the first child as a[1],
		/// the second as a[2] and the third as a[3].
		/// </summary>
		public void visit(IArrayTypeNode node)
		{
			Debug.Assert(_blobInitBuilder == null);
			if (!string.IsNullOrEmpty(node.Name))
			{
				// Push a temporary variable onto the stack
				_instancePath.PushVariable(node.Name);
			}

			IEnumerator tni = node.GetEnumerator();
			for (int i = node.LowerBound; i <= node.UpperBound; i++)
			{
				_instancePath.PushArrayAccessIgnoreInner(LMBuilder.CreateLiteralExpression(null, i));
				tni.MoveNext();
				((ITypeNode)tni.Current).Accept(this);
				_instancePath.Pop();
			}
			
			// Pop the temporary off the stack
			if (!string.IsNullOrEmpty(node.Name))
			{
				_instancePath.Pop();
			}
		}

		/// <summary>
		/// Blob init starts at the outermost VisuBlobInit struct whose type is not ignored,
		/// provided no builder is open. Nested structs only open and close levels inside that
		/// builder.
		/// </summary>
		public void visit(IStructuredTypeNode node)
		{
			string optIgnoreType = null;
			if (_optBlobInit != null)
			{
				if (Utilities.NodeHasOldAttribute(node, CommonAttributes.StructVisuBlobInit, Attributes.VisuBlobInit))
				{
					if (_blobInitBuilder == null && (!_optBlobInit.IsToIgnore(node.Type.Name)))
					{
						_blobInitBuilder = new VisuBlobInitCodeBuilder(node, _context.OptionalTypesMap, _context.LMHelp);
					}
				}
				if (node.Attributes.HasAttribute(Attributes.PreventBlobInitRec))
				{
					if (!string.IsNullOrEmpty(optIgnoreType = node.Attributes.GetAttributeValue(Attributes.PreventBlobInitRec)))
					{
						_optBlobInit.AddIgnoreType(optIgnoreType);
					}
				}
			}
			if (_blobInitBuilder == null)
			{
				// Recorded so that the end of the visit pops only the levels this visit added.
				int iInitMethodStackSize = _instancePath.Count;
				if (!string.IsNullOrEmpty(node.Name))
				{
					// Push a temporary variable onto the stack
				  if (IsNodeSelectable(node))
				  {
						// Each selected column struct raises _colIndex, and from then on every
						// selectable struct is addressed by that index instead of by its name.
						// Example: unselected, selected, selected gives name, [0], [1]. An
						// unselected one that follows keeps the last index, but its basic children
						// are skipped by CheckSkipProcessing.
						if (TypeNodeTreeUtilities.IsColumnNodeSelected(node))
						{
							_colIndex++;
						}
						if (_colIndex < 0)
						{
							_instancePath.PushVariable(node.Name);
				  }
							else
							{
							_instancePath.PushIndexAccessForceOverWriteLast(LMBuilder.CreateLiteralExpression(null, _colIndex));
						}
					}
				  else
				  {
					  _instancePath.PushVariable(node.Name);
				  }
				}

				// Must run after the push above, because the generated font text is built from the
				// current path top.
				if (HandleFontDescriptionIf(node, _instancePath.Peek()))
				{
					// The font struct was initialized with an if statement,
					// so remove the font node from the instance path.
					_instancePath.Pop();
					return;
				}

				// Animation function blocks switch to the update context for their children, just
				// as animation pointers do.
				if (node.IsAnimationFb)
				{
					_assignLocation.PushUpdate();
				}
				
				foreach (ITypeNode tn in node)
				{
					tn.Accept(this);
				}
				
				// Pop the temporary off the stack
				if (_instancePath.Count > iInitMethodStackSize)
				{
					_instancePath.Pop();
				}

				if (node.IsAnimationFb)
				{
					_assignLocation.PopUpdate();
				}
			} 
			else
			{
				_blobInitBuilder.OpenStruct(node.Name);
				foreach (ITypeNode tn in node)
				{
					tn.Accept(this);
				}
				_blobInitBuilder.CloseStruct();

				// Only the struct that created the builder hands it to _optBlobInit and clears the
				// field. Inner structs return with the builder still open.
				if (_blobInitBuilder.Node == node)
				{
					_optBlobInit.AddBlobInitForCurrentElement(_blobInitBuilder);
					_blobInitBuilder = null;
				}
			}

			if (_optBlobInit != null && optIgnoreType != null)
			{
				_optBlobInit.RemoveIgnoreType(optIgnoreType);
			}
		}

		/// <summary>
		/// The condition and the ST text both come from TextualLanguageModelUtils. True means the
		/// whole struct was covered by the parsed snippet, so its children are not visited.
		/// </summary>
		private bool HandleFontDescriptionIf(IStructuredTypeNode stn, LazyDuplicateExpression curAccess)
		{
			Debug.Assert(stn != null, "stn != null");
			Debug.Assert(curAccess != null, "curAccess != null");

			if (TextualLanguageModelUtils.HaveToGenerateFontDescription(stn, _context))
			{
				string initIfStmt = TextualLanguageModelUtils.GenerateFontDescriptionInitializationIf(stn, _context, curAccess.DuplicatedExpression.ToString());
				if (initIfStmt != null)
				{
					AddStatement(LMBuilder.ParseSTSnippet(initIfStmt, true), stn);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The pointer assignment uses the array's own path. The elements are then visited as
		/// path^[0], path^[1] … in enumeration order, always starting at 0.
		/// </summary>
		public void visit(IDynamicArrayNode node)
		{
			Debug.Assert(_blobInitBuilder == null);
			if (!string.IsNullOrEmpty(node.Name))
			{
				// Push a temporary variable onto the stack
				_instancePath.PushVariable(node.Name);
			}

			// Pointer handling
			HandleDynamicArrayPointers(node, _instancePath.Peek());
			_instancePath.PushDeref();
			// Process children
			int iCount = 0;
			foreach (ITypeNode tn in node)
			{
				_instancePath.PushArrayAccessIgnoreInner(LMBuilder.CreateLiteralExpression(null, iCount));
				tn.Accept(this);
				_instancePath.Pop();
				iCount++;
			}
			_instancePath.Pop();

			// Runs after the elements, so the CASE holds the parameter assignments that
			// HandleVisualizationNodes collected for every visualization visited so far.
			if (CompilerVersions.GE_V35_3)
			{
				ISequenceStatement2 optCaseStmt = _frameCaseGen.GenerateCaseStatement();
				if (optCaseStmt != null)
				{
					AddStatement(optCaseStmt, node);
				}
			}
			
			// Pop the temporary off the stack
			if (!string.IsNullOrEmpty(node.Name))
			{
				_instancePath.Pop();
			}
		}

		/// <summary>
		/// A named node's own path receives the instance address in the init method. Only its
		/// interface parameters are processed, and its children are never visited as nodes.
		/// </summary>
		public void visit(IVisualizationNode node)
		{
			Debug.Assert(_blobInitBuilder == null);
			if (!string.IsNullOrEmpty(node.Name))
			{
				// Push a temporary variable onto the stack
				_instancePath.PushVariable(node.Name);
			}


			// This stuff sets the values of the instance that points to a dynamic instance of the instance that
			// points to a dynamically created instance
			HandleVisualizationNodes(node, _instancePath.Peek());
		
			// Pop the temporary off the stack
			if (!string.IsNullOrEmpty(node.Name))
			{
				_instancePath.Pop();
			}
		}
		#endregion [public] ITypeNodeVisitor's visit methods

		#region [private] HandleXYZ

		//############
		#region help
		//############
		private bool IsNodeSelectable(IStructuredTypeNode node)
		{
			// Selectable means that both attributes are present and that their values are "BOOL"
			// and "TRUE", compared after upper-casing. For example "bool" and "True" also qualify.
			return Utilities.NodeHasAttribute(node, CommonAttributes.TableConfigType, _context.LanguageModelVersionCombined, Attributes.ConfigurationType)
				&& "BOOL".Equals(node.Attributes.GetAttributeValue(Attributes.ConfigurationType).ToUpperInvariant())
				&& Utilities.NodeHasAttribute(node, CommonAttributes.TableConfigDefault, _context.LanguageModelVersionCombined, Attributes.ConfigurationDefault)
				&& "TRUE".Equals(node.Attributes.GetAttributeValue(Attributes.ConfigurationDefault).ToUpperInvariant());
		}

		/// <summary>
		/// Only Int-kind literals match. An equal value stored as a UDInt literal returns false,
		/// and so does a null or non-literal expression.
		/// </summary>
		private static bool IsNumericLiteralOfValue(long val, ILiteralExpression literalExpr)
		{
			if (literalExpr == null)
				return false;

			ILiteralValue nodeValue = literalExpr.LiteralValue;

			if (nodeValue == null)
				return false;

			return nodeValue.KindOf == KindOfLiteral.Int && nodeValue.SignedLong == val;
		}

		/// <summary>
		/// Matches only a compound access such as X.Name whose right side is a variable, comparing
		/// that name case-insensitively. A bare variable expression returns false.
		/// </summary>
		private static bool IsEnumDefaultValue(IExpression expr, string expectedEnumVal)
		{
			ICompoAccessExpression compoAccess = expr as ICompoAccessExpression;

			if (compoAccess == null)
				return false;

			IVariableExpression compoAccessValue = compoAccess.Right as IVariableExpression;

			if (compoAccessValue == null)
				return false;

			if (compoAccessValue.Name.Equals(expectedEnumVal, StringComparison.OrdinalIgnoreCase))
				return true;

			return false;
		}
		
		/// <summary>
		/// Paths are compared with ordinal ==, so they must match CompletePath exactly, including
		/// case. Each check pairs one path with one expected literal or enum member.
		/// </summary>
		private static bool IsDefaultInitialisation(ITypeNode node, IExpression value, bool bNeedsCenter)
		{
			Debug.Assert(node != null, "node != null");
			Debug.Assert(value != null, "value != null");

			string nodePath = node.CompletePath;

			ILiteralExpression litExpr = value as ILiteralExpression;

			// This check ignores the path, so a VISU_ST_RECTANGLE enum value is skipped at any
			// node.
			if (IsEnumDefaultValue(value, "VISU_ST_RECTANGLE"))
				return true;

			if (nodePath == "m_StaticColors.NormalColors.dwFillColor" && IsNumericLiteralOfValue(4294967295, litExpr))
				return true;

			if (nodePath == "m_StaticColors.NormalColors.dwFrameColor" && IsNumericLiteralOfValue(4278190080, litExpr))
				return true;

			if (nodePath == "m_StaticColors.AlarmColors.dwFillColor" && IsNumericLiteralOfValue(4294967295, litExpr))
				return true;

			if (nodePath == "m_StaticColors.AlarmColors.dwFrameColor" && IsNumericLiteralOfValue(4278190080, litExpr))
				return true;

			if (nodePath == "m_StaticElementLook.iLineWidth" && IsNumericLiteralOfValue(1, litExpr))
				return true;

			if (nodePath == "m_StaticElementLook.dwFillFlags" && IsEnumDefaultValue(value, "BS_SOLID"))
				return true;

			if (nodePath == "m_StaticElementLook.dwFrameFlags" && IsEnumDefaultValue(value, "PS_SOLID"))
				return true;

			if (nodePath == "m_StaticElementLook.dwFillFlags" && IsEnumDefaultValue(value, "BS_SOLID"))
				return true;

			if (nodePath == "m_StaticElementLook.dwFrameFlags" && IsEnumDefaultValue(value, "PS_SOLID"))
				return true;

			// The center coordinates are skipped whatever their value whenever the element needs
			// no center. When a center is needed they fall through and are emitted.
			if (nodePath == "m_StaticCenter.iX" || nodePath == "m_StaticCenter.iY")
			{
				if (!bNeedsCenter)
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Only literal expressions can be defaults. Any other expression, or a type class not
		/// listed, returns false and is assigned.
		/// </summary>
		private static bool IsDefaultValue(IExpression expr, TypeClass tc)
		{
			ILiteralExpression litExpr = expr as ILiteralExpression;

			if (litExpr == null)
			{
				return false;
			}

			ILiteralValue literalValue = litExpr.LiteralValue;

			if (literalValue == null)
			{
				return false;
			}

            // Integer-like classes accept a zero of Int or UDInt kind, BOOL accepts only FALSE,
            // and strings accept only an empty literal.
            switch (tc)
            {
				case TypeClass.Bool:
					{
                        return literalValue.KindOf == KindOfLiteral.Bool && (literalValue.Bool == false);
					}

                case TypeClass.SInt:
                case TypeClass.Int:
                case TypeClass.DInt:
                case TypeClass.LInt:
                case TypeClass.USInt:
                case TypeClass.UInt:
                case TypeClass.UDInt:
                case TypeClass.ULInt:
                case TypeClass.Byte:
                case TypeClass.Word:
                case TypeClass.DWord:
                case TypeClass.LWord:
                case TypeClass.Pointer:
                case TypeClass.Time:
                case TypeClass.Time_Of_Day:
                case TypeClass.Date:
                case TypeClass.Enum:
                case TypeClass.Date_And_Time:
				case TypeClass.Bit:
					{
                        return
                            literalValue.KindOf == KindOfLiteral.Int && literalValue.SignedLong == 0
                            ||
                            literalValue.KindOf == KindOfLiteral.UDInt && literalValue.UnsignedLong == 0;
                    }

                case TypeClass.LReal:
                case TypeClass.Real:
					// A REAL or LREAL is a default for a real literal whose magnitude is below
					// 1e-15 or an integer zero. For example 5e-16 counts as default, while 1e-14
					// does not.
					if (CompilerVersions.GE_V35_3)
					{
						return
							literalValue.KindOf == KindOfLiteral.Real && Math.Abs(literalValue.Float) < 1e-15 ||
							literalValue.KindOf == KindOfLiteral.Int && literalValue.SignedLong == 0 ||
							literalValue.KindOf == KindOfLiteral.UDInt && literalValue.UnsignedLong == 0;
                    }
					else
					{
						return
							literalValue.KindOf == KindOfLiteral.Real && Math.Abs(literalValue.Float) < 1e-15 ||
							literalValue.KindOf == KindOfLiteral.Int && literalValue.SignedLong == 0 ||
							literalValue.KindOf == KindOfLiteral.UDInt && literalValue.UnsignedLong == 0;
					}

                case TypeClass.String:
                case TypeClass.WString:
                    return literalValue.KindOf == KindOfLiteral.String && literalValue.String == string.Empty;
            }

            return false;
		}

		#endregion help

		#region HandleAnimationPointers
		/// <summary>
		/// Acts only in the Init context, with dynamic instances, for a pointer to animation whose
		/// single child is a struct with a known instance. Omitted column nodes return before
		/// AddStatement, so they are not queued either.
		/// </summary>
		private void HandleAnimationPointers(IPointerTypeNode node, LazyDuplicateExpression curAccess)
		{
			if (node.IsPointerToAnimation && _assignLocation.Init && _optDynamicInstances != null)
			{
				ITypeNode child = GetPointerChildNode(node);
				IStructuredTypeNode childStruct = child as IStructuredTypeNode;
				if (childStruct != null)
				{
   					IExpression instanceRef = _optDynamicInstances.GetInstance(node);
					if (instanceRef != null)
					{
						if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
							return;
						AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, instanceRef, false), node); 
					}
				}
			}
		}
		#endregion HandleAnimationPointers

		#region HandleDynamicArrayPointers
		/// <summary>
		/// Uses InitMethod rather than Init, so dynamic array pointers get their address assignment
		/// even inside animation regions.
		/// </summary>
		private void HandleDynamicArrayPointers(IDynamicArrayNode node, LazyDuplicateExpression curAccess)
		{
			if (_assignLocation.InitMethod && _optDynamicInstances != null)
			{
				string instanceName = _optDynamicInstances.GetInstance(node);
				if (instanceName != null)
				{
					if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
						return;
					AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, LMHelp.CreateVarExpr(instanceName), false), node); 
				}
			}
		}
		#endregion HandleDynamicArrayPointers

		#region HandleVisualizationNodes
		/// <summary>
		/// In the init method, the path receives the instance name, and interface checks and
		/// parameter assignments follow. In the update method, non-VarInOut parameter expressions
		/// are assigned again, either directly or through the frame CASE.
		/// </summary>
		private void HandleVisualizationNodes(IVisualizationNode node, LazyDuplicateExpression curAccess)
		{
			if (_optDynamicInstances != null)
			{
				if (_assignLocation.InitMethod)
				{
					string instanceName = _optDynamicInstances.GetInstance(node);
					if (instanceName != null)
					{
						AddStatement(LMBuilder.CreateAssignmentStatement(
							NodePosition(node), curAccess.DuplicatedExpression, LMHelp.CreateVarExpr(instanceName)), node);

						string visuTypename = Common.GetVisuTypename(node.ReferencedVisualization);

						IStatement seqGenerateErrorFromPouState = StructuralLanguageModelUtils.GetProfileCompatibilityError(visuTypename, _context.VisualObject.ProfileCompatibilityId, LMHelp);
                        
						AddStatement(seqGenerateErrorFromPouState, node);

						IExpression exprObjCanHaveInterface = LMBuilder.CreatePragmaOperatorExpression(null, Operator.Exists,
							LMHelp.CreatePouHasAttribute(visuTypename, "visuattr_hasinterfacechecksum"), null);

						IStatement errorMissingItfChecksum = GetCompilerMessagePrecomp("OldProjectNoInterfaceChecksum", false, false, node, node.ReferencedVisualization);

						IStatement ifMissingItfChecksum = LMBuilder.CreatePragmaIfStatement(null, exprObjCanHaveInterface, LMHelp.CreateSequenceStatement(errorMissingItfChecksum), null);

						AddStatement(ifMissingItfChecksum, node);

						long checksum = CalculateVisualizationNodeChecksum(node);
						string checksumAttribute = Attributes.GeneratedVisuAttributes.GetInterfaceChecksumAttribute(checksum);

						IExpression exprPragmaDefined = LMHelp.CreateCompilerDefineDefined("VISU_ITFCHECKS_IGNORE");
						IExpression checksumFound = LMHelp.CreatePouHasAttribute(visuTypename, checksumAttribute);
						IExpression emptyMarkerFound = LMHelp.CreatePouHasAttribute(visuTypename, "visuattr_emptyinterface");

						IExpression exprHasInterface = LMBuilder.CreatePragmaOperatorExpression(null, Operator.Or, exprPragmaDefined, LMHelp.Duplicate(exprObjCanHaveInterface));
						IExpression exprChecksumCheck = LMBuilder.CreatePragmaOperatorExpression(null, Operator.Or, checksumFound, emptyMarkerFound);
						// The parameter assignments are emitted if any one of four holds:
						// VISU_ITFCHECKS_IGNORE is defined, the Exists test on the checksum
						// marker, the computed checksum attribute, or the empty-interface marker.
						// Otherwise the mismatch error is emitted.
						IExpression exprPragmaIf = LMBuilder.CreatePragmaOperatorExpression(null, Operator.Or, exprHasInterface, exprChecksumCheck);

						ISequenceStatement setParams = GenerateVisuParameterAssignments(node, instanceName);
						IStatement errorChecksumDoesntMatch = GetCompilerMessagePrecomp("InterfaceChecksum_Mismatch", true, false, node, node.ReferencedVisualization);
						AddStatement(LMBuilder.CreatePragmaIfStatement(
							null, exprPragmaIf, setParams, LMHelp.CreateSequenceStatement(errorChecksumDoesntMatch)), node);
					}
				}
				else if (_assignLocation.UpdateMethod)
				{
					// VarInOut parameters and parameters with an empty or null value are left out
					// here, so only input-style values are reassigned.
					string instanceName = _optDynamicInstances.GetInstance(node);
					if (instanceName != null)
					{
						bool bAtLeastOneParamAssigned = false;
						foreach (ITypeNode itn in node)
						{
							IBasicTypeNode btn = itn as IBasicTypeNode;
							if (btn != null)
							{
								if (btn.Value != null)
								{
									String initStr = btn.Value.ToString();
									if (initStr != string.Empty)
									{
										bool bOptional = false;
										if (btn is IBasicTypeNode2 && ((IBasicTypeNode2)btn).HasFlag(BasicTypeNodeFlags.VarInOut))
										{
											bOptional = true;
										}
										if (!bOptional)
										{
											IExpression exchangeVarNameExpr = LMBuilder.CreateCompoAccessExpression(
												null, LMHelp.CreateVarExpr(instanceName), LMHelp.CreateVarExpr(btn.Name));
											IExpression value = LMBuilder.ParseExpression(NodePositionPragma(btn) + initStr, true);
											bAtLeastOneParamAssigned = true;

											if (CompilerVersions.GE_V35_3)
											{
												_frameCaseGen.AddCaseStatement(instanceName,
													LMBuilder.CreateAssignmentStatement(null, exchangeVarNameExpr, value));
											}
											else
											{
												AddStatement(LMBuilder.CreateAssignmentStatement(null, exchangeVarNameExpr, value), node);
											}
										}
									}
								}
							}
						}

						// An instance with no assignable parameter still gets an empty statement,
						// so it keeps a case label and the labels of later instances do not shift.
						if (!bAtLeastOneParamAssigned && CompilerVersions.GE_V35_3)
						{
							_frameCaseGen.AddCaseStatement(instanceName, LMBuilder.CreateEmptyStatement(null));
						}
					}
				}
			}
		}

		/// <summary>
		/// Only VarInOut parameters are required. Any other unassigned parameter produces nothing.
		/// </summary>
		private void AddMissingVisuParameterAssignmentIfNecessary(IBasicTypeNode btn, ISequenceStatement2 seq)
		{
			Debug.Assert(seq != null, "seq != null");
			bool bVarInOut = false;
			IBasicTypeNode2 btn2 = btn as IBasicTypeNode2;
			if (btn2 != null)
			{
				bVarInOut = btn2.HasFlag(BasicTypeNodeFlags.VarInOut);
			}
			if (bVarInOut)
			{
				seq.AddStatement(GetCompilerMessagePrecomp("InterfaceParameterNotAssigned", true, false, btn, btn.Name));
			}
		}

		/// <summary>
		/// For each child: a basic node with non-empty text is assigned (REF= for VarInOut); an
		/// empty text triggers the missing check only when CompilerVersions.GE_V35_4 holds; null
		/// takes the ParameterStringOf path or the missing check. Non-basic children are assigned
		/// leaf by leaf through the expression generator.
		/// </summary>
		private ISequenceStatement2 GenerateVisuParameterAssignments(IVisualizationNode node, string instInfo)
		{
			ISequenceStatement2 seq = LMBuilder.CreateSequenceStatement(null);

			foreach (ITypeNode itn in node)
			{
				IBasicTypeNode btn = itn as IBasicTypeNode;
				if (btn != null)
				{
					if (btn.Value != null)
					{
						string initStr = btn.Value.ToString();
						if (initStr != string.Empty)
						{
							bool bVarInOut = false;
							if (btn is IBasicTypeNode2 && ((IBasicTypeNode2)btn).HasFlag(BasicTypeNodeFlags.VarInOut))
							{
								bVarInOut = true;
							}

							// Equals compares the value object with the string "0", so this only
							// fires for a string value of exactly "0". The REF= assignment is
							// still added after the error message.
							if (bVarInOut && btn.Value.Equals("0"))
							{
								seq.AddStatement(GetCompilerMessagePrecomp(
									"VarInOutInterfaceParameterAssignedWith0", true, false, btn, btn.Name));
							}

							Operator op = bVarInOut ? Operator.AssignRef : Operator.Assign;

							IExpression exchangeVarNameExpr = LMBuilder.CreateCompoAccessExpression(
								null, LMHelp.CreateVarExpr(instInfo), LMHelp.CreateVarExpr(btn.Name));
							IExpression value = LMBuilder.ParseExpression(NodePositionPragma(btn) + initStr, true);
							IStatement assignment = LMBuilder.CreateExpressionStatement(LMBuilder.CreateAssignmentExpression(null, exchangeVarNameExpr, value, op));

							// Non-literal scalar values are recorded, so a parameter set to the
							// literal 5 is not listed while a variable expression is.
							if (btn.Type != null && TypeInformationUtil.IsScalarDataType(btn.Type.Name) && 
								!(value is ILiteralExpression))
							{
								_assignmentValuesInitialize.Add(initStr);
							}
							seq.AddStatement(assignment);
						}
						else
						{
							if (CompilerVersions.GE_V35_4)
							{
								AddMissingVisuParameterAssignmentIfNecessary(btn, seq);
							}
						}
					}
					else if (btn.Attributes.HasAttribute(Attributes.ParameterStringOf))
					{
						HandleVisuInterfaceParameterStringOfAssignment(seq, instInfo, btn, node);
					}
					else
					{
						AddMissingVisuParameterAssignmentIfNecessary(btn, seq);
					}
				}
				else
				{
					// For a non-basic child, the generator builds paths that start at the instance
					// name and stop at the node's type. Leaves flagged OptionalAssign and leaves
					// with empty values are left out.
					ITypeNodeExpressionGenerator expressionProvider =
						(ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(Guids.ExpressionGenerator);
					expressionProvider.Prefix = instInfo;
					expressionProvider.GenerateUpToTypeName = node.Type.Name;

					foreach (IBasicTypeNode basicChildTypeNode in FindUsedChildBasicTypenodes(itn))
					{
						if (!(basicChildTypeNode is IBasicTypeNode2) || !((IBasicTypeNode2)basicChildTypeNode).HasFlag(BasicTypeNodeFlags.OptionalAssign))
						{
							expressionProvider.Node = basicChildTypeNode;
							IExpression exchangeVarNameExpr = LMBuilder.ParseExpression(expressionProvider.Expression, true);
							IExpression value = LMBuilder.ParseExpression(NodePositionPragma(basicChildTypeNode) + basicChildTypeNode.Value, true);
							seq.AddStatement(LMBuilder.CreateAssignmentStatement(null, exchangeVarNameExpr, value));
						}
					}
				}
			}

			return seq;
		}

		/// <summary>
		/// Copies a sibling parameter's text into this parameter as a string. VarInOut use, an
		/// empty attribute or an unknown sibling each add an error instead, and the later steps are
		/// skipped.
		/// </summary>
		private void HandleVisuInterfaceParameterStringOfAssignment(ISequenceStatement2 result, string instInfo, IBasicTypeNode btn, IVisualizationNode nodeParent)
		{
			Debug.Assert(result != null, "result != null");
			Debug.Assert(instInfo != null, "instInfo != null");
			Debug.Assert(nodeParent != null, "nodeParent != null");
			Debug.Assert(btn != null, "btn != null");
			Debug.Assert(btn.Attributes.HasAttribute(Attributes.ParameterStringOf), "btn.Attributes.HasAttribute(Attributes.ParameterStringOf)");

			bool bHasError = false;
			if (btn is IBasicTypeNode2 && ((IBasicTypeNode2)btn).HasFlag(BasicTypeNodeFlags.VarInOut))
			{
				bHasError = true;
				result.AddStatement(GetCompilerMessagePrecomp("ParameterStringOfOnlyOnInputs_Error_Pattern", true, false, btn, Attributes.ParameterStringOf));
			}
			string sourceVarName = btn.Attributes.GetAttributeValue(Attributes.ParameterStringOf);
			if (string.IsNullOrEmpty(sourceVarName))
			{
				bHasError = true;
				result.AddStatement(GetCompilerMessagePrecomp("ParameterStringOfMissingSource_Error_Pattern", true, false, btn, Attributes.ParameterStringOf));
			}

			if (!bHasError)
			{
				IBasicTypeNode btnSource = null;
				Debug.Assert(!string.IsNullOrEmpty(sourceVarName));
				// Looks for the first other basic sibling whose name matches the attribute
				// case-insensitively. The node itself is excluded, even if its own name matches.
				for (int i = 0; i < nodeParent.ChildCount; i++)
				{
					IBasicTypeNode2 child = nodeParent.GetChild(i) as IBasicTypeNode2;
					if (!ReferenceEquals(child, btn) && child != null
						&& string.Compare(child.Name, sourceVarName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						btnSource = child;
						break;
					}
				}
				if (btnSource == null)
				{
					bHasError = true;
					result.AddStatement(GetCompilerMessagePrecomp("ParameterStringOfMissingSourceVar_Error_Pattern", true, false, btn, sourceVarName, Attributes.ParameterStringOf));
				}

				if (!bHasError)
				{
					Debug.Assert(btnSource != null, "btnSource != null");
					string content = btnSource.Value != null ? btnSource.Value.ToString() : String.Empty;
					// An empty or null source value produces no assignment and no message.
					if (content.Length > 0)
					{
						QuotingHelper q = new QuotingHelper(false);

						IExpression strLiteral = LMBuilder.CreateLiteralExpression(null, q.UnquoteLiteral(content));

						// A non-null nested CONCAT expression replaces the plain string literal.
						IExpression value = GenerateNestedVisuInterfaceValue(_context.InterfaceInfo, content);
						if (value != null)
						{
							strLiteral = value;
						}

						// instance.varName := value;
						IExpression visuVarNameExpr = LMBuilder.CreateCompoAccessExpression(
							null, LMHelp.CreateVarExpr(instInfo), LMHelp.CreateVarExpr(btn.Name));

						result.AddStatement(LMBuilder.CreateAssignmentStatement(null, visuVarNameExpr, strLiteral));
					}
				}
			}
		}

		/// <summary>
		/// Returns null unless the text begins with an identifier that is an interface variable and
		/// is also the ParameterStringOf source of some input. Example: value "Name.Sub", variable
		/// Name and input Label with ParameterStringOf "Name" give CONCAT(Label, '.Sub').
		/// </summary>
		private IExpression GenerateNestedVisuInterfaceValue(VisualizationInterfaceInfo itfInfo, string value)
		{
			if (itfInfo == null)
			{
				return null;
			}

			Debug.Assert(value != null, "value != null");

			// Assuming this: 'TreeNode_'+Name
			// -> InterfaceInfo.Variables contains 'TreeNode_' and 'Name'

			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(value, false, false, false, false);
			IToken token;

			// First scan for: Identifier
			if (scanner.GetNext(out token) != TokenType.nl_Identifier)
			{
				return null;
			}

			string firstIdentifier = scanner.GetTokenText(token);
			// Node names only do not differ by case.
			Dictionary<string, VarInfo> usedVarsForParameterStrings = 
				new Dictionary<string, VarInfo>(StringComparer.OrdinalIgnoreCase);
			// Set if any interface variable matches. A matching variable is not itself added to
			// the lookup map, because of the else.
			bool bFoundExact = false;
			foreach (VarInfo child in itfInfo.Variables)
			{
				if (String.Compare(child.name.Trim(), firstIdentifier.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
				{
					bFoundExact = true;
				}
				else if (child.vartype == Operator.Input && child.GetAttributeValue(Attributes.ParameterStringOf) != null)
				{
					usedVarsForParameterStrings[child.GetAttributeValue(Attributes.ParameterStringOf)] = child; // replace
				}
			}
			VarInfo varInfo;
			if (bFoundExact && usedVarsForParameterStrings.TryGetValue(firstIdentifier, out varInfo))
			{
				// Removes only the first identifier token by its offset and length. The rest,
				// quotes included, becomes the literal text.
				string mergeStr = value.Remove(token.SourceOffset, token.Length);
				return LMHelp.CreateFunctionCallExpression(_context.Identifiers.StandardConcat,
					new IExpression[] { LMHelp.CreateVarExpr(varInfo.name), LMBuilder.CreateLiteralExpression(null, mergeStr) });
			}
			return null;
		}


		/// <summary>
		/// Each basic child adds its name, type name and direction. Output wins over InOut, and a
		/// node without those flags, or not an IBasicTypeNode2, counts as Input. Non-basic children
		/// do not affect the checksum.
		/// </summary>
		private long CalculateVisualizationNodeChecksum(IVisualizationNode node)
		{
			InterfaceChecksumCalculator calc = new InterfaceChecksumCalculator();
			foreach (ITypeNode itn in node)
			{
				if (itn is IBasicTypeNode)
				{
					IBasicTypeNode2 btn2 = itn as IBasicTypeNode2;
					Operator op = Operator.Input;
					if (btn2 != null)
					{
						if (btn2.HasFlag(BasicTypeNodeFlags.VarOutput))
						{
							op = Operator.Output;
						}
						else if (btn2.HasFlag(BasicTypeNodeFlags.VarInOut))
						{
							op = Operator.Inout;
						}
					}
					calc.AddVariable(itn.Name, itn.Type.Name, op);
				}
			}
			return calc.CalculateChecksum();
		}
		#endregion HandleVisualizationNodes

		#region HandleMultipleInstancePointer
		/// <summary>
		/// Works in the init method at any depth. The instance comes from MultipleUsages for the
		/// pointer's single child, and only children that MultipleUsages marks for assignment get
		/// the address statement.
		/// </summary>
		private void HandleMultipleInstancePointer(IPointerTypeNode pnode, LazyDuplicateExpression curAccess)
		{
			if (_assignLocation.InitMethod && _optDynamicInstances != null)
			{
				ITypeNode child = GetPointerChildNode(pnode);
				if (_optDynamicInstances.MultipleUsages.IsToAssign(child))
				{
					string instanceName = _optDynamicInstances.MultipleUsages.GetInstance(child);
					AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, LMHelp.CreateVarExpr(instanceName), false), pnode);
				}
			}
		}
		#endregion HandleMultipleInstancePointer

		#region HandleBitOffsetAssignment
		/// <summary>
		/// The bit-offset attribute names another node, and the path is assigned the Shl1 operator
		/// applied to that node's value. Returns true whenever the attribute exists, which
		/// suppresses the normal value even when no statement is built.
		/// </summary>
		private bool HandleBitOffsetAssignment(IBasicTypeNode node, LazyDuplicateExpression curAccess)
		{
			string bitValue;
			if (Utilities.NodeGetBitOffset(node, _context.LanguageModelVersionCombined, out bitValue))
			{
				IVisualizationProfile3 curVisualProfile = Common.VisualProfileManager.ActiveProfile as IVisualizationProfile3;
				if (curVisualProfile != null && curVisualProfile.ProfileInfo2.LanguageModelVersionInfo.GE(1, 0))
				{
					IExpression init = null;

					ITypeNode parent = node.Parent;
					// In the update method the search covers the node's siblings. Otherwise it
					// covers the tree's top-level nodes. Names are compared case-insensitively,
					// and the last match wins.
					if (parent != null && _assignLocation.UpdateMethod)
					{
						foreach (ITypeNode parentChild in parent)
						{
							if (parentChild.Name.ToLowerInvariant().Equals(bitValue.ToLowerInvariant()) && parentChild is IBasicTypeNode)
							{
								init = TypeNodeValueAssignmentHelper.GetBasicNodeAssignmentValue(
									_converter, (IBasicTypeNode)parentChild, _context, NodePositionLazy(parentChild), LMHelp);
							}
						}
					}
					else if (_tnt != null)
					{
						foreach (ITypeNode parentChild in _tnt.TypeNodes)
						{
							if (parentChild.Name.ToLowerInvariant().Equals(bitValue.ToLowerInvariant()) && parentChild is IBasicTypeNode)
							{
								init = TypeNodeValueAssignmentHelper.GetBasicNodeAssignmentValue(
									_converter, (IBasicTypeNode)parentChild, _context, NodePositionLazy(parentChild), LMHelp);
							}
						}
					}
					if (init != null)
					{
						IStatement bitOffsetAssignment = LMBuilder.CreateAssignmentStatement(
							NodePosition(node),
							curAccess.DuplicatedExpression,
							LMBuilder.CreateOperatorExpression(NodePosition(node), Operator.Shl1,
							                                   init));
						AddStatement(bitOffsetAssignment, node);
					}
				}
				return true;
			}
			return false;
		}
		#endregion HandleBitOffsetAssignment

		#region HandleNamedObjectAssignment
		private bool HandleNamedObjectAssignment(IBasicTypeNode btn, LazyDuplicateExpression curAccess)
		{
			Debug.Assert(btn != null,"btn != null");
			Debug.Assert(curAccess != null, "curAccess != null");

			if (btn.Value is INamedStyleObject)
			{
				INamedStyleObject value = (INamedStyleObject)btn.Value;

				IExpression initValLiteral = 
					TypeNodeValueAssignmentHelper.GetBasicNodeAssignmentValue(_converter, btn, value.FallbackValue, _context, NodePositionLazy(btn), LMHelp);

				IExpression fieldExpr = StylesNamedObjectsHelper.GetNamedObjectIdentifierExpr(value.CanonicalName, true, LMHelp);

				string warning = string.Format(Strings.StyleValueNotDefined_Warning, value.CanonicalName);

				IExpression assignValue =
					LMBuilder.CreateDefinedExpression(null, LMBuilder.CreateVariableReference(null, DUP(fieldExpr)));

				IExprementPosition pos = NodePosition(btn);

				IStatement thenStmt = LMBuilder.CreateAssignmentStatement(pos, curAccess.DuplicatedExpression, fieldExpr);
				IStatement elseStmt = LMBuilder.CreateAssignmentStatement(pos, curAccess.DuplicatedExpression, initValLiteral);

				// The warning's position falls back to 0 when there is no base position.
				IStatement elseAssignmentsAndWarning =
					LMHelp.CreateMessageStatement(warning, Severity.Warning, (pos != null) ? pos.Position : 0, true);

				IStatement readValueFromNamedObjectIf = 
					LMBuilder.CreatePragmaIfStatement(pos, assignValue,
					                                  LMHelp.CreateSequenceStatement(thenStmt),
					                                  LMHelp.CreateSequenceStatement(elseAssignmentsAndWarning, elseStmt));

				AddStatement(readValueFromNamedObjectIf, btn);
				return true;
			}
			return false;
		}
		#endregion HandleNamedObjectAssignment

		#region HandleTextStringAssignment
		/// <summary>
		/// Only in the init method, with dynamic instances, for AllocateText nodes that have a
		/// string instance. Returning true ends the visit of the node before any plain value is
		/// assigned.
		/// </summary>
		private bool HandleTextStringAssignment(IBasicTypeNode btn, LazyDuplicateExpression curAccess)
		{
			if (btn != null && _assignLocation.InitMethod && _optDynamicInstances != null)
			{
				if (Utilities.NodeHasOldAttribute(btn, CommonAttributes.BasicTextStringProvider, Attributes.AllocateText))
				{
					string strInstanceName = _optDynamicInstances.GetStringInstance(btn);
					if (strInstanceName != null)
					{
						AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, LMHelp.CreateVarExpr(strInstanceName), false), btn);
						return true;
					}
				}
			}
			return false;
		}
		#endregion HandleTextStringAssignment

		#region HandleSizeAssignment
		/// <summary>
		/// Sets the destination node's Value to SIZEOF(value). A missing value or attribute does
		/// nothing, while an empty attribute or an unknown destination adds a warning.
		/// </summary>
		private void HandleSizeAssignment(IBasicTypeNode node, IExpression value)
		{
			if (value == null)
			{
				return;
			}
			if (!Utilities.NodeHasOldAttribute(node, CommonAttributes.SizeAssignSource, Attributes.SizeAssignment.Source))
			{
				return;
			}
			string sizeAssignDest = node.Attributes.GetAttributeValue(Attributes.SizeAssignment.Source);
			if (sizeAssignDest.Length == 0)
			{
				AddCompilerMessage("SizeAssignmentAttributeNoValue_Warning", /*error*/ false, node, node.Name);
				return;
			}
			IBasicTypeNode nodeToAssignTo = FindBasicTypeNodeByAssignDest(node, sizeAssignDest, Attributes.SizeAssignment.Destination);
			if (nodeToAssignTo == null)
			{
				AddCompilerMessage("SizeAssignmentDestinationNotFound_Warning", /*error*/ false, node, sizeAssignDest, node.Name);
				return;
			}
			nodeToAssignTo.Value = LMHelp.Builder.CreateOperatorExpression(NodePosition(node), Operator.SizeOf, value);
		}
		#endregion HandleSizeAssignment

		#region HandleTypeAssignment
		/// <summary>
		/// Same lookup and warnings as HandleTypeAssignment. Unless UseSystemTypeClass is set, the
		/// destination gets the converted visu type ORed with
		/// VisuElems.Visu_Constants.VAR_EXTENSION_CONVERSION, whatever the compiler version.
		/// </summary>
		private void HandleTypeAssignmentForVariableWithConversion(IBasicTypeNode node, IExpression value)
		{
			if (value == null)
			{
				return;
			}
			if (!Utilities.NodeHasOldAttribute(node, CommonAttributes.BasicTypeAssignSource, Attributes.TypeAssignment.Source))
			{
				return;
			}

			string typeAssignDest = node.Attributes.GetAttributeValue(Attributes.TypeAssignment.Source);
			if (typeAssignDest.Length == 0)
			{
				AddCompilerMessage("TypeAssignmentAttributeNoValue_Warning", false, node, node.Name);
				return;
			}
			IBasicTypeNode nodeToAssignTo = FindBasicTypeNodeByAssignDest(node, typeAssignDest, Attributes.TypeAssignment.Destination);
			if (nodeToAssignTo == null)
			{
				AddCompilerMessage("TypeAssignmentDestinationNotFound_Warning", false, node, typeAssignDest, node.Name);
				return;
			}

			IExpression assignedValue = LMBuilder.CreateOperatorExpression(NodePosition(nodeToAssignTo), Operator.TypeOf, DUP(value));

			if (nodeToAssignTo.Attributes.HasAttribute(Attributes.TypeAssignment.UseSystemTypeClass))
			{
				nodeToAssignTo.Value = assignedValue;
			}
			else
			{
				IConversionExpression typeConversion =
					LMBuilder.CreateConversionExpression(null, TypeClass.Int, TypeClass.DWord,
					                                     LMHelp.CreateFunctionCallExpression(_context.Identifiers.Visu_FctGetVisuType, new IExpression[] { assignedValue }));

				IExpression visuConsts = LMBuilder.CreateCompoAccessExpression(null, LMHelp.CreateVarExpr("VisuElems"), LMHelp.CreateVarExpr("Visu_Constants"));

				IVariableExpression2 conversionConst = LMHelp.CreateVarExpr("VAR_EXTENSION_CONVERSION");

				IExpression toCheck = LMHelp.Builder.CreateCompoAccessExpression(null, visuConsts, conversionConst);

				LMBuilder.CreateOperatorExpression(null, Operator.Or, typeConversion, toCheck);

				nodeToAssignTo.Value =
					LMBuilder.CreateOperatorExpression(null, Operator.Or, typeConversion, toCheck);
			}
		}

		/// <summary>
		/// The destination node gets TYPEOF(value), either raw with UseSystemTypeClass or passed to
		/// the visu type function. When CompilerVersions.GE_V35_2 holds, that function's result is
		/// also converted from Int to DWord.
		/// </summary>
		private void HandleTypeAssignment(IBasicTypeNode node, IExpression value)
		{
			if (value == null)
			{
				return;
			}
			if (!Utilities.NodeHasOldAttribute(node, CommonAttributes.BasicTypeAssignSource, Attributes.TypeAssignment.Source))
			{
				return;
			}

			string typeAssignDest = node.Attributes.GetAttributeValue(Attributes.TypeAssignment.Source);
			if (typeAssignDest.Length == 0)
			{
				AddCompilerMessage("TypeAssignmentAttributeNoValue_Warning", false, node, node.Name);
				return;
			}
			IBasicTypeNode nodeToAssignTo = FindBasicTypeNodeByAssignDest(node, typeAssignDest, Attributes.TypeAssignment.Destination);
			if (nodeToAssignTo == null)
			{
				AddCompilerMessage("TypeAssignmentDestinationNotFound_Warning", false, node, typeAssignDest, node.Name);
				return;
			}

			IExpression assignedValue = LMBuilder.CreateOperatorExpression(NodePosition(nodeToAssignTo), Operator.TypeOf, DUP(value));

			if (nodeToAssignTo.Attributes.HasAttribute(Attributes.TypeAssignment.UseSystemTypeClass))
			{
				nodeToAssignTo.Value = assignedValue;
			}
			else
			{
				if (CompilerVersions.GE_V35_2)
				{
					nodeToAssignTo.Value =
						LMBuilder.CreateConversionExpression(null, TypeClass.Int, TypeClass.DWord,
						                                     LMHelp.CreateFunctionCallExpression(_context.Identifiers.Visu_FctGetVisuType, new IExpression[] { assignedValue }));
				}
				else
				{
					nodeToAssignTo.Value =
						LMHelp.CreateFunctionCallExpression(_context.Identifiers.Visu_FctGetVisuType, new IExpression[] { assignedValue });
				}
			}
		}
		#endregion HandleTypeAssignment

		#endregion [private] HandleXYZ

		#region [private] FindBasicTypeNodeByAssignDest
		/// <summary>
		/// Searches the siblings after the source, testing basic nodes directly and searching other
		/// subtrees depth-first. If nothing is found it repeats from the parent among its own later
		/// siblings, up to the root, and returns null there.
		/// </summary>
		private IBasicTypeNode FindBasicTypeNodeByAssignDest(ITypeNode nodeSource, string stTypeAssignDest, string stAttribute)
		{
			ITypeNode parent = nodeSource.Parent;
			if (parent == null)
			{
				return null;
			}
			bool bSourceFound = false;
			foreach (ITypeNode tn in parent)
			{
				if (!bSourceFound)
				{
					// search for source node and start from here
					if (ReferenceEquals(nodeSource, tn))
					{
						bSourceFound = true;
					}
				}
				else
				{
					if (tn is IBasicTypeNode)
					{
						if (IsBasicTypeNodeWithAssignDest(tn, stTypeAssignDest, stAttribute))
						{
							return (IBasicTypeNode)tn;
						}
					}
					else
					{
						IBasicTypeNode nodeFound = FindBasicTypeNodeByAssignDestInSubtree(tn, stTypeAssignDest, stAttribute);
						if (nodeFound != null)
						{
							return nodeFound;
						}
					}
				}
			}
			return FindBasicTypeNodeByAssignDest(parent, stTypeAssignDest, stAttribute);
		}

		/// <summary>
		/// Pre-order depth-first search: each child is tested before its descendants, and the first
		/// match returns at once.
		/// </summary>
		private IBasicTypeNode FindBasicTypeNodeByAssignDestInSubtree(ITypeNode tnSubtree, string stAssignDest, string stAttribute)
		{
			IBasicTypeNode nodeFound;
			foreach (ITypeNode tn in tnSubtree)
			{
				if (IsBasicTypeNodeWithAssignDest(tn, stAssignDest, stAttribute))
				{
					return (IBasicTypeNode)tn;
				}
				nodeFound = FindBasicTypeNodeByAssignDestInSubtree(tn, stAssignDest, stAttribute);
				if (nodeFound != null)
				{
					return nodeFound;
				}
			}
			return null;
		}
		#endregion [private] FindBasicTypeNodeByAssignDest

		#region [private] FindStructuredTypeNodeByAssignDest
		/// <summary>
		/// Same upward search as FindBasicTypeNodeByAssignDest, but it tests struct nodes directly
		/// and searches inside any non-struct sibling.
		/// </summary>
		private IStructuredTypeNode FindStructuredTypeNodeByAssignDest(ITypeNode nodeSource, string stTypeAssignDest, string stAttribute)
		{
			ITypeNode parent = nodeSource.Parent;
			if (parent == null)
			{
				return null;
			}
			bool bSourceFound = false;
			foreach (ITypeNode tn in parent)
			{
				if (!bSourceFound)
				{
					// search for source node and start from here
					if (ReferenceEquals(nodeSource, tn))
					{
						bSourceFound = true;
					}
				}
				else
				{
					if (tn is IStructuredTypeNode)
					{
						if (IsStructuredTypeNodeWithAssignDest(tn, stTypeAssignDest, stAttribute))
						{
							return (IStructuredTypeNode)tn;
						}
					}
					else
					{
						IStructuredTypeNode nodeFound = FindStructuredTypeNodeByAssignDestInSubtree(tn, stTypeAssignDest, stAttribute);
						if (nodeFound != null)
						{
							return nodeFound;
						}
					}
				}
			}
			return FindStructuredTypeNodeByAssignDest(parent, stTypeAssignDest, stAttribute);
		}

		private IStructuredTypeNode FindStructuredTypeNodeByAssignDestInSubtree(ITypeNode tnSubtree, string stAssignDest, string stAttribute)
		{
			IStructuredTypeNode nodeFound;
			foreach (ITypeNode tn in tnSubtree)
			{
				if (IsStructuredTypeNodeWithAssignDest(tn, stAssignDest, stAttribute))
				{
					return (IStructuredTypeNode)tn;
				}
				nodeFound = FindStructuredTypeNodeByAssignDestInSubtree(tn, stAssignDest, stAttribute);
				if (nodeFound != null)
				{
					return nodeFound;
				}
			}
			return null;
		}
		#endregion [private] FindStructuredTypeNodeByAssignDest 

		#region [private] IsXnodeWithAssignDest
		/// <summary>
		/// Only the AssignConversionDest attribute is supported. The compare is ordinal and
		/// case-sensitive.
		/// </summary>
		private bool IsStructuredTypeNodeWithAssignDest(ITypeNode tn, string stAssignDest, string stAttribute)
		{
			if (!(tn is IStructuredTypeNode))
			{
				return false;
			}
			if (stAttribute == Attributes.AssignConversionDest)
			{
				string stNodeAssignDest = tn.Attributes.GetAttributeValue(Attributes.AssignConversionDest);
				return string.Compare(stNodeAssignDest, stAssignDest) == 0;
			}

			return false;
		}

		/// <summary>
		/// Supports only the type- and size-assignment destination attributes. A node must carry
		/// the attribute, and its value must match exactly, including case.
		/// </summary>
		private bool IsBasicTypeNodeWithAssignDest(ITypeNode tn, string stAssignDest, string stAttribute)
		{
			if (!(tn is IBasicTypeNode))
			{
				return false;
			}
			if (stAttribute == Attributes.TypeAssignment.Destination)
			{
				if (!Utilities.NodeHasOldAttribute(tn, CommonAttributes.TypeAssignDest, Attributes.TypeAssignment.Destination))
				{
					return false;
				}
				string stNodeAssignDest = tn.Attributes.GetAttributeValue(Attributes.TypeAssignment.Destination);
				return string.Compare(stNodeAssignDest, stAssignDest) == 0;
			}
			else if (stAttribute == Attributes.SizeAssignment.Destination)
			{
				if (!Utilities.NodeHasOldAttribute(tn, CommonAttributes.SizeAssignDest, Attributes.SizeAssignment.Destination))
				{
					return false;
				}
				string stNodeAssignDest = tn.Attributes.GetAttributeValue(Attributes.SizeAssignment.Destination);
				return string.Compare(stNodeAssignDest, stAssignDest) == 0;
			}
			return false;
		}
		#endregion [private] IsXnodeWithAssignDest

		#region [private] GenerateConversionAssign
		/// <summary>
		/// Finds the struct marked with the matching AssignConversionDest and assigns the
		/// conversion variable to it. Its path is built as a member of the current path top, that
		/// is, of the basic node's parent.
		/// </summary>
		private IStatement GenerateConversionAssign(IBasicTypeNode node, IVariableWithConversion nodeConv)
		{
			// -> value of node is something like 'Instance.Temp.Conversion.Convert(ANY_TO_REAL(Instance.Value))'
			string typeAssignDest = node.Attributes.GetAttributeValue(Attributes.AssignConversionSource);
			if (typeAssignDest.Length == 0)
			{
				AddCompilerMessage("AssignConversionDestAttributeNoValue_Warning", false, node, node.Name);
				return null;
			}
			IStructuredTypeNode nodeConversion = FindStructuredTypeNodeByAssignDest(node, typeAssignDest, Attributes.AssignConversionDest);
			if (nodeConversion == null)
			{
				AddCompilerMessage("TypeAssignmentDestinationNotFound_Warning", false, node, typeAssignDest, node.Name);
				return null;
			}

			LazyDuplicateExpression curAccess;

			if (!string.IsNullOrEmpty(nodeConversion.Name))
			{
				// Push a temporary variable onto the stack
				_instancePath.PushVariable(nodeConversion.Name);
				curAccess = _instancePath.Pop();
			}
			else
			{
				curAccess = _instancePath.Peek();
			}

			IStatement assignSrcConversion = LMBuilder.CreateAssignmentStatement(null, curAccess.DuplicatedExpression, LMHelp.CreateVarExpr(nodeConv.Conversion));

			return assignSrcConversion;
		}
		#endregion [private] GenerateConversionAssign

        #region GenerateAssignAddress
        /// <summary>
        /// Three cases: an addressable value gets an address assignment, optionally with a type
        /// assertion; any other value, unless OnlyVarAccess is set, is first copied into an
        /// instance variable; with OnlyVarAccess the result is an OnlyVariableAllowed error.
        /// </summary>
        private IStatement GenerateAssignAddress(LazyDuplicateExpression curAccess, IExpression value, bool bOnlyVarAccess, string stForcedType, IBasicTypeNode node)
		{
			Debug.Assert(curAccess != null, "curAccess != null");
			Debug.Assert(value != null, "value != null");

			IExprementPosition pos = NodePosition(node);

			ISequenceStatement result = LMHelp.CreateSequenceStatement();

			bool bVarWithConversion = false;
			IVariableWithConversion nodeConvValue = null;
			if (node.Value is IVariableWithConversion)
			{
				nodeConvValue = node.Value as IVariableWithConversion;
				bVarWithConversion = true;
			}
			
			if (value is IVariableExpression || value is ICompoAccessExpression || value is IIndexAccessExpression || value is IGlobalScopeExpression || value is IDeRefAccessExpression)
			{
				IStatement typeAssertion = null;
				if (stForcedType != null)
				{
					IExpression resultingExpression;
					// A forced BOOL accepts BOOL, BIT or a reference to either. Any other forced
					// type accepts that type or a reference to it. Example: "INT" gives
					// HASTYPE(value, INT) OR HASTYPE(value, REFERENCE TO INT).
					if (stForcedType.ToLowerInvariant().Equals("bool"))
					{
						IHasTypeExpression hasBool = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.CreateSimpleType(TypeClass.Bool));
						IHasTypeExpression hasBit = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.CreateSimpleType(TypeClass.Bit));
						IHasTypeExpression refBool = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.ParseType("REFERENCE TO BOOL", false));
						IHasTypeExpression refBit = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.ParseType("REFERENCE TO BIT", false));
						IExpression boolOrExpr = LMBuilder.CreatePragmaOperatorExpression(pos, Operator.Or, hasBool, refBool);
						IExpression bitOrExpr = LMBuilder.CreatePragmaOperatorExpression(pos, Operator.Or, hasBit, refBit);
						resultingExpression = LMBuilder.CreatePragmaOperatorExpression(pos, Operator.Or, bitOrExpr, boolOrExpr);
					}
					else
					{
						IHasTypeExpression hasType = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.ParseType(stForcedType, false));
						IHasTypeExpression refType = LMBuilder.CreateHasTypeExpression(pos, LMBuilder.CreateVariableReference(pos, value), LMBuilder.ParseType("REFERENCE TO " + stForcedType, false));
						resultingExpression = LMBuilder.CreatePragmaOperatorExpression(pos, Operator.Or, hasType, refType);
					}
					string AssertionErrorMessage = string.Format(Strings.WrongExpressionType_Error, value.ToString(), stForcedType);
					typeAssertion = LMBuilder.CreatePragmaAssertion(pos, resultingExpression, AssertionErrorMessage);
				}
				
				if (PropertySupportActive(node))
				{
					GeneratePropertyAwareAssignment(curAccess, value, node, pos, result);
				}
				else if (!bVarWithConversion)
				{
					result.AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, value, true));
				}
                else
                {
                    GenerateAssignAdressForVariableWithConversion(node, ref result, pos, curAccess, nodeConvValue, value, false);
                }
				// The assertion comes after the assignment, and typeAssertion is still null when
				// no forced type was given.
				result.AddStatement(typeAssertion);
			}
			else if (!bOnlyVarAccess)
			{
				if (!bVarWithConversion)
				{
					IExpression instance = AddInstanceVariable("__LAZY", node);

					// most literals where they are not indirectly used and vars without conversion are needed
					// for this purpose the global lazy type can be used
					// only for some literal types at the moment
					ILiteralExpression literalExpr = value as ILiteralExpression;
					if (IsNumericLiteralOfValue(1, literalExpr))
					{
						// enum might be a problem, because the increased size is considered and the _LIB strings differ in size sometimes
						// real might be a problem, so only int constants are replaced
						value = LMBuilder.CreateLiteralExpression(pos, 1, TypeClass.Int);
					}
					else if (IsNumericLiteralOfValue(0, literalExpr))
					{
						value = LMBuilder.CreateLiteralExpression(pos, 0, TypeClass.Int);
					}

					result.AddStatement(LMBuilder.CreateAssignmentStatement(pos, DUP(instance), DUP(value)));

					if (CompilerVersions.GE_V35_3 && PropertySupportActive(node))
					{
						GeneratePropertyAwareAssignment(curAccess, DUP(instance), node, pos, result);
					}
					else
					{
						result.AddStatement(LMBuilder.CreatePragmaStatement2(null, "lazytypeinference off"));
						result.AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, instance, true));
						result.AddStatement(LMBuilder.CreatePragmaStatement2(null, "lazytypeinference on"));
					}

					// This replaces the type value that visit(IBasicTypeNode) already wrote into
					// the destination node with TYPEOF of the instance variable, because the later
					// call wins.
					HandleTypeAssignment(node, instance);
				}
                else
                {
                   // set own lazy type here.
                    GenerateAssignAdressForVariableWithConversion(node, ref result, pos, curAccess, nodeConvValue, value, true);
                }
			}
			else
			{
				result.AddStatement(GetCompilerMessagePrecomp("OnlyVariableAllowed_Error", true, false, node));
			}
			return result;
		}


		#region GenerateAssignAdressForVariableWithConversion
		/// <summary>
        /// Visu convention for variables with conversion.
        /// </summary>
        private void GenerateAssignAdressForVariableWithConversion(IBasicTypeNode node, ref ISequenceStatement result, IExprementPosition position, LazyDuplicateExpression curAccess, IVariableWithConversion nodeConvValue, IExpression value, bool bNeedLazyVar)
		{
			// Read-only unit conversion skips the extension structure. A REAL instance variable
			// holds the converted value, and the path receives its address.
			if (node.Attributes.HasAttribute(Attributes.UnitConversionReadOnly))
			{
				ISequenceStatement uniqueScope = LMHelp.CreateSequenceStatement();
				IExpression lazyDoubleReadOnly = AddInstanceVariable("REAL", node);
				string formula = string.Format("{0}.Convert(ANY_TO_REAL({1}))", nodeConvValue.Conversion, nodeConvValue.Variable);

				IExpression convertLiteral = LMBuilder.ParseExpression(formula);
				uniqueScope.AddStatement(LMBuilder.CreateAssignmentStatement(null, LMHelp.Duplicate(lazyDoubleReadOnly), convertLiteral));
				uniqueScope.AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, lazyDoubleReadOnly, false));

				result.AddStatement(uniqueScope);
				HandleTypeAssignment(node, lazyDoubleReadOnly);

				return;
			}
			
			IExpression visuExtInstance = AddInstanceVariable("VisuElems.PointerVarExtension", node);
			IExpression visuExtData = AddInstanceVariable("VisuElems.ExtensionData", node);
			ISequenceStatement2 uniqueScopeBuffer = LMHelp.CreateSequenceStatement();

			// Create an if version statement as well

			IExpression versionCheck = LMBuilder.CreateDefinedExpression(null,
				LMBuilder.CreateVariableReference(null, LMBuilder.ParseExpression("VisuElems._VISUELEMBASE_VERSION_LARGEROREQUAL_3_5_4_0_")));
			versionCheck = LMBuilder.CreatePragmaOperatorExpression(null, Operator.Exists, versionCheck, null);

			IStatement fatalError = LMHelp.CreateMessageStatement(Strings.VisuProfileTooOldForConversion, Severity.Error, true);
							
			IStatement verCheckStmt = LMBuilder.CreatePragmaIfStatement(null, LMHelp.Duplicate(versionCheck),
																	   LMHelp.CreateSequenceStatement(fatalError), null);
			uniqueScopeBuffer.AddStatement(verCheckStmt);

			IVariableExpression2 cData = LMHelp.CreateVarExpr("ConversionData");
			IExpression conversionData = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtData, cData);
			uniqueScopeBuffer.AddStatement(LMHelp.Builder.CreateAssignmentStatement(position, conversionData,
																					LMHelp.CreateVarExpr(nodeConvValue.Conversion)));
			IExpression lazyDouble = null;
			// Values that are not addressable are copied into a lazy variable first, and pVar
			// takes that variable's address with lazy type inference switched off.
			if (bNeedLazyVar)
			{
				lazyDouble = AddInstanceVariable("__LAZY", node);
				uniqueScopeBuffer.AddStatement(LMBuilder.CreateAssignmentStatement(position, DUP(lazyDouble), DUP(value)));
				uniqueScopeBuffer.AddStatement(LMBuilder.CreatePragmaStatement2(null, "lazytypeinference off"));

				IVariableExpression2 pVar = LMHelp.CreateVarExpr("pVar");
				IExpression pVarValue = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtInstance, pVar);
				uniqueScopeBuffer.AddStatement(LMHelp.CreateAddressAssignStatment(pVarValue, lazyDouble, false));
				uniqueScopeBuffer.AddStatement(LMBuilder.CreatePragmaStatement2(null, "lazytypeinference on"));
			}
			else
			{
				IVariableExpression2 pVar = LMHelp.CreateVarExpr("pVar");
				IExpression pVarValue = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtInstance, pVar);
				uniqueScopeBuffer.AddStatement(LMHelp.CreateAddressAssignStatment(pVarValue, value, true));
			}

			IVariableExpression2 typeExtension = LMHelp.CreateVarExpr("typeExtension");
			IExpression typeExtensionAccess = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtInstance, typeExtension);

			IExpression visuExtTypeType = LMBuilder.CreateCompoAccessExpression(position, LMHelp.CreateVarExpr("VisuElems"), LMHelp.CreateVarExpr("VisuEnumVarExtensionType"));

			IVariableExpression2 conversion = LMHelp.CreateVarExpr("Conversion");
			IExpression conversionTypeAccess = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtTypeType, conversion);
			uniqueScopeBuffer.AddStatement(LMHelp.Builder.CreateAssignmentStatement(position, typeExtensionAccess, conversionTypeAccess));

			IVariableExpression2 dataExt = LMHelp.CreateVarExpr("data");
			IExpression visuExtData_ = LMHelp.Builder.CreateCompoAccessExpression(position, visuExtInstance, dataExt);
			uniqueScopeBuffer.AddStatement(LMHelp.Builder.CreateAssignmentStatement(position, visuExtData_, visuExtData));
			uniqueScopeBuffer.AddStatement(LMHelp.CreateAddressAssignStatment(curAccess.DuplicatedExpression, visuExtInstance, false));
			result.AddStatement(uniqueScopeBuffer);

			// The type assignment refers to the lazy copy when one was made, and to the original
			// value otherwise.
			if (bNeedLazyVar)
			{
				HandleTypeAssignmentForVariableWithConversion(node, lazyDouble);
			}
			else
			{
				HandleTypeAssignmentForVariableWithConversion(node, value);
			}
		}
		#endregion GenerateAssignAdressForVariableWithConversion

		#region GeneratePropertyAwareAssignment
		/// <summary>
		/// Assigns the value into a new lazy variable with the MultiAssign operator, then assigns
		/// that variable's address to the destination.
		/// </summary>
		private void GeneratePropertyAwareAssignment(LazyDuplicateExpression assignDestination, IExpression value, IBasicTypeNode node, 
														IExprementPosition position, ISequenceStatement result)
		{
			Debug.Assert(assignDestination != null, "assignDestination != null");
			Debug.Assert(value != null, "value != null");
			Debug.Assert(node != null, "node != null");
			Debug.Assert(position != null, "position != null");
			Debug.Assert(result != null, "result != null");

			IExpression propertyDest = AddInstanceVariable("__LAZY", node);
			IExpression multiAssignment = LMBuilder.CreateOperatorExpression(position, Operator.MultiAssign, DUP(value), propertyDest);
			IStatement multiAssignStmt = LMBuilder.CreateExpressionStatement(multiAssignment);
			result.AddStatement(multiAssignStmt);
			result.AddStatement(LMHelp.CreateAddressAssignStatment(assignDestination.DuplicatedExpression, propertyDest, true));
		}
		#endregion GeneratePropertyAwareAssignment

		#region [private] PropertySupportActive
		/// <summary>
		/// Three conditions must hold: the active profile's language model is at least 2.0, general
		/// property support is switched on, and the node has OptionalPropertyAssign.
		/// </summary>
		private static bool PropertySupportActive(ITypeNode node)
		{
			Debug.Assert(node != null, "node != null");

			IVisualizationProfile3 curVisualProfile = Common.VisualProfileManager.ActiveProfile as IVisualizationProfile3;

			return curVisualProfile != null && curVisualProfile.ProfileInfo2.LanguageModelVersionInfo.GE(2, 0)
				   && VisualOptionsWatcher.Singleton.GeneralPropertySupport && node.Attributes.HasAttribute(Attributes.OptionalPropertyAssign);
		}
		#endregion [private] PropertySupportActive
		#endregion GenerateAssignAddress

		#region [private] NodePosition, NodePositionPragma
		/// <summary>
		/// The base position is cloned before its TypeNodeId is set, so the shared base stays
		/// unchanged. Without a base position the result is null.
		/// </summary>
		private IExprementPosition NodePosition(ITypeNode node)
		{
			IExprementPosition VarIndexExprPos = null;
			if (node != null && _optBasePos != null)
			{
				VisualSourcePosition extPos1 = (VisualSourcePosition)_optBasePos.Clone();
				extPos1.TypeNodeId = node.IdNumber;
				return LMBuilder.CreateExprementPosition(extPos1.Position);
			}
			return VarIndexExprPos;
		}
		private string NodePositionPragma(ITypeNode node)
		{
			if (node != null && _optBasePos != null)
			{
				VisualSourcePosition extPos1 = (VisualSourcePosition)_optBasePos.Clone();
				extPos1.TypeNodeId = node.IdNumber;
				return extPos1.PositionPragma;
			}
			return string.Empty;
		}
		private LazySourcePosition NodePositionLazy(ITypeNode node)
		{
			if (node != null && _optBasePos != null)
			{
				return new LazySourcePosition(_optBasePos, node);
			}
			return LazySourcePosition.EmptyPosition;
		}
		#endregion [private] NodePosition, NodePositionPragma

		#region [private] AddInstanceVariable, AddStatement, GetPointerChildNode, FindUsedChildBasicTypenodes
		/// <summary>
		/// Each call declares a fresh unique name based on "instvar". The declaration is left out
		/// for omitted column nodes, but the variable expression is still returned.
		/// </summary>
		private IExpression AddInstanceVariable(string type, IBasicTypeNode node)
		{
			if (type == "__LAZY")
			{
				_markMethodAsUsingInstanceLazies = true;
			}
			Debug.Assert(_functionBlock != null, "_functionBlock != null");
			Debug.Assert(_uniqueFunctionBlockVars != null, "_uniqueFunctionBlockVars != null");
			string varName = _uniqueFunctionBlockVars.GetUniqueVarName("instvar");
			if (!LanguageModelUtilities.MustOmitColumnVarAssign(node))
			{
				_functionBlock.DeclareVariable(VarInfo.Create(varName, type));
			}
			return LMHelp.CreateVarExpr(varName);
		}

		/// <summary>
		/// Null statements are ignored. For omitted column nodes the statement text goes to the
		/// queue when one is set and is otherwise dropped.
		/// </summary>
		private void AddStatement(IStatement stmt, ITypeNode node)
		{
			if (stmt != null)
			{
				if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
				{
					if (_optStatementQueue != null)
					{
						_optStatementQueue.Enqueue(stmt.ToString());
					}
					return;
				}
				_statements.AddStatement(stmt);
			}
		}

		/// <summary>
		/// Expects exactly one child. The assertions check this only in debug builds, and in
		/// release the first child is returned.
		/// </summary>
		private ITypeNode GetPointerChildNode(IPointerTypeNode pnode)
		{
			IEnumerator i = pnode.GetEnumerator();
			bool success = i.MoveNext();
			Debug.Assert(success);
			ITypeNode result = (ITypeNode)i.Current;
			success = i.MoveNext();
			Debug.Assert(!success);
			return result;
		}

		/// <summary>
		/// A basic node counts only if its value text is non-empty. Other nodes are searched
		/// recursively, and their used leaves are collected in child order.
		/// </summary>
		private IEnumerable<IBasicTypeNode> FindUsedChildBasicTypenodes(ITypeNode tnParent)
		{
			Debug.Assert((tnParent != null));
			IBasicTypeNode basicTypeNode;
			if (tnParent is IBasicTypeNode)
			{   // über die für eine (BasicTypenode) Variable selected  checkboxen basicTypenodes holen
				basicTypeNode = (IBasicTypeNode)tnParent;
				if (basicTypeNode.Value != null && basicTypeNode.Value.ToString().Length > 0)
				{
					return new[] { tnParent as IBasicTypeNode };
				}
				return new IBasicTypeNode[0];
			}
			// über die für eine (StructEl) Variable selected  checkboxen basicTypenodes holen
			List<IBasicTypeNode> basicTypeNodes = new List<IBasicTypeNode>();
			foreach (ITypeNode tnChild in tnParent)
			{
				basicTypeNodes.AddRange(FindUsedChildBasicTypenodes(tnChild));
			}
			return basicTypeNodes;
		}
		#endregion [private] AddInstanceVariable, AddStatement, GetPointerChildNode, FindUsedChildBasicTypenodes

		#region [private] AddCompilerMessage, GetCompilerMessagePrecomp
		/// <summary>
		/// Adds a warning or error message statement for the node, going through AddStatement so
		/// omitted column nodes are queued too.
		/// </summary>
		private void AddCompilerMessage(string resource, bool error, ITypeNode node, params object[] data)
		{
			AddStatement(GetCompilerMessagePrecomp(resource, error, false, node, data), node);
		}
		/// <summary>
		/// Formats the resource template with data. The severity follows error, and the position
		/// falls back to 0 without a base position.
		/// </summary>
		private IStatement GetCompilerMessagePrecomp(string resource, bool error, bool showPrecompile, ITypeNode node, params object[] data)
		{
			string template = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), resource);
			Debug.Assert(template != null, "template != null");
			string message = string.Format(template, data);
			IExprementPosition pos = NodePosition(node);
			long iPos = (pos != null) ? pos.Position : 0;
			return LMHelp.CreateMessageStatement(message, error ? Severity.Error : Severity.Warning, iPos, !showPrecompile);
		}
		#endregion [private] AddCompilerMessage, GetCompilerMessagePrecomp

		#region [private] members
		/// <summary>
		/// The single output sequence, shared by every visit and by the handlers through
		/// AddStatement.
		/// </summary>
		private readonly ISequenceStatement2 _statements;

		private readonly InstancePathStack _instancePath;

		private readonly AssignFunctionHelper _assignLocation;

		/// <summary>
		/// Null when no dynamic instance list was passed. Every handler that needs instance names
		/// then does nothing.
		/// </summary>
		private readonly DynamicInstancesList _optDynamicInstances;

		private readonly IConverterToIEC _converter;

		private readonly ElementInstanceNameHelper _instanceNameHelp;

		private readonly FunctionBlock _functionBlock;

		private readonly UniqueVarNameHelper _uniqueFunctionBlockVars;

		/// <summary>
		/// Read through UsingInstanceLazies after the walk.
		/// </summary>
		private bool _markMethodAsUsingInstanceLazies;

		private readonly bool _needsCenter;

		private readonly VisuBlobInitInitialization _optBlobInit;

		/// <summary>
		/// Set only while a blob-init struct is open. Pointer, array, dynamic array and
		/// visualization visits assert that it is null.
		/// </summary>
		private VisuBlobInitCodeBuilder _blobInitBuilder;

		/// <summary>
		/// Set only through SetStatementQueue. While null, statements of omitted column nodes are
		/// dropped.
		/// </summary>
		private StatementQueue _optStatementQueue;

		private readonly CodeGenContext _context;

		private readonly ITypeNodeTree _tnt;

		private readonly VisualSourcePosition _optBasePos;

		private readonly List<string> _assignmentValues = new List<string>();

		private readonly List<string> _assignmentValuesInitialize = new List<string>();

		/// <summary>
		/// Used only in the update method, to compute and emit a valid-flag assignment before a
		/// node's value.
		/// </summary>
		private readonly ValidFlagHelper _validFlagHelper = new ValidFlagHelper();

		/// <summary>
		/// Null unless CompilerVersions.GE_V35_3 held when the constructor ran.
		/// </summary>
		private FrameInterfaceAssignmentCaseGenerator _frameCaseGen;

		/// <summary>
		/// Counts selected column structs over the whole walk and is never reset. -1 means no
		/// selected column has been seen yet.
		/// </summary>
		private int _colIndex = -1;
		#endregion [private] members
	}
}
