/*
 * Walks a tree of type nodes as an ITypeNodeVisitor and turns node values into textual assignment
 * statements such as `inst.member := value;`, and records which node produced each statement. Each
 * visit method extends the access-path prefix on top of m_VarAccess (a name, `[i]` for array
 * elements, `^` for pointer dereference and `.` for struct members), visits the children, then
 * pops the prefix. An AssignFunctionHelper decides whether a node's value belongs to the init
 * method or to the update method; it pushes an UPDATE marker while the walk is inside animation
 * pointers or animation FBs. Some output does not go to the statement list: __LAZY variables are
 * declared through the FbHelper, blob-init members go to a builder, interface values are
 * collected, and statements for omitted column assignments go to a queue. GetAssignments,
 * GetSourcePosition and the other accessors read the results after the walk.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualPaintCommands;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
	/// <summary>
	/// Walkst the tree of all ITypeNodes and generate all Assignments. 
	/// </summary>
	/// 
	internal class VarAssignGeneratorVisitor_Textual : ITypeNodeVisitor
	{
        #region Statement List internal Class
		/// <summary>
		/// Holds the generated statements in the order they were emitted, and maps each statement's
		/// text to the id of the node that produced it. The map is a case-insensitive hashtable
		/// keyed by the whole statement text. Two statements that differ only in case therefore
		/// share one entry, and so does the same statement added twice; in both cases the node id
		/// added last wins.
		/// </summary>
		class StatementCollection
        {
			ArrayList _alStatments = new ArrayList();
            Hashtable _htSourcePositions = new CaseInsensitiveHashtable();
            public StatementCollection()
            {
            }
            /// <summary>
            /// Appends the statement and records its source node id; the overload without an id
            /// only appends, so NodeId later reports it as not found.
            /// </summary>
            public void AddStatement(string stStmt, short sNodeid)
            {
                _alStatments.Add(stStmt);
                _htSourcePositions[stStmt] = sNodeid;
            }
            public void AddStatement( string stmt )
            {
                _alStatments.Add(stmt);
            }
            /// <summary>
            /// Puts the statement in front of everything collected so far. Repeated inserts reverse
            /// order: adding A, then inserting B, then inserting C yields C, B, A.
            /// </summary>
            public void InsertAtBeginning(string stStmt, short sNodeid)
            {
                _alStatments.Insert(0, stStmt);
                _htSourcePositions[stStmt] = sNodeid;
            }
            public void InsertAtBeginning(string stStmt)
            {
                _alStatments.Insert(0, stStmt);
            }

            /// <summary>
            /// Returns a new array copy each call, so callers cannot alter the internal list; the
            /// order is insertion order as changed by InsertAtBeginning.
            /// </summary>
            public string[] Statements
            {
                get
                {
                    string[] alStatment = new string[_alStatments.Count];
                    _alStatments.CopyTo( alStatment );
                    return alStatment;
                }
            }

            /// <summary>
            /// bValid is needed because 0 is returned both for a missing statement and possibly as
            /// a real id; callers must check bValid rather than the returned value.
            /// </summary>
            public short NodeId(string stStatment, out bool bValid)
            {
                if (_htSourcePositions.Contains(stStatment)== true)
                {
                    bValid = true;
                    return (short)_htSourcePositions[stStatment];
                }
                bValid = false;
                return 0;
            }
        }
        #endregion

        #region VariableList internal Class
        /// <summary>
        /// Ordered list of declared VarInfo entries; DeclaredVariables returns a copy of it.
        /// </summary>
        class VariableList
        {
            ArrayList _alVariables = new ArrayList();

            public void AddVariable(VarInfo vi)
            {
                _alVariables.Add(vi);
            }

            /// <summary>
            /// Builds a VarInfo of kind Operator.Var from a plain name and type string and appends
            /// it.
            /// </summary>
            public void AddLocalVariable(string stName, string stType)
            {
                VarInfo vi = VarInfo.Create();
                vi.vartype = Operator.Var;
                vi.name = stName;
                vi.type = stType;
                AddVariable(vi);
            }

            public VarInfo[] DeclaredVariables
            {
                get
                {
                    VarInfo[] alVariables = new VarInfo[_alVariables.Count];
                    _alVariables.CopyTo(alVariables);
                    return alVariables;
                }
            }
        }
        #endregion

        #region AssignFunctionHelper internal Class
        /// <summary>
        /// Tracks which generated method a node's assignment belongs to. _bInit fixes whether the
        /// walk produces the init method or the update method. The stack records nesting inside
        /// animation parts, and PushUpdate and PopUpdate must be called in balanced pairs around
        /// each animation subtree.
        /// </summary>
        private class AssignFunctionHelper
        {
            private bool _bInit;
            private Stack _LocationStack = new Stack();

            public AssignFunctionHelper(bool bInit)
            {
                _bInit = bInit;
            }
            public void PushUpdate()
            {
                _LocationStack.Push(AssignLocation.UPDATE);
            }

            public void PopUpdate()
            {
                // The assert catches a PopUpdate without a matching PushUpdate, which would
                // otherwise leave Init and Update wrong for every node that follows.
                Debug.Assert(_LocationStack.Count > 0
                    && (AssignLocation)_LocationStack.Peek() == AssignLocation.UPDATE,
                    "Invalid call to this method, check the caller");
                _LocationStack.Pop();
            }

            public bool Init
            {
                get
                {
                    // Init is true only in an init walk and only outside every animation part. For
                    // example, with bInit true and one UPDATE pushed, Init and Update are both
                    // false, so plain values inside animations get no assignment in the init
                    // method.
                    return _LocationStack.Count == 0 && _bInit;
                }
            }

            public bool Update
            {
                get
                {
                    // Update is the mirror case: in an update walk it is true only while at least
                    // one animation part encloses the node, so top-level values are never
                    // reassigned in the update method.
                    return (_bInit == false)
                        && _LocationStack.Count > 0
                        && (AssignLocation)_LocationStack.Peek() == AssignLocation.UPDATE;
                }
            }

            /// <summary>
            /// InitMethod and UpdateMethod ignore the nesting stack and report only which method is
            /// being generated; address, text, dynamic-array and interface handling use these
            /// instead of Init and Update.
            /// </summary>
            public bool InitMethod
            {
                get
                {
                    return _bInit;
                }
            }

            public bool UpdateMethod
            {
                get
                {
                    return !_bInit;
                }
            }

            private enum AssignLocation
            {
                UPDATE,
            }
        }
        #endregion

		/// <summary>
		/// Storage of all statements of this function
		/// </summary>
		private AssignFunctionHelper _AssignLocation;
		/// <summary>
		/// Main output of the walk; GetAssignments and GetSourcePosition read from it.
		/// </summary>
		private StatementCollection _Statements = new StatementCollection();
		/// <summary>
		/// Stack of access-path prefixes; the top entry is the text the current node's name is
		/// appended to. The bottom entry is the `instance.` prefix pushed by the constructor, and
		/// every visit pushes and pops symmetrically.
		/// </summary>
		private Stack m_VarAccess = new Stack();
		/// <summary>
		/// Used only in the update method to generate a valid-flag statement that precedes a basic
		/// node's assignment.
		/// </summary>
		private ValidFlagHelper_Textual m_ValidFlagHelper = new ValidFlagHelper_Textual();
        /// <summary>
        /// Source of instance names for animation pointers, dynamic arrays, text strings,
        /// visualization references and multiple-usage pointers; when null, all of those
        /// assignments are skipped.
        /// </summary>
        private DynamicInstancesList_Textual m_UsedDynInstances = null;
        /// <summary>
        /// toolchain languagemodel being used for converting legacy visualization properties
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.IConverterToIEC m_Converter;

        FbHelper _fbGen;
        /// <summary>
        /// Set when a __LAZY instance variable is declared, so the caller can tell through
        /// UsingInstanceLazies that the method needs lazy-instance support.
        /// </summary>
        bool _bMarkMethodAsUsingInstanceLazies = false;

        // Wenn in Quelldaten cr_Center nicht gesetzt ist, muss auch der Wert nicht angegeben werden
        bool _bNeedsCenter = false;

        #region Added for BlobInits
        VarAssignGeneratorVisitor_Textual.VariableList _additionalVars = new VarAssignGeneratorVisitor_Textual.VariableList();
        /// <summary>
        /// When set, a structured node marked VisuBlobInit collects its members into a blob
        /// initializer instead of individual statements, and PreventBlobInitRec attributes add
        /// types that must be ignored for blob init.
        /// </summary>
        VisuBlobInitInitialization_Textual _blobInit = null;
        /// <summary>
        /// Non-null only while the walk is inside a blob-init struct. While it is set, basic nodes
        /// append to it instead of producing statements, and the pointer, array, dynamic-array and
        /// visualization visits assert that it is null.
        /// </summary>
        VisuBlobInitCodeBuilder_Textual _blobInitBuilder = null;
        #endregion
        #region Added for InterfaceParamerAssignment
        /// <summary>
        /// Receives the value of every plain basic assignment emitted in visit(IBasicTypeNode);
        /// exposed as AssignmentValues.
        /// </summary>
        private ArrayList _alAssignmentValues = new ArrayList();
        /// <summary>
        /// Receives interface parameter values gathered while generating visualization references
        /// in the init method; exposed as AssignmentValuesInit.
        /// </summary>
        private List<string> _lstAssignmentValuesInit = new List<string>();
        VisualizationInterfaceInfo _itfInfo = null;
        #endregion

        /// <summary>
        /// Running index of selected configuration columns. It starts at -1 and is incremented
        /// before use, so the first selected column struct is addressed with [0].
        /// </summary>
        private int m_ColIndex = -1;

        /// <summary>
        /// Receives statements whose node MustOmitColumnVarAssign rejects; when no queue was set,
        /// those statements are dropped.
        /// </summary>
        private PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition.StatementQueue m_StatementQueue;

        private CodeGenContext _cgContext;
        /// <summary>
        /// Tree that HandleBitOffsetAssignment searches for the offset variable when the
        /// parent-sibling search does not apply; it may be null.
        /// </summary>
        private ITypeNodeTree _tnt;

        // 2009-02-03 [1.7.1.1]
        // Added this CTOR because default value for usedDynInstances had to be set to null
		internal VarAssignGeneratorVisitor_Textual( string stInstance, DynamicInstancesList_Base usedDynInstances, bool bInit, 
            FbHelper fb, bool bNeedsCenter, VisuBlobInitInitialization_Textual blobInit, VisualizationInterfaceInfo itfInfo,
            CodeGenContext cgContext, ITypeNodeTree tnt )
        {
            // cgContext must not be null, because OptionalTypesMap, Identifiers and VisualObject
            // are read from it throughout the walk.
            Debug.Assert(cgContext != null);
            // Only the textual dynamic-instance list is accepted; the cast on the next line throws
            // for any other subclass.
            Debug.Assert(usedDynInstances == null || usedDynInstances is DynamicInstancesList_Textual, "usedDynInstances == null || usedDynInstances is DynamicInstancesList_Textual");

            m_UsedDynInstances = (DynamicInstancesList_Textual)usedDynInstances;
			// Seeds the access path. For example, stInstance "inst" gives the prefix "inst.", so a
			// top-level node named x is assigned as "inst.x".
			m_VarAccess.Push(String.Format("{0}.", stInstance));
			_AssignLocation = new AssignFunctionHelper(bInit);
            // One converter with decimal display is kept for all literal generation during this
            // walk.
            m_Converter = Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal);

            _fbGen = fb;
            _bNeedsCenter = bNeedsCenter;
            _blobInit = blobInit;
            m_ColIndex = -1;
            _itfInfo = itfInfo;
            _cgContext = cgContext;

            _tnt = tnt;
		}
		/// <summary>
		/// Shorter constructor without dynamic instances, FbHelper, blob init, interface info or
		/// tree; bNeedsCenter is true, so center values are not suppressed. AddInstanceVariable
		/// asserts that an FbHelper exists, so address assignments that need a __LAZY variable need
		/// the other constructor.
		/// </summary>
		public VarAssignGeneratorVisitor_Textual( string stInstance, bool bInit, CodeGenContext cgContext )
            : this( stInstance, (DynamicInstancesList_Base)null, bInit, (FbHelper)null, true, (VisuBlobInitInitialization_Textual)null,
                (VisualizationInterfaceInfo)null, cgContext, (ITypeNodeTree)null)
		{
		}

        /// <summary>
        /// Optional; without a queue, statements rejected by MustOmitColumnVarAssign are discarded
        /// in AddStatement.
        /// </summary>
        internal void SetStatementQueue(PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition.StatementQueue aStatementQueue)
        {
            m_StatementQueue = aStatementQueue;
        }
        /// <summary>
		/// returns all assign statementes added by the Visitor
		/// </summary>
		/// <returns>list of Assignments</returns>
		public string[] GetAssignments()
		{
			// The returned array is a copy in emission order, including the ADR statements that
			// older compiler versions insert at the front.
			return _Statements.Statements;
		}

        /// <summary>
        /// finds the statement, and returns the source position (specified in <see cref="basePos"/>)
        /// with the TypeNodeId set accordingly.
        /// </summary>
        /// <param name="stStatement">a statement (e.g. returned by <see cref="GetAssignments"/>)</param>
        /// <param name="basePos">a fully set-up source position, with only the (node-specific) type node id not set</param>
        /// <returns><c>null</c> (if statement could not be found), or an adopted copy of <see cref="basePos"/></returns>
        public VisualSourcePosition GetSourcePosition(string stStatement, VisualSourcePosition basePos)
        {
            bool bValid;
            // The lookup is by the full statement text, compared case-insensitively. It returns
            // null for statements added without a node, such as animation and dynamic-array ADR
            // statements, and for text not produced here.
            short snodeId = _Statements.NodeId(stStatement, out bValid);
            if (bValid == false)
                return null;

            // basePos is cloned so the caller's base position keeps its own TypeNodeId across many
            // lookups.
            VisualSourcePosition newPos = (VisualSourcePosition)basePos.Clone();
            newPos.TypeNodeId = snodeId;
            return newPos;
        }

        /// <summary>
        /// Returns all additional declared variable
        /// </summary>
        internal VarInfo[] AdditionalVariables
        {
            get
            {
                // Each read returns a fresh copy of the declared list.
                return _additionalVars.DeclaredVariables;
            }
        }

        /// <summary>
        /// Returns all interface assignment values
        /// </summary>
        internal string[] AssignmentValuesInit
        {
            get
            {
                // Returns a copy; the order follows the order of the interface parameters visited.
                return _lstAssignmentValuesInit.ToArray();
            }
        }

        internal string[] AssignmentValues
        {
            get
            {
                // Copies the ArrayList into a string array; each entry is the raw value text, not
                // the whole statement.
                string[] values = new String[_alAssignmentValues.Count];
                _alAssignmentValues.CopyTo(values);
                return values;
            }
        }

        internal bool UsingInstanceLazies
        {
            get
            {
                // True once any __LAZY instance variable was requested during the walk.
                return _bMarkMethodAsUsingInstanceLazies;
            }
        }

		#region ITypeNodeVisitor Members

		/// <summary>
		/// Produces the assignment for one basic node. It checks in order: OmitAssign, a complex
		/// element provider, an unselected configurable ancestor, and a named style object. It then
		/// computes the value and, depending on blob-init state, the method and the node's
		/// position, either feeds the blob builder or emits a statement. The statement can be
		/// suppressed when the value equals a default.
		/// </summary>
		public void visit(IBasicTypeNode node)
		{
            // Test whether this node has been selected (old attribute)
            if (Utilities.NodeHasOldAttribute(node, CommonAttributes.OmitAssign, "OmitAssign"))
            {
                // A node marked OmitAssign produces nothing, not even a valid flag.
                return;
            }

            // [2.0.0.10] If DUT-Element initialization is on, all complex properties as strings implement IComplexElementProvider,
            // and therefore get an element behaviour. No code for complex element assignment is required here, because the default is still
            // assigning a text reference with all complex elements as values, and after assignment finalization (on VisualManager level), the assignments are
            // rectified accordingly.
            if (Utilities.NodeHasOldAttribute(node, CommonAttributes.ComplexElementInitProvider, "ComplexElementInitProvider")
                && CompilerVersions.GE_V35                              // V2.9p5
                && node.Value != null
                && node.Value is string)
            {
                // String values of complex element providers are left out here, from V35 on.
                return;
            }

            // we check if this basic node is a value field of a structured node whose ConfigurationXXX attributes tell us that it should be omitted
            bool bFilteredOut = false;
            // Walks up through all ancestors. The node is dropped when any ancestor is a
            // selectable structured node (ConfigurationType BOOL and ConfigurationDefault TRUE)
            // whose column is not selected.
            ITypeNode parent = (ITypeNode)node.Parent;
            while (parent != null && !bFilteredOut)
            {
                if (parent is IStructuredTypeNode
                    &&
                        IsNodeSelectable((IStructuredTypeNode)parent)
                        && !CodeGenerationTableDefinition.TypeNodeTreeUtilities.IsColumnNodeSelected((IStructuredTypeNode)parent)
                   )
                    bFilteredOut = true;
                else
                    parent = (ITypeNode)parent.Parent;
            }

            if (bFilteredOut)
                return; // done with this node

			// Builds the full access path from the current prefix, for example
			// "inst.m_StaticColors.NormalColors." plus "dwFillColor".
			string stAccess = "";
            if( 0 < m_VarAccess.Count )
            {
			    stAccess = (string)m_VarAccess.Peek();
            }
			stAccess += ((ITypeNode)node).Name;

            // Named style objects are handled before value generation and in both methods, because
            // they emit their own conditional block.
            if (HandleNamedObjectAssignment(node, stAccess))
            {
                // it IS a named object (INamedStyleObject) and we have generated the assignment for it
                return;
            }

			// The value is null when the node has no value or an empty string; later steps treat
			// null as nothing to assign.
			string value = GenerateBasicNodeAssignmentValue(m_Converter, node, _cgContext.OptionalTypesMap);
			//if specific Blob-Init is disabled then do ...
			if( _blobInitBuilder == null )
			{
				// In the update method, the valid-flag statement is added before any assignment
				// for the node, so it ends up in front of that assignment. AddStatement ignores a
				// null flag statement.
				if( _AssignLocation.UpdateMethod )
				{
					// valid statement has to be placed before assignment
					m_ValidFlagHelper.OptionalCalculateFlagValue( node );
					string stValidFlag = m_ValidFlagHelper.OptionalGenerateFlagAssignment( node, stAccess );
					AddStatement(stValidFlag, node);
				}

				// Runs before the default checks because it rewrites the Value of a later node
				// that carries TypeAssignDest. That node is visited after this one, so its
				// rewritten value is what gets assigned.
				HandleTypeAssignment(node, value);

				// Size source handling exists only from V34_3; like the type source, it writes
				// into a later destination node.
				if (CompilerVersions.GE_V34_3)
					HandleSizeAssignment(node, value);

                // Both handlers return true when they take over the node. The bit-offset handler
                // returns true even if it emitted nothing, so the normal assignment is skipped in
                // that case as well.
                if (HandleTextStringAssignment(node, stAccess))
                    {
                        // do nothing here, because this assignment is legacy
                        // legacy local properties ( TextStrings, BitOffsets etc. )
                        return;
                    }
                else if (HandleBitOffsetAssignment(node, stAccess))
                    {
                        // do nothing here, because this assignment is legacy
                        // legacy local properties ( TextStrings, BitOffsets etc. )
                        return;
                    }
                else if( null != value)
				{
                    // Standardparameter m_StaticColors.NormalColors.dwFrameColor := 4278190080;   eigentlich - schwarz
	                if( value == GetDefaultInitialisation(((ITypeNode)node).Type.Class) && ((ITypeNode)node).Attributes.HasAttribute("UseInitValue") == false )
	                {
		                // The value equals its type class default, for example "0" for an INT or
		                // "FALSE" for a BOOL, and the node has no UseInitValue attribute, so no
		                // assignment is needed.
		                return;
	                }
		        
					// Fixed element defaults are skipped as well; see IsDefaultInitialisation for
					// the paths and values checked.
					if( IsDefaultInitialisation(node, value, _bNeedsCenter) )
					{
						return;
					}

					// In the init method, only nodes outside animation parts are assigned; in the
					// update method, only nodes inside them. Any other node falls through with no
					// statement.
					if ( (_AssignLocation.Init == true)
						|| (_AssignLocation.Update == true) )
					{
						string stStmt;
						// AddressAssign nodes receive the address of the value rather than the
						// value itself; see GenerateAssignAddress.
						if (Utilities.NodeHasOldAttribute(node, CommonAttributes.AddressAssign, "AddressAssign"))
						{
							// [2015-01-26] added ExactType [4.0, for Simulation]
							bool onlyVarAccess = node.Attributes.HasAttribute("OnlyVarAccess");
							// ExactType names a type that the value variable is asserted to have.
							string exactType = node.Attributes.HasAttribute("ExactType")
								? node.Attributes.GetAttributeValue("ExactType")
								: null;
							stStmt = GenerateAssignAddress(stAccess, value, onlyVarAccess, exactType, node);
						}
						else
						{
                            string valueToAssign;
                            // Numeric expression nodes are wrapped in a conversion. For example,
                            // an INT node with value "x+1" becomes "ANY_NUM_TO_INT(x+1)".
                            if (UseAnyNumCast(node))
                            {
                                valueToAssign = string.Format("ANY_NUM_TO_{0}({1})", node.Type.Name, value);
                            }
                            else if (Utilities.UseAnyStringCast(node))
                            {
                                valueToAssign = Utilities.DoAnyStringCast(value);
                            }
                            else
                            {
                                valueToAssign = value;
                            }

							// Produces, for example, "inst.m_StaticElementLook.iLineWidth := 2;".
							stStmt = String.Format("{0} := {1};", stAccess, valueToAssign);
						}
                        // 2.1.0.6 HACK: we use them for interface assignments to check if they have the same value than
                        // for the validity, but we do not care if they are really values (not fitting in third if calculation):
                        _alAssignmentValues.Add(value);
						// The statement is tied to this node's id, so GetSourcePosition can map it
						// back.
						AddStatement(stStmt, node);
						return;
                    }
				}
			} 
			else if (null != value && value != GetDefaultInitialisation(((ITypeNode)node).Type.Class))
			{
				// Inside a blob-init struct, only the member name and the value reach the builder.
				// Only the type-class default is filtered out; the method, the nesting position
				// and valid flags play no part here.
				_blobInitBuilder.AppendAssignment(((ITypeNode)node).Name, value);
			}
		}

        /// <summary>
        /// The numeric cast is used only for expression-capable numeric nodes that have no
        /// ExactType attribute and are visible; any failed check returns false.
        /// </summary>
        bool UseAnyNumCast(IBasicTypeNode node)
        {
            if (!node.AcceptsExpression) return false;
            if (!TypeInformationUtil.IsNumericNodeType(node)) return false; // casting is not defined in other profiles
            if (Utilities.NodeHasOldAttribute(node, CommonAttributes.ExactType, "ExactType")) return false; // with ExactType, hard cast is needed
            if (!Utilities.NodeIsVisible(node)) return false; // hidden elements (parameters, etc.) do not need and support casting
            return true;
        }

		/// <summary>
		/// Visits a pointer node. Its children are visited under "path^", and for animation
		/// pointers they are visited in update context. A PreventBlobInitRec type is ignored for
		/// blob init during the subtree, and RemoveIgnoreType runs on both exits.
		/// </summary>
		public void visit(IPointerTypeNode node)
		{
			// Pointers cannot appear inside a blob-init struct; the assert documents that
			// visit(IStructuredTypeNode) never leaves the builder set when it reaches one.
			Debug.Assert(this._blobInitBuilder == null);
            string stBlobInitBlocked = null;
            if (_blobInit != null)
            {
                if (((ITypeNode)node).Attributes.HasAttribute("PreventBlobInitRec"))
                {
                    stBlobInitBlocked = ((ITypeNode)node).Attributes.GetAttributeValue("PreventBlobInitRec");
                    if (string.IsNullOrEmpty(stBlobInitBlocked) == false)
                    {
                        _blobInit.AddIgnoreType(stBlobInitBlocked);
                    }
                }
            }

			string stAccess = "";
            if( 0 < m_VarAccess.Count )
            {
                stAccess = (string)m_VarAccess.Peek();
            }
			
			// An unnamed pointer adds nothing to the path, so its dereference applies to the
			// parent's prefix.
			if(((ITypeNode)node).Name != null && ((ITypeNode)node).Name.Length > 0)
			{
				stAccess += ((ITypeNode)node).Name;
			}

			// will be done before child nodes to be validated
            if (Utilities.NodeHasOldAttribute(node, CommonAttributes.MultipleUsage, "MultipleUsage"))
            {
                // This has to run before the children are visited, because a multiple-usage
                // pointer points to a shared instance.
                HandleMultipleInstancePointer(node, stAccess);
                if (node.IsPointerToAnimation == false)
                {
                    // if this is a normal multiinstance pointer we must not initialize the reference
                    if (_blobInit != null && stBlobInitBlocked != null)
                        _blobInit.RemoveIgnoreType(stBlobInitBlocked);
                    // A plain multiple-usage pointer stops here without visiting its target, and
                    // the ignore type is removed first so it does not leak to later nodes.
                    return;
                }
            }

			// Called before PushUpdate, so the Init check for the pointer's own ADR assignment is
			// evaluated at the outer level.
			HandleAnimationPointers(node, stAccess);
			if (node.IsPointerToAnimation)
			{
				// Everything below an animation pointer counts as update content; the matching
				// PopUpdate follows the child loop under the same condition.
				_AssignLocation.PushUpdate();
			}

			// handle children
			stAccess += "^";
            // Children see, for example, "inst.pAnim^". A structured child with an empty name adds
            // nothing, so its members become "inst.pAnim^.member".
            m_VarAccess.Push(stAccess);
			foreach(ITypeNode childNode in node)
			{
				childNode.Accept(this);
			}
			m_VarAccess.Pop();

			// handle dynamic instance for pointers !
			if (node.IsPointerToAnimation)
			{
				// Same condition as the PushUpdate above, which keeps the location stack balanced.
				_AssignLocation.PopUpdate();
			}
			
            if (_blobInit != null && stBlobInitBlocked != null)
                _blobInit.RemoveIgnoreType(stBlobInitBlocked);
		}

		/// <summary>
		/// Visits an array node. It expects the node to enumerate exactly UpperBound-LowerBound+1
		/// element nodes in index order. For example, bounds 1..3 on "arr" give the prefixes
		/// "inst.arr[1]" to "inst.arr[3]", and each element's own name, if any, is appended to its
		/// prefix.
		/// </summary>
		public void visit(IArrayTypeNode node)
		{
            Debug.Assert(this._blobInitBuilder == null);

			string stAccess = "";
            if (0 < m_VarAccess.Count)
            {
                stAccess = (string)m_VarAccess.Peek();
            }
			
			if(((ITypeNode)node).Name != null && ((ITypeNode)node).Name.Length > 0)
			{
				stAccess += ((ITypeNode)node).Name;
			}

			IEnumerator arrayChildEnum = ((IEnumerable)node).GetEnumerator();

			for(int index = node.LowerBound; index <= node.UpperBound; index++)
			{
				string varAccess = String.Format("{0}[{1}]", stAccess, index);
				m_VarAccess.Push(varAccess);
				// The enumerator is advanced in step with the index, so element i is paired with
				// the i-th child.
				arrayChildEnum.MoveNext();

				ITypeNode elementNode = ((ITypeNode)arrayChildEnum.Current);
				elementNode.Accept(this);
				m_VarAccess.Pop();
			}

		}
		/// <summary>
		/// Visits a structured node. It either starts or extends a blob initializer, or it assigns
		/// each member individually under "path.". It also maintains the column index for
		/// configurable structs and the update nesting for animation FBs.
		/// </summary>
		public void visit(IStructuredTypeNode node)
		{
            string stBlobInitBlocked = null;

			if( this._blobInit != null)
			{
                
                // A builder is created only from V32 on, when none is active yet and the struct is
                // marked VisuBlobInit and its type is not ignored. Nested structs then reuse the
                // same builder.
                if (CompilerVersions.GE_V32 && _blobInitBuilder == null
                    && (Utilities.NodeHasOldAttribute(node, CommonAttributes.VisuBlobInit, "VisuBlobInit")
                        && this._blobInit.IsToIgnore(node.Type.Name) == false)
                )
				{
					_blobInitBuilder = new VisuBlobInitCodeBuilder_Textual(node, _cgContext.OptionalTypesMap);
				}

                // As for pointers, the named type is excluded from blob init until this struct has
                // been handled.
                if (((ITypeNode)node).Attributes.HasAttribute("PreventBlobInitRec"))
                {
                    stBlobInitBlocked = ((IStructuredTypeNode)node).Attributes.GetAttributeValue("PreventBlobInitRec");
                    if (string.IsNullOrEmpty(stBlobInitBlocked) == false)
                    {
                        _blobInit.AddIgnoreType(stBlobInitBlocked);
                    }
                }
			}

			// [1.6.0.6] Added local blob treatment 
			if( null == _blobInitBuilder )
			{
                string stAccess = "";
                if( 0 < m_VarAccess.Count )
                {
                    stAccess = (string)m_VarAccess.Peek();
                }
			
				if(((ITypeNode)node).Name != null && ((ITypeNode)node).Name.Length > 0)
				{
                    // Inc Counter for each member with ConfigurationXXX = BOOL (TRUE)
                    if (IsNodeSelectable(node))
                    {
                        // For a selectable struct, a selected column increments m_ColIndex and is
                        // then addressed as "[index]" in place of its name. For example, the first
                        // selected column gets "[0]". A selectable struct that is not selected
                        // keeps its name until a selected column has been counted.
                        if (CodeGenerationTableDefinition.TypeNodeTreeUtilities.IsColumnNodeSelected((IStructuredTypeNode)node))
                            ++m_ColIndex;

                        if (m_ColIndex < 0)
                            stAccess += ((ITypeNode)node).Name;
                        else
                            stAccess += "[" + m_ColIndex + "]";
                    }
                    else
                        stAccess += ((ITypeNode)node).Name;
				}

                // When a font-description block was produced for this struct, its members are not
                // visited one by one.
                if (HandleFontDescriptionIf(node, stAccess) == true)
                {
                    // fine ( already handled )
                    return;
                }

				if (((IStructuredTypeNode)node).IsAnimationFb)
				{
					// The members of an animation FB count as update content until the matching
					// PopUpdate.
					_AssignLocation.PushUpdate();
				}
                // The trailing dot lets the members append their names directly, for example
                // "inst.m_StaticColors." plus "NormalColors".
                m_VarAccess.Push(stAccess + ".");

				foreach(ITypeNode childNode in node)
				{
                    childNode.Accept(this);
				}
				m_VarAccess.Pop();

				if (((IStructuredTypeNode)node).IsAnimationFb)
				{
					// Pops under the same condition as the push above.
					_AssignLocation.PopUpdate();
				}
                
			}
			else 
			{
				// [1.6.0.6] Moved Init Node building before child traversion
				// handle basic children
				_blobInitBuilder.OpenStruct();
				// Each child struct adds its own Open/Close pair, so the builder mirrors the
				// nesting of the type.
				foreach(ITypeNode childNode in node)
                    childNode.Accept( this );
				_blobInitBuilder.CloseStruct();

				// test if building is complete
				if (object.ReferenceEquals(_blobInitBuilder.Node, node))
				{
					// Only the struct that created the builder hands it to _blobInit and clears
					// it, which ends blob mode for the nodes that follow.
					_blobInit.AddBlobInitForCurrentElement(_blobInitBuilder);
					_blobInitBuilder = null;
				}
            }

            // Runs on every path except the font-description early return.
            if (_blobInit != null && stBlobInitBlocked != null)
                _blobInit.RemoveIgnoreType(stBlobInitBlocked);
		}

        private bool HandleFontDescriptionIf(IStructuredTypeNode stn, string stCurAccess)
        {
            // The helper returns null when the struct is not a font description; otherwise it
            // returns one complete statement block.
            string stForAnything = TextualLanguageModelUtils.GenerateFontDescriptionInitializationIf(stn, _cgContext, stCurAccess);
            if (stForAnything != null)
            {
                AddStatement(stForAnything, stn);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Visits a dynamic array. The array pointer is assigned first, then the children are
		/// visited under "path^".
		/// </summary>
		public void visit(IDynamicArrayNode node)
		{
			Debug.Assert(this._blobInitBuilder == null);

			string stAccess = "";
            if( 0 < m_VarAccess.Count )
            {
                stAccess = (string)m_VarAccess.Peek();
            }
			
			if(((ITypeNode)node).Name != null && ((ITypeNode)node).Name.Length > 0)
			{
				stAccess += ((ITypeNode)node).Name;
			}

			// This runs before the children so the array's address assignment precedes any element
			// assignments.
			HandleDynamicArrayPointers(node, stAccess);

			// handle children
			stAccess += "^";
            m_VarAccess.Push(stAccess);
			foreach(ITypeNode childNode in node)
			{
				childNode.Accept(this);
			}
			m_VarAccess.Pop();
		}

        /// <summary>
        /// Visits a visualization reference; only the reference and interface handling applies, and
        /// children are not visited generically.
        /// </summary>
        public void visit(IVisualizationNode node)
        {
            Debug.Assert(this._blobInitBuilder == null);

            string stAccess = "";
            if (0 < m_VarAccess.Count)
            {
                stAccess = (string)m_VarAccess.Peek();
            }

            if (((ITypeNode)node).Name != null && ((ITypeNode)node).Name.Length > 0)
            {
                stAccess += ((ITypeNode)node).Name;
            }
            // handle interface parameter assignment and visu reference static typing compatibility...
            HandleVisualizationNodes(node, stAccess);
        }

		/// <summary>
		/// Convenience overload that creates a new decimal converter on each call.
		/// </summary>
		public static string GenerateBasicNodeAssignmentValue(IBasicTypeNode node, ILocalCodegenTypesMap optTypesMap)
		{
            return GenerateBasicNodeAssignmentValue(
                Core.SystemInstances.LanguageModelMgr.GetConverterToIEC(true, false, DisplayMode.Decimal),
                node,
                optTypesMap);
		}

        /// <summary>
        /// generates a textual representation of a field's assignment value (e.g. cr_StaticSize.iSizeOpenX := 4;). No further
        /// additions are made to the returned value - meaning no assignment operator, no field name, and no ending semi-colon
        /// is returned.
        /// </summary>
        /// <param name="conv">a configured language model converter to IEC programming</param>
        /// <param name="node">the node for which to generate the assignment value</param>
        /// <param name="optTypesMap">optional (may be <c>null</c>) types map for type prefix generation</param>
        /// <returns>assignment value string to assign to a given field</returns>
        public static string GenerateBasicNodeAssignmentValue(IConverterToIEC conv, IBasicTypeNode node, ILocalCodegenTypesMap optTypesMap)
        {
            // Passing null as overrideValue makes the core overload use node.Value.
            return GenerateBasicNodeAssignmentValue(conv, node, null, optTypesMap);
        }

        /// <summary>
        /// generates a textual representation of a field's assignment value (e.g. cr_StaticSize.iSizeOpenX := 4;). No further
        /// additions are made to the returned value - meaning no assignment operator, no field name, and no ending semi-colon
        /// is returned.
        /// </summary>
        /// <param name="conv">a configured language model converter to IEC programming</param>
        /// <param name="node">the node for which to generate the assignment value</param>
        /// <param name="overrideValue">an object to use instead of node.Value or <c>null</c> (for using node.Value)</param>
        /// <param name="optTypesMap">optional (may be <c>null</c>) types map for type prefix generation</param>
        /// <returns>assignment value string to assign to a given field</returns>
        public static string GenerateBasicNodeAssignmentValue(IConverterToIEC conv, IBasicTypeNode node, object overrideValue,
            ILocalCodegenTypesMap optTypesMap)
        {
            // Hint: We rely on that fact that node.Value is in some indexed value during serialization, and in some serialized string after deserialization, see the code mentioned there
            if (node == null)
                throw new ArgumentNullException("node");

            // A non-null override replaces node.Value; HandleNamedObjectAssignment uses this to
            // render a style object's fallback value.
            object oValue = overrideValue != null ? overrideValue : node.Value;

			// Null and the empty string both yield null, which callers read as no value to assign.
			if (oValue == null || (oValue.GetType() == typeof(string) && ((string)oValue).Length == 0))
				return null;
			// Expression nodes return their text unchanged, so no literal formatting or enum
			// prefixing applies to them.
			if (node.AcceptsExpression)
				return oValue.ToString();

            string stValue = "";
			try
			{
				TypeClass realClass = node.Type.Class;

                // [2.5.0.1] this was extended for visualization profile
                // V2.0.0, where VisuEnumColorSpace and VisuTextAlignment are not enumerations but constant lists (means:
                // they do not support automatic literal generation as CONSTANTS are not evaluated within the context menu)

                // as a general switch, I changed this to check if EnumValues are specified
                // using the [bit=0, desc=''"] syntax. [2.0.0.33] this code was completely wrong, because IBasicTypeNode2.EnumInfo
                // has been always the EnumBaseInfo of the Type sub field

                // fix: on some nodes (namely: VisuSimpleStyleStatic), EnumInfo is not null, although the relation to the enumeration is broken
                // so it appeared that <enumeration value>.ToString() != <node value> even if <node value> is a valid enumerator in this node
                // so we need to check also if EnumValues.Length > 0 (which contains the list of actual enumeration values)

                if (node is IBasicTypeNode3)
                {
                    // On IBasicTypeNode3 a present EnumInfo marks the value as an enumeration; on
                    // older node types, a non-empty EnumValues list does.
                    if (((IBasicTypeNode3)node).EnumInfo != null)
                        realClass = TypeClass.Enum;
                }
                else
                {
                    Debug.Assert(node.EnumValues != null);
                    if (node.EnumValues.Length > 0)
                        realClass = TypeClass.Enum;
                }

                // Converts the value to an IEC literal for the chosen type class.
                stValue = conv.GetLiteralText(oValue, realClass);

                // Moved this functionality here from VisualizationManger.ConvertLiteralToEnumerationLiteral since
                // otherwise it is not possible to assign enum values in C/D/E code.
                if (realClass == TypeClass.Enum
                    && !stValue.ToUpperInvariant().StartsWith( node.Type.Name.ToUpperInvariant()))
                { 
				    // Enum literals are qualified with their type. For example, "BS_SOLID" on a
				    // node of type VisuEnumBrushStyle becomes "<type with optional
				    // namespace>.BS_SOLID". A literal that already starts with the type name,
				    // compared case-insensitively, is kept as it is.
				    stValue = string.Format("{0}.{1}", Utilities.GetTypeWithOptionalNamespacePrefix(node, optTypesMap), stValue);
                }
            }
			catch
			{
			}
			// Any exception during conversion is swallowed; the result is then whatever stValue
			// held at that point, which is "" when GetLiteralText did not return.
			return stValue;
        }

        #region Some helper functions
        /// <summary>
        /// Both attribute values are compared case-insensitively, so "bool" with "true" also counts
        /// as selectable.
        /// </summary>
        private bool IsNodeSelectable(IStructuredTypeNode node)
        {
            // implemented missing selection test functionality added for V2.0.0 planned temperatures
            return node.Attributes.HasAttribute("ConfigurationType")
                && "BOOL".Equals(node.Attributes.GetAttributeValue("ConfigurationType").ToUpperInvariant())
                && node.Attributes.HasAttribute("ConfigurationDefault")
                && "TRUE".Equals(node.Attributes.GetAttributeValue("ConfigurationDefault").ToUpperInvariant());
        }

		/// <summary>
		/// Checks a value against fixed element defaults. Matching uses the node's CompletePath,
		/// not the access path built by this visitor, and exact string comparison. The
		/// VISU_ST_RECTANGLE literal counts as a default on any path. For example, "1" at
		/// m_StaticElementLook.iLineWidth is skipped, but "1" elsewhere is not.
		/// </summary>
		private static bool IsDefaultInitialisation(ITypeNode node, string stValue, bool bNeedsCenter)
		{
            // From V32_2_10, the namespace-qualified enum literals below also count as defaults.
            bool useFullyQualifiedEnumerationLiteralValues = CompilerVersions.GE_V32_2_10;      // [revert for V2 2.11]

            string completePath = node.CompletePath;
            if (stValue == "VisuEnumSimpleType.VISU_ST_RECTANGLE")
            {
                return true;
            }

			// FillColor NormalColors
			if( completePath == "m_StaticColors.NormalColors.dwFillColor" && stValue == "4294967295" )
			{
				return true;
			}

			// FrameColor NormalColors
			if( completePath == "m_StaticColors.NormalColors.dwFrameColor" && stValue == "4278190080" )
			{
				return true;
			}

			// FillColor AlarmColors
			if( completePath == "m_StaticColors.AlarmColors.dwFillColor" && stValue == "4294967295" )
			{
				return true;
			}

			// FrameColor AlarmColors
			if( completePath == "m_StaticColors.AlarmColors.dwFrameColor" && stValue == "4278190080")
			{
				return true;
			}

			// iLineWidth
			if( completePath ==  "m_StaticElementLook.iLineWidth" && stValue == "1")
			{
				return true;
			}

			// dwFillFlags
			if( completePath == "m_StaticElementLook.dwFillFlags" && stValue == "VisuEnumBrushStyle.BS_SOLID")
			{
				return true;
			}

			// dwFrameFlags
			if( completePath == "m_StaticElementLook.dwFrameFlags" && stValue == "VisuEnumPenStyle.PS_SOLID")
			{
				return true;
			}

            if (useFullyQualifiedEnumerationLiteralValues)
            {
                if (stValue == "VisuElems.VisuEnumSimpleType.VISU_ST_RECTANGLE")
                {
                    return true;
                }

                // dwFillFlags
                if (completePath == "m_StaticElementLook.dwFillFlags" && stValue == "VisuElems.VisuEnumBrushStyle.BS_SOLID")
                {
                    return true;
                }

                // dwFrameFlags
                if (completePath == "m_StaticElementLook.dwFrameFlags" && stValue == "VisuElems.VisuEnumPenStyle.PS_SOLID")
                {
                    return true;
                }
            }
			// Center coordinates are suppressed whatever their value when the element does not
			// need a center.
			if( completePath == "m_StaticCenter.iX" || completePath == "m_StaticCenter.iY")
			{
				if( false == bNeedsCenter)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the literal treated as each type class's default: "0" for integer, bit, pointer
		/// and enum classes, "0.0" for reals, quoted empty strings for string types, and zero
		/// literals for time and date types. An unknown class fails the assert and falls back to
		/// "0".
		/// </summary>
		private static string GetDefaultInitialisation( TypeClass tc)
		{
			switch(tc)
			{
				case TypeClass.Bool:
					return "FALSE";
				    
				case TypeClass.Bit:
				case TypeClass.Byte:
				case TypeClass.Word:
				case TypeClass.DWord:
				case TypeClass.LWord:
				case TypeClass.SInt:
				case TypeClass.Int:
				case TypeClass.DInt:
				case TypeClass.LInt:
				case TypeClass.USInt:
				case TypeClass.UInt:
				case TypeClass.UDInt:
				case TypeClass.ULInt:
				case TypeClass.Pointer:
				case TypeClass.Enum:
					return "0";
								
				case TypeClass.Real:
				case TypeClass.LReal:
					return "0.0";

				case TypeClass.String:
					return "''";

				case TypeClass.WString:
					return "\"\"";

				case TypeClass.Userdef:
                    return string.Empty;

				case TypeClass.Time:
					return "TIME#0ms";

				case TypeClass.Date:
					return "DATE#1970-01-01";

				case TypeClass.DateAndTime:
					return "DT#1970-01-01-00:00";

				case TypeClass.TimeOfDay:
					return "TOD#00:00";

				default:
					Debug.Assert(false);
					return "0";
			}
		}
        #endregion

        #region Graphic and Special Pointer Support
		private void HandleAnimationPointers(IPointerTypeNode node, string stCurAccess)
		{
			// Only animation pointers get an address, only in the init method outside any
			// animation part, and only when dynamic instances exist.
			if (node.IsPointerToAnimation && _AssignLocation.Init && m_UsedDynInstances != null)
			{
				ITypeNode nodeChild = GetPointerChildNode(node);

				if (nodeChild is IStructuredTypeNode)
				{
					// A null instance name means no instance was allocated for this pointer, and
					// nothing is emitted.
					string stInstance = m_UsedDynInstances.GetInstance(node);

					// instance found, generating assignment
					if (stInstance != null)
					{
						// Produces, for example, "inst.pAnim := ADR(instName);".
						string stStmt = String.Format("{0} := ADR({1});", stCurAccess, stInstance);
                        // Unlike AddStatement, an omitted column assignment is dropped here
                        // without going to the statement queue.
                        if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
                            return;

						// From V34_3 the address is appended in visit order; before that it is
						// inserted at the front so it precedes every statement generated so far.
						// Neither form records a node id.
						if (CompilerVersions.GE_V34_3)
							_Statements.AddStatement(stStmt);
						else
							_Statements.InsertAtBeginning(stStmt);
					}
				}
			}
		}

        private void HandleDynamicArrayPointers(IDynamicArrayNode node, string stCurAccess)
        {
            // Uses InitMethod rather than Init, so dynamic arrays inside animation parts still
            // receive their address in the init method.
            if (_AssignLocation.InitMethod && m_UsedDynInstances != null)
            {
                string instance = m_UsedDynInstances.GetInstance(node);
                if (instance != null)
                {
                    string stmt = String.Format("{0} := ADR({1});", stCurAccess, instance);
                    if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
                        return;

                    if (CompilerVersions.GE_V34_3)
                        _Statements.AddStatement(stmt);
                    else
                        _Statements.InsertAtBeginning(stmt);
                }
            }
        }

        /// <summary>
        /// In the init method, emits the reference assignment, an optional profile error, a
        /// precompile check for old projects without an interface checksum, and a checksum-guarded
        /// block of parameter assignments whose ELSE branch raises a mismatch error. In the update
        /// method, it re-assigns only the parameters that are not VAR_IN_OUT and have a value.
        /// </summary>
        private void HandleVisualizationNodes(IVisualizationNode node, string stCurAccess)
        {
            if (m_UsedDynInstances != null)
            {
                if (_AssignLocation.InitMethod)
                {
                    string instance = m_UsedDynInstances.GetInstance(node);
                    if (instance != null)
                    {
                        {   // assignment of the visualization reference itself
                            // Sets the reference itself, for example "inst.visuRef := visuInst;".
                            string stmt = string.Format("{0} := {1};", stCurAccess, instance);
                            AddStatement(stmt, node);
                        }

                        // static typing of reference: version/profile compatibility test + checksum test
                        {
                            // 1a. read name of visualization type
                            string strViz = node.ReferencedVisualization;

                            // Before V33 the namespace prefix is removed; for example, "Lib.Visu1"
                            // becomes "Visu1".
                            if (CompilerVersions.LT_V33)
                            {
                                // 1.1 db
                                Debug.Assert(strViz != null);
                                int idot = strViz.LastIndexOf('.');
                                if (idot >= 0)
                                    // skip namespace prefix
                                    strViz = strViz.Substring(idot + 1);
                            }

                            // 2b. generate profile compatibility check ( after 2b for ordering )
                            {
                                // The POU type name used in all of the hasattribute checks below.
                                string strVizType = Common.GetVisuTypename(strViz);

                                // 2a. profile compatibility ( if available )
                                string strError = TextualLanguageModelUtils.GetProfileCompatibilityError(strVizType, _cgContext.VisualObject.ProfileCompatibilityId);
                                // A profile incompatibility becomes an error statement; no
                                // statement is added when there is no incompatibility.
                                if (!string.IsNullOrEmpty(strError))
                                    AddStatement(strError, node);

                                {
                                    // static checksum test and static type test
                                    string strHasItfAtt = String.Format("{{IF NOT hasattribute(pou:{0}, '{1}')}}", strVizType, "visuattr_hasinterfacechecksum");
                                    // The precompile condition is true when the referenced POU
                                    // lacks the checksum attribute; the warning inside is emitted
                                    // without show_compile.
                                    AddStatement(strHasItfAtt, node);
                                    AddCompilerMessagePrecomp("OldProjectNoInterfaceChecksum", false, node, false, node.ReferencedVisualization);
                                    AddStatement("{END_IF}", node);
                                }
                                {
                                    // The checksum covers the basic children by name, type name
                                    // and parameter kind; it is compared against the attribute on
                                    // the referenced POU.
                                    long nVizInterfaceChecksum = this.CalculateVisualizationNodeChecksum(node);

                                    string stInterfaceChecksumAttribute = Attributes.GeneratedVisuAttributes.GetInterfaceChecksumAttribute(nVizInterfaceChecksum);

                                    {
                                        // 2b. checksum compatibility
                                        string strHasCheckSum = String.Format("{{IF NOT hasattribute(pou:{0}, '{1}') OR defined(VISU_ITFCHECKS_IGNORE) OR ( hasattribute(pou:{0}, '{2}') OR hasattribute(pou:{0}, '{3}') ) }}", strVizType, "visuattr_hasinterfacechecksum", stInterfaceChecksumAttribute, "visuattr_emptyinterface");
                                        // Parameter assignments are compiled only if the POU has
                                        // no checksum attribute, VISU_ITFCHECKS_IGNORE is defined,
                                        // the POU's checksum attribute matches this one, or the
                                        // interface is empty; otherwise the ELSE branch emits an
                                        // error.
                                        AddStatement(strHasCheckSum, node);

                                        // 3. generate code for parameter assignments
                                        foreach (ITypeNode childNode in node)
                                        {
                                            if (childNode is IBasicTypeNode)
                                            {
                                                IBasicTypeNode node2 = childNode as IBasicTypeNode;
                                                if (node2 != null)
                                                {
                                                    if (node2.Value != null
                                                        && ((IBasicTypeNode)node2).Value.ToString().Length > 0
                                                    )
                                                    {
                                                        // VAR_IN_OUT parameters are marked here; they are
                                                        // assigned with REF= instead of :=.
                                                        bool isInParameter = false;                                                     // by default it is a non VAR_IN_OUT
                                                        if (node2 is IBasicTypeNode2 && ((IBasicTypeNode2)node2).HasFlag(BasicTypeNodeFlags.VarInOut))
                                                            isInParameter = true;

                                                        // From V34_3, a VAR_IN_OUT parameter given the value
                                                        // "0" produces an error statement next to the
                                                        // assignment.
                                                        if (isInParameter && ((IBasicTypeNode)node2).Value.Equals("0") && CompilerVersions.GE_V34_3)
                                                            AddCompilerMessagePrecomp("VarInOutInterfaceParameterAssignedWith0", true, node2, false, ((IBasicTypeNode)node2).Name);

                                                        string stAssignOp = isInParameter ? "REF=" : ":=";
                                                        // For example, "visuInst.p := 5;" or, for
                                                        // VAR_IN_OUT, "visuInst.p REF= gVar;".
                                                        string stStmt = string.Format("{0}.{1} {2} {3};", instance, ((IBasicTypeNode)node2).Name, stAssignOp, node2.Value);

                                                        // add interface parameter values to list
                                                        if (CompilerVersions.LT_V32_1_1)
                                                        {
                                                            // Before V32_1_1 only VAR_IN_OUT values are
                                                            // collected; from V32_2 on, values of scalar-typed
                                                            // parameters are collected; in between, nothing is
                                                            // collected.
                                                            if (isInParameter)
                                                            {
                                                                _lstAssignmentValuesInit.Add(((IBasicTypeNode)node2).Value.ToString());
                                                            }
                                                        }
                                                        else if (CompilerVersions.GE_V32_2
                                                                && node2.Type != null
                                                                && TypeInformationUtil.IsScalarDataType(node2.Type.Name)
                                                        )
                                                            _lstAssignmentValuesInit.Add(((IBasicTypeNode)node2).Value.ToString());
                                                        
                                                        // The statement is tied to the parameter node, not
                                                        // to the visualization node.
                                                        AddStatement(stStmt, node2);
                                                    }
                                                    else if(((ITypeNode)node2).Attributes.HasAttribute("ParameterStringOf")
                                                        && CompilerVersions.GE_V32_1_1
                                                    )
                                                    {
                                                        // A parameter without a value but with
                                                        // ParameterStringOf receives the source parameter's
                                                        // text, from V32_1_1 on.
                                                        HandleVisuInterfaceParameterStringOfAssignment(instance, node2, node);
                                                    }
                                                    else if (node2 is IBasicTypeNode2 && ((IBasicTypeNode2)node2).HasFlag(BasicTypeNodeFlags.VarInOut))
                                                    {
                                                        // An unassigned VAR_IN_OUT parameter produces an
                                                        // error statement inside the checksum block.
                                                        AddCompilerMessagePrecomp("InterfaceParameterNotAssigned", true, node2, false, ((IBasicTypeNode)node2).Name);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // the child is not a basic type node, but can represent an expression (e.g. ENUMOF)
                                                ITypeNodeExpressionGenerator expressionGenerator = (ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(Guids.ExpressionGenerator);

                                                // Expressions are built as instance-relative paths,
                                                // up to the visualization type's name.
                                                expressionGenerator.Prefix = instance;
                                                expressionGenerator.GenerateUpToTypeName = node.Type.Name;

                                                // Collects every basic leaf with a non-empty value
                                                // below the structured parameter, so each leaf gets
                                                // its own assignment.
                                                IBasicTypeNode[] dynamicExpressionNodes = FindUsedChildBasicTypenodes(childNode);

                                                foreach (IBasicTypeNode valueNode in dynamicExpressionNodes)
                                                {
                                                    // ParameterStringOf handling
                                                    if (valueNode is IBasicTypeNode2
                                                        && ((IBasicTypeNode2)valueNode).HasFlag(BasicTypeNodeFlags.ParameterStringOf)
                                                    )
                                                        continue; // do not generate this assignment, because it is always set by the visu initializer for this case

                                                    // Each leaf's expression, for example a member path
                                                    // under the instance, is assigned its raw value.
                                                    expressionGenerator.Node = valueNode;
                                                    var assignment = string.Format("{0} := {1};", expressionGenerator.Expression, valueNode.Value);
                                                    AddStatement(assignment, valueNode);
                                                }
                                            }
                                        }   // foreach

                                        // Closes the checksum-guarded block with an error for an
                                        // interface mismatch.
                                        AddStatement(string.Format("{{ELSE}}"), node);
                                        AddCompilerMessagePrecomp("InterfaceChecksum_Mismatch", true, node, false, node.ReferencedVisualization);
                                        AddStatement(string.Format("{{END_IF}}"), node);
                                    }
                                }
                            }
                        }   // static typing check
                    }
                }
                else if (_AssignLocation.UpdateMethod)      // runtime interface assignment
                {
                    // runtime interface assignment
                    string instance = m_UsedDynInstances.GetInstance(node);
                    // In the update method, no static checks are emitted; only the plain parameter
                    // assignments are repeated.
                    if (instance != null)
                    {
                        // generate code for parameter assignments
                        foreach (ITypeNode childNode in node)
                        {
                            IBasicTypeNode node2 = childNode as IBasicTypeNode;
                            if (node2 != null)
                            {
                                if (node2.Value != null
                                    && ((IBasicTypeNode)node2).Value.ToString().Length > 0
                                )
                                {
                                    {
                                        bool isInParameter = false; // by default it is a non VAR_IN_OUT
                                        if (node2 is IBasicTypeNode2 && ((IBasicTypeNode2)node2).HasFlag(BasicTypeNodeFlags.VarInOut))
                                            isInParameter = true;
                                        // VAR_IN_OUT parameters are not reassigned at runtime.
                                        if (!isInParameter)
                                        {
                                            string stStmt = string.Format("{0}.{1} := {2};", instance, ((IBasicTypeNode)node2).Name, node2.Value);
                                            AddStatement(stStmt, node2);
                                        }
                                    }   // parameters without default values
                                }
                            }
                        }   // for each parameter
                    }
                }
            }
        }

        /// <summary>
        /// Assigns an input parameter the text of the value given to a sibling parameter named in
        /// its ParameterStringOf attribute. For example, attribute "src" and sibling src = x give
        /// "inst.p := 'x';". A VAR_IN_OUT target, an empty attribute or a missing sibling each
        /// produce an error statement, and an empty source value produces nothing.
        /// </summary>
        private void HandleVisuInterfaceParameterStringOfAssignment(string stInstInfo, IBasicTypeNode btn, IVisualizationNode nodeParent)
        {
            Debug.Assert(stInstInfo != null);
            Debug.Assert(nodeParent != null);
            Debug.Assert(btn != null);
            Debug.Assert(((ITypeNode)btn).Attributes.HasAttribute("ParameterStringOf"));

            bool bHasErrors = false;

            // is the member allowed to have this attribute (only inputs)
            if (btn is IBasicTypeNode2 && ((IBasicTypeNode2)btn).HasFlag(BasicTypeNodeFlags.VarInOut))
            {
                bHasErrors = true;
                AddCompilerMessagePrecomp("ParameterStringOfOnlyOnInputs_Error_Pattern", true, btn, false, "ParameterStringOf");
            }

            string stSourceParamName = ((ITypeNode)btn).Attributes.GetAttributeValue("ParameterStringOf");
            if (string.IsNullOrEmpty(stSourceParamName))
            {
                bHasErrors = true;
                AddCompilerMessagePrecomp("ParameterStringOfMissingSource_Error_Pattern", true, btn, false, "ParameterStringOf");
            }

            if (!bHasErrors)
            {
                // find the node reference
                IBasicTypeNode btnoSource = null;
                Debug.Assert(string.IsNullOrEmpty(stSourceParamName) == false);
                // Searches the siblings for a basic node with that name, compared
                // case-insensitively, and skips the node itself by reference.
                for (int i = 0; i < nodeParent.ChildCount; i++)
                {
                    IBasicTypeNode2 btnSibling = nodeParent.GetChild(i) as IBasicTypeNode2;

                    // reference equals because of alias names
                    if (!ReferenceEquals(btnSibling, btn)             // the node is a different node
                        && btnSibling != null                           // it is an basic type node as well
                        && string.Compare(btnSibling.Name, stSourceParamName, StringComparison.OrdinalIgnoreCase) == 0    // names are the same
                        )
                    {
                        // this is the one we search
                        btnoSource = btnSibling;
                        break;
                    }
                }

                if (btnoSource == null)
                {
                    bHasErrors = true;
                    AddCompilerMessagePrecomp("ParameterStringOfMissingSourceVar_Error_Pattern", true, btn, false, stSourceParamName, "ParameterStringOf");
                }

                if (!bHasErrors)
                {
                    Debug.Assert(btnoSource != null);
                    // A null source value is treated as empty, which leads to no statement.
                    string szSourceParamValue = btnoSource.Value != null ? btnoSource.Value.ToString() : string.Empty;

                    if (szSourceParamValue.Length > 0)
                    {
                        // generate statetement to compose interface param and source al assignment
                        string szSourceParamValueAsString;
                        // From V34 the literal is quoted by QuotingHelper; before that, the raw
                        // text is wrapped in single quotes.
                        if (CompilerVersions.GE_V34)
                        {
                            QuotingHelper qh = new QuotingHelper(false);
                            szSourceParamValueAsString = qh.QuoteLiteral(szSourceParamValue);
                        }
                        else
                        {
                            szSourceParamValueAsString = string.Format("'{0}'", szSourceParamValue);
                        }

                        // could the value be a a nested visu itf comp
                        {
                            // When the value refers to a string parameter of the enclosing
                            // interface, the quoted literal is replaced by a concatenation
                            // expression.
                            string szVisuInterfaceConcatExpresson = GenerateNestedVisuInterfaceValue(_itfInfo, szSourceParamValue);
                            if (szVisuInterfaceConcatExpresson != null)
                                szSourceParamValueAsString = szVisuInterfaceConcatExpresson;
                        }

                        // The statement is attributed to the source parameter, so source positions
                        // point to the value the user entered.
                        AddStatement(string.Format("{0}.{1} := {2};", stInstInfo, ((ITypeNode)btn).Name, szSourceParamValueAsString), btnoSource);
                    }   // if the value of the source parater is not empty
                }   // if no error occured after source parameter search
            }   // if no errors
        }

        /// <summary>
        /// Applies only when the visualization being generated has an interface. If the value's
        /// first token is one of that interface's variables, and another interface parameter names
        /// that variable in ParameterStringOf, the value becomes a concatenation. For example,
        /// value "a.b", variable "a" and parameter s with ParameterStringOf "a" give "CONCAT(s,
        /// '.b')".
        /// </summary>
        private string GenerateNestedVisuInterfaceValue(VisualizationInterfaceInfo itfInfo, string stValue)
        {
            if (itfInfo == null)
                return null; // nothing to do

            Debug.Assert(string.IsNullOrEmpty(stValue) == false);
            IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner( stValue, false, false, false, false );
            IToken tok;
            // A value that does not start with an identifier is left as a plain literal.
            if (scanner.GetNext(out tok) != TokenType.Id)
                return null;
            string stValueFirstId = scanner.GetTokenText(tok);

            // find all parameter names of this visu interface
            // find all parameters with the 'ParameterStringOf' attribute
            Dictionary<string, VarInfo> optionalParametersSourceP = new Dictionary<string,VarInfo>(StringComparer.OrdinalIgnoreCase);
            VarInfo[] aVars = itfInfo.Variables;
            bool hasIdentifier = false;
            foreach (VarInfo vi in aVars)
            {
                // Names are compared trimmed and case-insensitively. The variable that matches is
                // not itself registered as a ParameterStringOf source; if several parameters name
                // the same source, the last one wins.
                if (string.Compare(vi.name.Trim(), stValueFirstId.Trim(), StringComparison.OrdinalIgnoreCase) == 0)             // exact match
                    hasIdentifier = true;
                else if (vi.vartype == Operator.VisuInterfaceParameter && vi.GetAttributeValue("ParameterStringOf") != null)
                    optionalParametersSourceP[vi.GetAttributeValue("ParameterStringOf")] = vi;
            }

            if (hasIdentifier)
            {
                VarInfo sourceNode;
                if (optionalParametersSourceP.TryGetValue(stValueFirstId, out sourceNode))
                {  
                    // generate a replacement
                    string stRemainder = stValue.Remove(tok.SourceOffset, tok.Length);
                    // From V33_1_20 the concat function name comes from the context's identifiers;
                    // before that, CONCAT is written literally.
                    if (CompilerVersions.GE_V33_1_20)
                        return string.Format("{2}({0}, '{1}')", sourceNode.name, stRemainder, _cgContext.Identifiers.StandardConcat);
                    else
                        return string.Format("CONCAT({0}, '{1}')", sourceNode.name, stRemainder);
                }
            }

            return null;
        }

        private long CalculateVisualizationNodeChecksum(IVisualizationNode node)
        {
            // Only basic children contribute, each by name, type name and kind.
            // VarInOutInVisProfileSection maps to Var and is checked before VarInOut; any other
            // node counts as an input parameter.
            InterfaceChecksumCalculator calc = new InterfaceChecksumCalculator();
            foreach (ITypeNode childNode in node)
            {
                if (childNode is IBasicTypeNode)
                {
                    IBasicTypeNode2 btn = childNode as IBasicTypeNode2;
                    Operator oVarType = Operator.VisuInterfaceParameter;
                    {
                        if (btn != null)
                        {
                            if (btn.HasFlag(BasicTypeNodeFlags.VarInOutInVisProfileSection))
                                oVarType = Operator.Var;
                            else if (btn.HasFlag(BasicTypeNodeFlags.VarInOut))
                                oVarType = Operator.VisuInterfaceParameterInOut;
                        }
                    }
                    calc.AddVariable(childNode.Name, childNode.Type.Name, oVarType);
                }
            }
            return calc.CalculateChecksum();
        }  

        private void HandleMultipleInstancePointer(IPointerTypeNode pnode, string stCurAccess)
        {
            // Only in the init method: if the shared instance for the pointer's target is to be
            // assigned, the pointer gets its address, and the statement is tied to the target
            // node.
            if (_AssignLocation.InitMethod && m_UsedDynInstances != null)
            {
                ITypeNode nodeChild = GetPointerChildNode(pnode);

                if(m_UsedDynInstances.MultipleUsages.IsToAssign(nodeChild))
                {                            
                    string stmt = String.Format("{0} := ADR({1});",stCurAccess, m_UsedDynInstances.MultipleUsages.GetInstance(nodeChild));
                    AddStatement(stmt, nodeChild);
                }
            }
        }
        #endregion

        #region Handle Named Object Assignments
        private bool HandleNamedObjectAssignment(IBasicTypeNode btn, string stCurAccess)
        {
            // [2.0.4.54] Named Objects (e.g. StyleConfiguration)
            if (btn.Value is INamedStyleObject)
            {
                // The value is a style object rather than a literal, so the assignment depends on
                // whether the named style variable exists at compile time.
                INamedStyleObject iso = ((INamedStyleObject)btn.Value);
                // see: StylesNamedObjectsHelper.GetNamedObjectIdentifier
                string szNamedObjectIdentifier = StylesNamedObjectsHelper.GetNamedObjectIdentifier(iso.CanonicalName, true);

                string szFallbackValueCodeGen = GenerateBasicNodeAssignmentValue(m_Converter, btn, iso.FallbackValue, _cgContext.OptionalTypesMap);

                string szNotDefinedMessage = string.Format(PELTELOR.ElreVia.VisualObject.Strings.StyleValueNotDefined_Warning, iso.CanonicalName);

                // Emits a precompile block. If the style variable is defined, the path is set from
                // it; otherwise a compile warning is shown and the path is set to the fallback
                // value. Implicit mode is switched on only inside this block.
                string stStatement = string.Format(
		"\r\n{{implicit on}}\r\n{{IF defined(variable:{0})}}\r\n\t{1} := {0};\r\n{{ELSE}}\r\n\t{{warning '{2}' show_compile}}\r\n\t{1} := {3};\r\n{{END_IF}}\r\n{{implicit off}}",
			szNamedObjectIdentifier,        //0
			stCurAccess,                    //1
			szNotDefinedMessage,            //2
			szFallbackValueCodeGen          //3
		);

		AddStatement(stStatement, btn);
				
                return true;
            }

            return false;
        }
        #endregion

        private bool HandleTextStringAssignment(IBasicTypeNode btn, string stCurAccess)
        {
            // [2.0.0.0-gold-b] added check for btn != null
            if (btn != null && _AssignLocation.InitMethod && m_UsedDynInstances != null)
            {
                if (Utilities.NodeHasOldAttribute(btn, CommonAttributes.AllocateText, "AllocateText"))
                {
                    string stStringInstance = m_UsedDynInstances.GetStringInstance(btn);
                    if (stStringInstance != null)
                    {
                        // For example, "inst.pText := ADR(textInst);". The method returns false
                        // when no instance exists, so normal value handling continues.
                        string stStmt = String.Format("{0} := ADR({1});", stCurAccess, stStringInstance);
                        AddStatement(stStmt, btn);
                        return true;
                    }
                }
            }
            return false;
        }

        private bool HandleBitOffsetAssignment(IBasicTypeNode node, string stCurAccess)
        {
            // Handles nodes whose bit-offset information names another variable. When the active
            // profile's language model supports __BITOFFSET, the value of that variable becomes
            // the argument. Returns true whenever the node has bit-offset information, even if
            // nothing is emitted, so the normal assignment is always skipped for such nodes.
            string stRewrittenDataTagValue = null;

            string stOffsetVariable;
            if (Utilities.NodeGetBitOffset(node, _cgContext.LanguageModelVersionCombined, out stOffsetVariable))
            {
                if (CompilerVersions.GE_V341
                    && Common.VisualProfileManager.ActiveProfile != null
                    && Common.VisualProfileManager.ActiveProfile is PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile3
                    && ((PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile)
                        .ProfileInfo2.LanguageModelVersionInfo.GE(1, 0)
                )
                {
                    // new language model supports __BITOFFSET() construct

                    // first try: if in visualization node of a variable, then there is sibling data tag
                    {
                        ITypeNode nodeParent = (ITypeNode)node.Parent;
                        // In the update method, the variable is searched among the parent's
                        // children; otherwise it is searched across _tnt. Names are compared
                        // case-insensitively, and the last match wins because neither loop stops
                        // early.
                        if (nodeParent != null && _AssignLocation.UpdateMethod)
                        {
                            foreach (ITypeNode nodeSibling in nodeParent)
                            {
                                if (nodeSibling.Name.ToLowerInvariant().Equals(stOffsetVariable.ToLowerInvariant())
                                    && nodeSibling is IBasicTypeNode
                                )
                                {
                                    stRewrittenDataTagValue = GenerateBasicNodeAssignmentValue(m_Converter, (IBasicTypeNode)nodeSibling, _cgContext.OptionalTypesMap);
                                }
                            }
                        }
                        else if (_tnt != null)       // second: regular
                        {
                            foreach (ITypeNode tn in _tnt.TypeNodes)
                            {
                                if (tn.Name.ToLowerInvariant().Equals(stOffsetVariable.ToLowerInvariant())
                                    && tn is IBasicTypeNode)
                                {
                                    stRewrittenDataTagValue = GenerateBasicNodeAssignmentValue(m_Converter, (IBasicTypeNode)tn, _cgContext.OptionalTypesMap);
                                }
                            }
                        }
                    }

                    if (stRewrittenDataTagValue != null)
                    {
                        // For example, "inst.iBitOffset := __bitoffset(gVar.3);" when the matched
                        // node's value is "gVar.3".
                        string stStatement = string.Format("{0} := __bitoffset({1});", stCurAccess, stRewrittenDataTagValue);
                        AddStatement(stStatement, node);
                    }
                }

                return true;
            }

            return false;
        }

        #region Statement List helper functions
        private void AddStatement(string st, ITypeNode node)
        {
            // All statements generated for nodes pass through here, and a null statement is
            // ignored.
            if (st != null)
            {
                // Rejected column assignments go to the statement queue instead of the main list,
                // and are lost when no queue was set.
                if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
                {
                    if (m_StatementQueue != null)
                        m_StatementQueue.Enqueue(st);
                    return;
                }

				if (null != node)
				{
					// With a node, the statement is recorded with its id for GetSourcePosition;
					// without a node, it is recorded without an id.
					_Statements.AddStatement(st, node.IdNumber);
				}
				else
				{
					_Statements.AddStatement(st);
				}
			}
		}
        #endregion

        #region Node search helper functions
        private ITypeNode GetPointerChildNode(IPointerTypeNode pnode)
		{
			// A pointer node must have exactly one child, its target; both asserts check this.
			IEnumerator poiEnum = ((IEnumerable)pnode).GetEnumerator();
			bool hasChild = poiEnum.MoveNext();
			Debug.Assert(hasChild);
			ITypeNode childNode = (ITypeNode)poiEnum.Current;
			hasChild = poiEnum.MoveNext();
			Debug.Assert(hasChild == false);

			return childNode;
		}

		private IBasicTypeNode[] FindUsedChildBasicTypenodes(ITypeNode tnParent)
		{
			// Depth-first search for basic leaves with a non-empty value. For example, a struct
			// with a = "1" and b = "" yields [a], and nested structs contribute their leaves in
			// child order.
			Debug.Assert(tnParent != null);

			if (tnParent is IBasicTypeNode)
			{
                IBasicTypeNode node = (IBasicTypeNode)tnParent;
				if(node.Value != null && ((IBasicTypeNode)node).Value.ToString().Length > 0)
				{
					return new IBasicTypeNode[] {tnParent as IBasicTypeNode};
				}
				return new IBasicTypeNode[0];
			}

			ArrayList btn = new ArrayList();

			foreach(ITypeNode childNode in tnParent)
			{
				btn.AddRange(FindUsedChildBasicTypenodes(childNode));
			}

			IBasicTypeNode[] alBasicTypeNode = new IBasicTypeNode[btn.Count];

			btn.CopyTo(alBasicTypeNode);

			return alBasicTypeNode;
		}
        #endregion
        
        /// <summary>
        /// Adds an Instance (Variable) to the generated program.
        /// This method handles special cases like __LAZY, which has to generate extra code
        /// to initialize the required function blocks.
        /// Registers the variable with the current FbHelper, which also creates the program if necessary. 
        /// </summary>
        /// <param name="stType">Variabletype</param>
        /// <returns>Name of the variable</returns>
        private string AddInstanceVariable( string stType, IBasicTypeNode node)
        {
            // Requesting a __LAZY variable marks the method as using lazy instances even when the
            // declaration is skipped below.
            if (stType == "__LAZY")
            {
                _bMarkMethodAsUsingInstanceLazies = true;
            }
            Debug.Assert(_fbGen != null);
            // The name is made unique within the FbHelper's declaration.
            string stInstName = _fbGen.Declaration.GetUniqueVarName("instvar");
            // For omitted column assignments, the name is still returned so the caller's statement
            // can be built, but no variable is declared.
            if (LanguageModelUtilities.MustOmitColumnVarAssign(node))
                return stInstName; // ok for return value, but no instancevars generated

            _fbGen.Declaration.AddVariable(Operator.Var, stType, stInstName);
            return stInstName;
        }

        /// <summary>
        /// Repeat VisualIEC or ST expression
        /// </summary>
        /// <param name="stExpr">expression text to be converted to expression object</param>
        /// <returns>expression object from ElreVialanguage model</returns>
        private PELTELOR.ElreVia.Core.LanguageModel.IExpression GetExpression(string stExpr)
        {
            // Parses the value text as an expression; a parser without IParser2 support causes a
            // NotSupportedException instead of a silent fallback.
            Debug.Assert(stExpr != null);
            PELTELOR.ElreVia.Core.LanguageModel.IScanner scanner
                = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateScanner(stExpr, false, false, false, false);
            PELTELOR.ElreVia.Core.LanguageModel.IParser2 parser = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.CreateParser( scanner ) as PELTELOR.ElreVia.Core.LanguageModel.IParser2;
            
            if( null == parser)
                throw new System.NotSupportedException("IParser2");
            return parser.ParseExpression();
        }

        /// <summary>
        /// Builds an address assignment. A value that parses as a variable-like access is addressed
        /// directly with ADR, preceded by a type assert when ExactType is given. Any other value is
        /// stored in a new __LAZY variable whose address is taken, unless OnlyVarAccess is set, in
        /// which case an error statement is returned.
        /// </summary>
        private string GenerateAssignAddress(string stCurAccess, string stValue, bool bOnlyVarAccess, string stForcedType, IBasicTypeNode node)
        {
            Debug.Assert(stValue != null);
            string stStatement = null;
            PELTELOR.ElreVia.Core.LanguageModel.IExpression expr = GetExpression(stValue);

            if (expr is PELTELOR.ElreVia.Core.LanguageModel.IVariableExpression
                || expr is PELTELOR.ElreVia.Core.LanguageModel.ICompoAccessExpression
                || expr is PELTELOR.ElreVia.Core.LanguageModel.IIndexAccessExpression
                || expr is PELTELOR.ElreVia.Core.LanguageModel.IGlobalScopeExpression // V2.3.0.21 [DirectX resource assignment]
                || expr is PELTELOR.ElreVia.Core.LanguageModel.IDeRefAccessExpression
            )
            {
                string strTypeAssert=string.Empty;

                // The assert checks the variable's type. Before V32 it checks the plain type;
                // later it also accepts a reference to that type; and for BOOL from V34_2 it also
                // accepts BIT and a reference to BIT.
                if (stForcedType != null)               // [2015-01-26] ("ExactType" attribute)
                {
                    string stMsgPattern = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "WrongExpressionType_Error");
                    string stAssertMessage = string.Format(stMsgPattern, stValue, stForcedType);
                    if (CompilerVersions.LT_V32)
                        strTypeAssert = string.Format("{{assert(hastype(variable:{0}, {1}), '{2}')}}", stValue, stForcedType, stAssertMessage);
                    else
                    {
                        if (CompilerVersions.LT_V34_2
                            || stForcedType.ToLowerInvariant().Equals("bool") == false)  // same semantics as bit to reference to bit
                        {
                            strTypeAssert = string.Format("{{assert(hastype(variable:{0}, {1}) OR hastype(variable:{0}, REFERENCE TO {1}), '{2}')}}", stValue, stForcedType, stAssertMessage);
                        }
                        else
                        {
                            strTypeAssert = string.Format("{{assert(hastype(variable:{0}, {1}) OR hastype(variable:{0}, REFERENCE TO {1}) OR hastype(variable:{0}, BIT) OR hastype(variable:{0}, REFERENCE TO BIT), '{2}')}}", stValue, stForcedType, stAssertMessage);
                        }
                    }
                }

                // The property-info form needs V34_4, a profile whose language model is at least
                // 2.0, general property support, and the OptionalPropertyAssign attribute; all
                // must hold.
                bool bUseAter = CompilerVersions.GE_V34_4
                    && Common.VisualProfileManager.ActiveProfile != null
                    && Common.VisualProfileManager.ActiveProfile is PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile3
                    && ((PELTELOR.ElreVia.VisualElemRepository.Profiles.IVisualizationProfile3)Common.VisualProfileManager.ActiveProfile).ProfileInfo2.LanguageModelVersionInfo.GE(2, 0)
                    && VisualOptionsWatcher.Singleton.GeneralPropertySupport
                    && node.Attributes.HasAttribute("OptionalPropertyAssign");

                if (bUseAter)
                {
                    string stDerefPropInfoParamName = AddInstanceVariable("__LAZY", node);
                    // Records property info for the value in a new __LAZY variable and points the
                    // path to that variable, for example "inst.p := ADR(instvar1);".
                    stStatement = string.Format("__PROPERTYINFO({0}, {1});\n{2}{3}{4} := ADR({5});",
                        stValue, stDerefPropInfoParamName,
                        strTypeAssert, Environment.NewLine,
                        stCurAccess, stDerefPropInfoParamName
                    );
                }
                else
                {
                    // Produces the assert line, if there is one, a newline, then for example
                    // "inst.pVar := ADR(gVar);".
                    stStatement = string.Format("{0}{1}{2} := ADR({3});", strTypeAssert, Environment.NewLine, stCurAccess, stValue);
                }

            }
            else if( false == bOnlyVarAccess)
            {
                // A literal or computed value is copied into a new __LAZY variable, so there is a
                // variable whose address can be taken.
                string stVarName = AddInstanceVariable("__LAZY", node);

                // 2.9p5: V2.0.0 - support for UNICODE code gen
                if (CompilerVersions.GE_V35)
                {
                    // UNICODE STRING XLITERALS in int?
                    if (stValue == "1" || stValue == "0")
                        stValue = "INT#" + stValue; ;

                    // From V35 the bare literals 1 and 0 get an INT# prefix first, and lazy type
                    // inference is switched off only around the ADR assignment.
                    stStatement = string.Format("{0} := {1};\r\n{{lazytypeinference off}}\r\n{2} := ADR({0});\r\n{{lazytypeinference on}}", stVarName, stValue, stCurAccess);

                    // apply type assignment which may conflict with POINTER type assignment
                    HandleTypeAssignment(node, stVarName);
                }
                else
                    stStatement = string.Format("{0} := {1};\n{2} := ADR({0});", stVarName, stValue, stCurAccess);
            }
            else
            {
                // Add error
                stStatement = GetCompilerMessage("OnlyVariableAllowed_Error", true);
            }
            // Null is returned only if no branch above assigned a statement; all three branches
            // assign one.
            return stStatement;
        }

        /// <summary>
        /// Emits no statement itself. It rewrites the Value of the node found through
        /// TypeAssignDest, which is searched for after the source node in tree order and is
        /// therefore visited later. For example, source value "gVar" gives "__TYPEOF(gVar)" with
        /// TypeAssignUseSystemTypeClass, and otherwise a visu type function around it, wrapped in
        /// INT_TO_DWORD from V35_2.
        /// </summary>
        private void HandleTypeAssignment(IBasicTypeNode node, string stValue)
        {
            if (stValue == null || stValue.Length == 0)
                return;
            if (false == Utilities.NodeHasOldAttribute(node, CommonAttributes.TypeAssignSource, "TypeAssignSource"))
                return;
            
            string stOtherVariableName = ((ITypeNode)node).Attributes.GetAttributeValue("TypeAssignSource");
            // An empty attribute value produces a warning statement instead of a search.
            if (stOtherVariableName.Length == 0)
            {
                AddCompilerMessage("TypeAssignmentAttributeNoValue_Warning", false, node, ((ITypeNode)node).Name);
                return;
            }

            // find node with "TypeAssignDest" with value of attribute "TypeAssignSource"
            IBasicTypeNode btnWithTypeAssignDest = FindBasicTypeNodeByAssignDest(node, stOtherVariableName, "TypeAssignDest");
            // When no destination is found, a warning statement names both the source attribute
            // value and this node.
            if (btnWithTypeAssignDest == null)
            {
                AddCompilerMessage("TypeAssignmentDestinationNotFound_Warning", false, node, new object[] { stOtherVariableName, ((ITypeNode)node).Name });
                return;
            }

            // create new value for the found node
            if (((ITypeNode)btnWithTypeAssignDest).Attributes.HasAttribute("TypeAssignUseSystemTypeClass"))
            {
                btnWithTypeAssignDest.Value = String.Format("__TYPEOF({0})", stValue);
            }
            else
            {
                
                // [2.0.0.14] Update to 3.2 Compiler Preview Checkpoint function names
                if (CompilerVersions.GE_V35_2)
                    btnWithTypeAssignDest.Value = String.Format("INT_TO_DWORD({1}(__TYPEOF({0})))", stValue, _cgContext.Identifiers.Visu_FctGetVisuType);
                else
                    btnWithTypeAssignDest.Value = String.Format("{1}(__TYPEOF({0}))", stValue, _cgContext.Identifiers.Visu_FctGetVisuType);
            }
        }

        private void HandleSizeAssignment(IBasicTypeNode node, string stValue)
        {
            // Same pattern as the type assignment, but the destination receives "SIZEOF(value)";
            // for example, "gBuf" becomes "SIZEOF(gBuf)".
            if (stValue == null || stValue.Length == 0)
                return;

            if (false == Utilities.NodeHasOldAttribute(node, CommonAttributes.SizeAssignSource, "SizeAssignSource"))
                return;
            
            string stOtherVariableName = ((ITypeNode)node).Attributes.GetAttributeValue("SizeAssignSource");
            if (stOtherVariableName.Length == 0)
            {
                AddCompilerMessage("SizeAssignmentAttributeNoValue_Warning", false, node, ((ITypeNode)node).Name);
                return;
            }

            // find node with "SizeAssignDest" with value of attribute "SizeAssignSource"
            IBasicTypeNode btnWithTypeAssignDest = FindBasicTypeNodeByAssignDest(node, stOtherVariableName, "SizeAssignDest");
            if (btnWithTypeAssignDest == null)
            {
                AddCompilerMessage("SizeAssignmentDestinationNotFound_Warning", false, node, new object[] { stOtherVariableName, ((ITypeNode)node).Name });
                return;
            }

            // create new value for the found node
            btnWithTypeAssignDest.Value = string.Format("SIZEOF({0})", stValue);
        }

        private IBasicTypeNode FindBasicTypeNodeByAssignDest(ITypeNode nodeSource, string stTypeAssignDest, string stAttribute)
        {
            // Searches the siblings after the source, including their subtrees, then repeats from
            // the parent among the parent's later siblings, climbing until the root. Earlier
            // siblings are never searched, so the destination must follow the source in tree
            // order. Returns null at the root.
            ITypeNode tnRoot = nodeSource.Parent;
            if (tnRoot == null)
                return null;

            bool bSourceNodeFound = false;
            foreach (ITypeNode tn in tnRoot)
            {
                if (!bSourceNodeFound)
                {
                    if (ReferenceEquals(nodeSource, tn))
                        bSourceNodeFound = true;
                    continue;   // do not search in siblings before source node
                }

                if (tn is IBasicTypeNode)
                {
                    if(IsBasicTypeNodeWithAssignDest(tn, stTypeAssignDest, stAttribute))
                        return (IBasicTypeNode)tn;
                    else
                        continue;
                }

                // not a basic node, search in subtree
                IBasicTypeNode btn = FindBasicTypeNodeByAssignDestInSubtree(tn, stTypeAssignDest, stAttribute);
                if (btn != null)
                    return btn;                             // found it
            }

            // not found in this branch, search in parents branch
            return FindBasicTypeNodeByAssignDest(tnRoot, stTypeAssignDest, stAttribute);      // search in complete parent branch
        }

        private IBasicTypeNode FindBasicTypeNodeByAssignDestInSubtree(ITypeNode tnSubtree, string stAssignDest, string stAttribute)
        {
            // Depth-first: each child is tested before its own subtree, and the first match
            // returns.
            foreach (ITypeNode tn in tnSubtree)
            {
                if(IsBasicTypeNodeWithAssignDest(tn, stAssignDest, stAttribute))
                    return (IBasicTypeNode)tn;

                IBasicTypeNode btn = FindBasicTypeNodeByAssignDestInSubtree(tn, stAssignDest, stAttribute);     // go deeper
                if (btn != null)
                    return btn;                             // found it
            }

            return null;
        }

        /// <summary>
        /// check whether this node is a basic type node and is marked to be the target of a TypeAssignSource
        /// </summary>
        /// <param name="tn">type node</param>
        /// <param name="stAssignDest"></param>
        /// <returns></returns>
        private bool IsBasicTypeNodeWithAssignDest(ITypeNode tn, string stAssignDest, string stAttribute )
        {
            // The attribute value must equal stAssignDest exactly, case-sensitively; any attribute
            // name other than the two handled here returns false.
            if (!(tn is IBasicTypeNode))
                return false;

            if (stAttribute == "TypeAssignDest")
            {
                if (!Utilities.NodeHasOldAttribute(tn, CommonAttributes.TypeAssignDest, "TypeAssignDest"))
                    return false;

                string stFound = tn.Attributes.GetAttributeValue("TypeAssignDest");
                return (String.Compare(stFound, stAssignDest) == 0);
            }
            else if (stAttribute == "SizeAssignDest")
            {
                if (!Utilities.NodeHasOldAttribute(tn, CommonAttributes.SizeAssignDest, "SizeAssignDest"))
                    return false;

                string stFound = tn.Attributes.GetAttributeValue("SizeAssignDest");
                return (String.Compare(stFound, stAssignDest) == 0);
            }

            return false;
        }

        /// <summary>
        /// calls AddCompilerMessage (ParamName - Format)
        /// </summary>
        /// <param name="stResource"></param>
        /// <param name="bError"></param>
        /// <param name="node"></param>
        /// <param name="data"></param>
        private void AddCompilerMessage(string stResource, bool bError, ITypeNode node, params object[] data)
        {
            // Messages from this overload always get a show_compile suffix, because
            // GetCompilerMessage passes true.
            AddStatement(GetCompilerMessage(stResource, bError, data), node);
        }

        /// <summary>
        /// calls AddCompilerMessage (ParamName - Format)
        /// </summary>
        /// <param name="stResource"></param>
        /// <param name="bError"></param>
        /// <param name="node"></param>
        /// <param name="data"></param>
        private void AddCompilerMessagePrecomp(string stResource, bool bError, ITypeNode node, bool bShowPrecompile, params object[] data)
        {
            // With bShowPrecompile false, the message ends with show_compile; with true, it has no
            // suffix.
            AddStatement(GetCompilerMessagePrecomp(stResource, bError, bShowPrecompile, data), node);
        }

        private string GetCompilerMessage(string stResource, bool bError, params object[] data)
        {
            return GetCompilerMessagePrecomp(stResource, bError, true, data);
        }

        private string GetCompilerMessagePrecomp(string stResource, bool bError, bool bShowPrecompile, params object[] data) 
        {
            // ElreVia compiler message: {error "There are no graphical references available"}
            string stMessage = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), stResource);
            // The resource must exist, since its text is used as the format pattern for data.
            Debug.Assert(stMessage != null);
            string stType = bError ? "error" : "warning";
            string stError = string.Format(stMessage, data);
            // Tripled braces produce literal braces; for example, "{warning 'Text' show_compile}".
            return string.Format("{{{0} '{1}' {2}}}", stType, stError, bShowPrecompile ? "" : "show_compile");
        }

        #endregion
    }
}
