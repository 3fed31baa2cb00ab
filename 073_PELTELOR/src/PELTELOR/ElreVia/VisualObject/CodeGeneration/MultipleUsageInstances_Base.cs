/*
 * Shares one generated instance variable among visual type nodes whose accepted member values are
 * identical. It also provides the declarations and instance lookups that code generation needs.
 * AddInstanceIfNeeded builds a candidate structure, whose Init walks the node tree, stores an
 * assignment value per instance path and composes a key from node names, value texts and paths.
 * The key, prefixed with the type, indexes a dictionary of earlier structures: an equal node
 * reuses that instance, and only a new structure with at least one value goes to the derived class
 * through DoAddInstance. The node-to-structure map then answers IsToAssign and GetInstance, while
 * GetDeclarations lists one VAR per stored structure.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration {
	using TypeNode = PELTELOR.ElreVia.VisualElem.ITypeNode;
	using Operator = PELTELOR.ElreVia.Core.LanguageModel.Operator;
	using LM = PELTELOR.ElreVia.Core.LanguageModel;
	using System.Collections.Generic;
	using StringComparer = System.StringComparer;
	using VisualElem;
	using Core.Components;

	public abstract class MultipleUsageInstances_Base {
		protected IUniqueNameProvider _namesProv;
		protected readonly CodeGenContext _context;

        internal MultipleUsageInstances_Base( IUniqueNameProvider namesprov, CodeGenContext context ) {
			Debug.Assert( context != null, "context != null" );

			_namesProv = namesprov;
			_context = context;
        }

        protected abstract void DoAddInstance(string stType, MultipleUsageStructure_Base mus);
        protected abstract IEnumerable<string> Types { get; }
        protected abstract IEnumerable<MultipleUsageStructure_Base> GetByType(string type);
        protected abstract MultipleUsageStructure_Base CreateMultipleUsageStructure(TypeNode tnBase, string stInstanceName);

        /// <summary>
        /// Keyed by the type string directly followed by the structure key; it is read and written
        /// only through the two-argument indexer.
        /// </summary>
        private Dictionary<string, MultipleUsageStructure_Base>  _dictKeyToMus = new Dictionary<string, MultipleUsageStructure_Base>();
        /// <summary>
        /// Each node that received an instance, mapped to the structure whose variable it uses;
        /// several nodes can map to the same structure.
        /// </summary>
        protected Dictionary<TypeNode, MultipleUsageStructure_Base> _typeNode2InstanceMap = new Dictionary<TypeNode, MultipleUsageStructure_Base>();

        public virtual void AddInstanceIfNeeded(TypeNode tn) {
            // Nodes flagged here get no instance and are not mapped, so IsToAssign reports false
            // for them.
            if (LanguageModelUtilities.MustOmitColumnVarAssign(tn)) {
                return;
            }
            // ns, the type name with an optional namespace prefix, is what gets stored and later
            // declared. When LT_V32_2_10 is set, the duplicate lookup below uses the bare type
            // name instead.
            string ns = Utilities.GetTypeWithOptionalNamespacePrefix( tn, _context.OptionalTypesMap );
            string stType = ns;      // for comparison

            if (CompilerVersions.LT_V32_2_10) {
                stType = tn.Type.Name;
            }
            // The candidate is built before the lookup because its key exists only after Init has
            // walked the node.
            MultipleUsageStructure_Base res = CreateMultipleUsageStructure( tn, _namesProv.UniqueName );
            MultipleUsageStructure_Base mus = this[stType, res.Key];
            // A hit means the same type and identical names, values and paths; the node is mapped
            // to the earlier structure and the candidate is dropped.
            if (mus != null) {
                _typeNode2InstanceMap[tn] = mus;
                return;
            }
            
            MultipleUsageStructure_Base mus1 = res;		
            // A candidate without any stored value is neither registered nor mapped, so no
            // variable is declared for it.
            if (mus1.Used) {
                DoAddInstance( ns, mus1 );
                _typeNode2InstanceMap[tn] = mus1;
            }
        }
		
		/// <summary>
		/// Each declaration uses the stored type string as its type and the instance name as its
		/// name. Order follows Types, then the derived class's per-type order.
		/// </summary>
		public IEnumerable<VarInfo> GetDeclarations() {
			List<VarInfo> result = new List<VarInfo>();
			VarInfo vi;
			foreach (string type in Types) {
				foreach (MultipleUsageStructure_Base mus in this[type]) {
					vi = VarInfo.Create();
					vi.vartype = Operator.VAR;
					vi.name = mus.Instance;
					vi.type = type;
					result.Add( vi );
				}
			}
			return result;
		}
		
		
		#region Lookup-Instance

        public bool IsToAssign( TypeNode tn ) {
            return _typeNode2InstanceMap.ContainsKey( tn );
        }

        public string GetInstance( TypeNode tn ) {		//e.g. for calling Update() of a Texteditor
            MultipleUsageStructure_Base   res;
            if( ! _typeNode2InstanceMap.TryGetValue( tn, out res ) )
                throw new ArgumentException( "No Instance for Typenode found", "tn" );
            return res.Instance;
        }
		
        protected MultipleUsageStructure_Base this[string stType, string stKey] {
            get {
            	MultipleUsageStructure_Base res;
                // Returns null for an unknown combination; the two parts are joined without a
                // separator.
                if( ! _dictKeyToMus.TryGetValue( stType + stKey, out res ) )
                    return null;
                return res;
            }
            set {
                _dictKeyToMus[stType + stKey] = value;
            }
        }

        protected IEnumerable<MultipleUsageStructure_Base> this[string stType] {
            get {
                return GetByType( stType );
            }		
        }
        #endregion

        /// <summary>
        /// Holds the instance name, the root type name and a key describing the stored values.
        /// _stType and _stKey stay null until Init runs from the derived constructor.
        /// </summary>
        protected abstract class MultipleUsageStructure_Base {
			protected readonly string _stInstance;
            private string _stType;
            private string _stKey;
            protected readonly CodeGenContext _context;

            public MultipleUsageStructure_Base( TypeNode tnBase, string stInstanceName, CodeGenContext context ) {
                if( tnBase == null )
                    throw new ArgumentNullException( "tnBase" );
                if( stInstanceName == null )
                    throw new ArgumentNullException( "stInstanceName" );
                Debug.Assert( context != null, "context != null" );

                _stInstance = stInstanceName;
                _context = context;
            }

            /// <summary>
            /// Each of these is shared by all structures and created on first use. Every call to
            /// GetConfiguredExpressionGenerator overwrites its settings, so a generator is valid
            /// only for the walk it was configured for.
            /// </summary>
            private static VisualElem.ITypeNodeExpressionGenerator s_InitExpGen;
            private static VisualElem.ITypeNodeExpressionGenerator s_IsEqualExpGen;

            public bool Used {
                get {
                    // True once Init has stored at least one value.
                    return VariableValueCount > 0;
                }
            }

            protected abstract IAssignmentValue GetAssignmentValue( VisualElem.IBasicTypeNode tn );
            protected abstract void AssignVariableValue( string instancePath, IAssignmentValue value );
            protected abstract int VariableValueCount { get; }

            public string Key {
                get {
                    return _stKey;
                }
            }

            /// <summary>
            /// Equivalent means the same type name ignoring case and the same number of accepted
            /// nodes as stored values. In addition, every node needs a stored value at the same
            /// path with the same runtime type and text.
            /// </summary>
            public bool IsEquivalentTo( TypeNode tnToCheck ) {
                if ( string.Compare(_stType, tnToCheck.Type.Name, StringComparison.OrdinalIgnoreCase) != 0)
                    return false;

                FlatTypeNodeTreeEnumerator  enuInit = GetConfiguredTypeNodeEnunmerator( tnToCheck );
                VisualElem.ITypeNodeExpressionGenerator genExpr = GetConfiguredExpressionGenerator( tnToCheck, false );
                // A count mismatch rules out equivalence before any value is computed.
                if (enuInit.Count != VariableValueCount)
                    return false;

                foreach (TypeNode tn in enuInit) {
                    VisualElem.IBasicTypeNode tnBasic = tn as VisualElem.IBasicTypeNode;
                    // An accepted node that is not basic ends the check with false, so a node with
                    // a valued structured member is never reported equivalent.
                    if (tnBasic == null) 
                        return false;
                    genExpr.Node = tnBasic;
                    string stInstancePath = genExpr.Expression;

                    IAssignmentValue oldValue;
                    if (!TryGetVariableValue( stInstancePath, out oldValue ))
                        return false;

                    Debug.Assert( oldValue != null, "oldValue != null" );

                    IAssignmentValue newValue = GetAssignmentValue( tnBasic );
                    Debug.Assert( newValue != null, "value != null" );
                    
                    if( ! AreValuesEqual( oldValue, newValue ) )
                        return false;
                }
                return true;
            }

            protected abstract bool TryGetVariableValue( string instancePath, out IAssignmentValue value );
            
            public string Instance {
                get {
                    return _stInstance;
                }
            }

            /// <summary>
            /// Called by the derived constructor once its own fields are ready, because the
            /// abstract GetAssignmentValue and AssignVariableValue it calls depend on them.
            /// </summary>
            protected void Init( TypeNode tnRoot ) {
                if( tnRoot == null )
                    throw new ArgumentNullException( "tnRoot" );

                _stType = tnRoot.Type.Name;

                FlatTypeNodeTreeEnumerator  enuInit = GetConfiguredTypeNodeEnunmerator( tnRoot );
                VisualElem.ITypeNodeExpressionGenerator genExpr = GetConfiguredExpressionGenerator( tnRoot, true );
                

			    // The key grows by the node name for every accepted node, and by the value text
			    // plus the path for each stored value. E.g. a basic node A with value 5 at path A
			    // adds A5A.
			    StringBuilder         sbKey   = new StringBuilder( 500 );
                List<TypeNode> alAssigned = new List<TypeNode>();
			    foreach( TypeNode tn in enuInit ) {
				    VisualElem.IBasicTypeNode tnBasic = tn as VisualElem.IBasicTypeNode;
				    genExpr.Node = tn;
				    string stInstancePath = genExpr.Expression;

				    sbKey.Append( tn.Name );
				    if( tnBasic != null ) {
					    // A basic node whose parent struct already received an initialization
					    // snippet is skipped, since the snippet covers it; its name has still been
					    // added to the key.
					    if( alAssigned.Contains( tnBasic.Parent ) )
						    continue;   // don't assign Length-Variable of strings

				        IAssignmentValue val = GetAssignmentValue( tnBasic );		// e.g. 'tn.Value'
					    // The cast is inserted before storing, so both the stored value and the
					    // key use the cast text.
					    if( val != null && PELTELOR.ElreVia.VisualObject.Utilities.UseAnyStringCast( tnBasic ) )
						    val.InsertAnyToStringCast();

					    if( val != null ) {
						    AssignVariableValue( stInstancePath, val );
						    sbKey.Append( val.StringRepresentation );
						    sbKey.Append( stInstancePath );
					    }
				    } else {
					    VisualElem.IStructuredTypeNode structTn = tn as VisualElem.IStructuredTypeNode;
					    if( structTn != null ) {
						    // Only structured nodes can yield a snippet; a structured node that
						    // yields none adds just its name to the key.
						    string stInit = GenerateFontDescriptionInitializationIf( structTn, genExpr );
						    if( stInit != null ) {
						        IAssignmentValue val = new InitializationStatement( stInit );
                                AssignVariableValue( stInstancePath, val );
							    sbKey.Append( stInit );
							    sbKey.Append( stInstancePath );
							    // Remembered so that its direct basic children are not assigned
							    // separately.
							    alAssigned.Add( structTn );
						    }
					    }
				    }
			    }
                _stKey = sbKey.ToString();
            }



            /// <summary>
            /// Builds a snippet in which $$$ stands for the instance;
            /// InitializationStatement.ReplacedStmt later swaps in the real name. Returns null when
            /// the struct has no value or the utilities produce nothing.
            /// </summary>
            private string GenerateFontDescriptionInitializationIf( VisualElem.IStructuredTypeNode stn, VisualElem.ITypeNodeExpressionGenerator exprGen ) {
            	Debug.Assert( exprGen != null, "exprGen != null" );
			    
                VisualElem.IStructuredTypeNodeHasValue tnStructValue = stn as VisualElem.IStructuredTypeNodeHasValue;
            	if( tnStructValue != null  &&  tnStructValue.Value != null ) {
            		exprGen.Node = stn;
				    string stRootName = "$$$." + exprGen.Expression;
				    // An empty expression gives $$$. and the trim leaves $$$, while an expression
				    // F gives $$$.F unchanged.
				    if( stRootName.EndsWith( "." ) )
					    stRootName = stRootName.Substring( 0, stRootName.Length-1 );
				    string s = TextualLanguageModelUtils.GenerateFontDescriptionInitializationIf( stn, _context, stRootName );
				    if( s != null )
					    return s;
			    }
                return null;
            }
            
            /// <summary>
            /// Values of different runtime types never match, so an expression value and a snippet
            /// at the same path differ. Otherwise the texts are compared ignoring case.
            /// </summary>
            private bool AreValuesEqual( IAssignmentValue val1, IAssignmentValue val2 ) {
                if( val1 == null && val2 == null )
                    return true;
                if( val1 == null && val2 != null  || val1 != null && val2 == null )
                    return false;

                Debug.Assert( val1 != null  &&  val2 != null );

                // compare both values as strings (LM strings)
                if( val1.GetType() != val2.GetType() )
                    return false;
                return val1.StringRepresentation.Equals( val2.StringRepresentation, StringComparison.OrdinalIgnoreCase );
            }


            /// <summary>
            /// bInit selects which of the two shared generators is used. Either one is limited to
            /// paths up to the root's type name, which is set anew on every call.
            /// </summary>
            private VisualElem.ITypeNodeExpressionGenerator GetConfiguredExpressionGenerator( TypeNode tnRoot, bool bInit ) {
                VisualElem.ITypeNodeExpressionGenerator res = null;
                if( bInit ) {
                    if( s_InitExpGen == null )
                        s_InitExpGen = (VisualElem.ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance( Guids.ExpressionGenerator );
                    res = s_InitExpGen;
                } else {// IsEqual
                    if (s_IsEqualExpGen == null)
                        s_IsEqualExpGen = (VisualElem.ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(Guids.ExpressionGenerator);
                    res = s_IsEqualExpGen;
                }

                res.GenerateUpToTypeName = tnRoot.Type.Name;
                return res;
            }

            /// <summary>
            /// Each call returns a new enumerator over tnRoot, filtered by TNFilter.
            /// </summary>
            private FlatTypeNodeTreeEnumerator GetConfiguredTypeNodeEnunmerator( TypeNode tnRoot ) {
                // don't assign null-values or empty strings
                FlatTypeNodeTreeEnumerator res  = new FlatTypeNodeTreeEnumerator( tnRoot ) { 
                    FilterCondition = new TNFilter()
                };
                
                return res;
            }

            private class TNFilter : ITypeNodeFilterCondition {
                /// <summary>
                /// A basic node passes only with a non-null value whose text is non-empty. Any
                /// other node passes only when it carries a non-null structured value.
                /// </summary>
                public bool Accepts( TypeNode tn ) {
                    VisualElem.IBasicTypeNode tnBasic = tn as VisualElem.IBasicTypeNode;
                    if( tnBasic != null ) {
                        return tnBasic.Value != null && tnBasic.Value.ToString().Length > 0;
                    } else {
                        VisualElem.IStructuredTypeNodeHasValue tnStructValue = tn as VisualElem.IStructuredTypeNodeHasValue;
                        return tnStructValue != null  &&  tnStructValue.Value != null;
                    }
                }
            }


            /// <summary>
            /// A value holding a statement snippet rather than an expression; its text is both the
            /// key part and the comparison text.
            /// </summary>
            protected class InitializationStatement : IAssignmentValue {
                public const string INSTANCE_PLACEHOLDER = "$$$";

                private string _stStmt;

                public InitializationStatement(string stStmt){
                    Debug.Assert( stStmt != null, "stStmt != null" );
                    _stStmt = stStmt;
                }

                public string ReplacedStmt(string stInst) {
                    Debug.Assert( stInst != null, "stInst != null" );

                    return _stStmt.Replace(INSTANCE_PLACEHOLDER, stInst);
                }

                #region IAssignmentValue Members
                public string StringRepresentation {
                    get { return _stStmt; }
                }

                public void InsertAnyToStringCast() {
                    // Init only casts values of basic nodes, which come from GetAssignmentValue,
                    // so a snippet never reaches this call there.
                    throw new InvalidOperationException("Call to InsertAnyToStringCast is not expected on InitializationStatement");
                }
                #endregion
            }

            protected interface IAssignmentValue {
                string StringRepresentation { get; }
                void InsertAnyToStringCast();
            }
        }
    }
}
