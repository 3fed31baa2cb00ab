/*
 * Collects generated statements and variable declarations for an input handling method and writes
 * them into an underlying Method, and allocates array variables that hold complex input instances.
 * InputHandlingFBMethod gathers statements for all elements and statements per element number.
 * FillUnderlyingMethod then declares the variables first and builds the body: the shared
 * statements in the order they were added, then one case statement that switches on the element
 * number variable. ComplexInputInstances gives each pair of input FB name and implementation name
 * one generated array. It also records, per element identification, the slot that element
 * received, so the same access expression can be rebuilt later and Declarations can list the
 * arrays.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using PELTELOR.ElreVia.Core.LanguageModel;

	#region Input handling method

	/// <summary>
	/// Accumulates input handling code in memory and writes it into the wrapped Method only when
	/// FillUnderlyingMethod is called.
	/// </summary>
	[DebuggerDisplay("InputHandlingFBMethod: {_baseMethod.Name}")]
	internal class InputHandlingFBMethod
	{
		/// <summary>
		/// Association between index and statement(s) for this element.
		/// Is created during building the input handling code.
		/// The element index that is passed to 'AddElementCode' serves as index.
		/// </summary>
		private SortedList<int, ISequenceStatement2> _content = new SortedList<int, ISequenceStatement2>();

		/// <summary>
		/// Statements that do not belong to any element; they are emitted ahead of the case
		/// statement, in the order they were added.
		/// </summary>
		private List<IStatement> _codeForAll = new List<IStatement>();

		/// <summary>Underlying managed representation of the method.</summary>
		/// <remarks>
		/// The implementation of the method is created at the end
		/// </remarks>
		private Method _baseMethod;

		/// <summary>
		/// Stays null until DeclareVariables is called; while null, AlreadyDeclared is false and
		/// FillUnderlyingDeclarations declares nothing.
		/// </summary>
		private InputHandlingMethodVariables _variables;

		/// <summary>
		/// The null check is only a debug assertion, so release builds accept a null method.
		/// </summary>
		public InputHandlingFBMethod(Method m)
		{
			System.Diagnostics.Debug.Assert(m != null, "m != null");
			_baseMethod = m;
		}

		#region Item access

		/// <summary>Returns the underlying method.</summary>
		/// <remarks>Return the same method as the constructor got.</remarks>
		internal Method Method
		{
			get { return _baseMethod; }
		}

		#endregion

		#region Code generation

		/// <summary>
		/// Order of calls is kept, because the list is later emitted front to back.
		/// </summary>
		internal void AddCodeForAllElements(IStatement statement)
		{
			if (statement == null)
				throw new ArgumentNullException("statement");
			_codeForAll.Add(statement);
		}

		/// <summary>
		/// The first call for an index creates an empty sequence through the builder; later calls
		/// for that index append to it. For example, two calls with index 3 give a single case 3
		/// holding both statements. The builder must be non-null even when it is not needed.
		/// </summary>
		internal void AddElementCode(int iElementIndexOrID, ILanguageModelBuilder builder, IStatement statement)
		{
			if (builder == null)
				throw new ArgumentNullException("builder");
			if (statement == null)
				throw new ArgumentNullException("statement");

			ISequenceStatement2 code;
			if (!_content.TryGetValue(iElementIndexOrID, out code))
			{
				code = builder.CreateSequenceStatement(null);
				_content.Add(iElementIndexOrID, code);
			}
			code.AddStatement(statement);
		}

		#endregion

		#region Declaration code generation

		/// <summary>Returns whether variables for this method already have been declared.</summary>
		internal bool AlreadyDeclared
		{
			get { return _variables != null; }
		}

		/// <summary>Declares the given variables for this methods.</summary>
		internal void DeclareVariables(InputHandlingMethodVariables mthVars)
		{
			// Replaces any earlier value; passing null makes AlreadyDeclared false again.
			_variables = mthVars;
		}

		/// <summary>Generates the collected code of this method.</summary>
		/// <remarks>
		/// Generate the code. So the method is ready for use.
		/// </remarks>
		internal void FillUnderlyingMethod(LanguageModelHelper lmHelp, bool useInstanceLazies)
		{
			System.Diagnostics.Debug.Assert(lmHelp != null, "lmHelp != null");

			// The attribute is added before the declarations and body are generated.
			if (useInstanceLazies)
			{
				_baseMethod.AddAttribute(CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES);
			}

			FillUnderlyingDeclarations();
			FillUnderlyingImplementation(lmHelp);
		}

		private void FillUnderlyingImplementation(LanguageModelHelper lmHelp)
		{
			System.Diagnostics.Debug.Assert(lmHelp != null, "lmHelp != null");

			// Add an empty implementation part to the method
			_baseMethod.AssureImplementation(lmHelp.Builder);

			// Shared statements go first so they run before the per-element dispatch.
			foreach (IStatement st in _codeForAll)
			{
				_baseMethod.Implementation.AddStatement(st);
			}

			// If there is element specific code, we create a case statement in the input handling method
			if (_content.Count > 0)
			{
				// SortedList enumerates keys in ascending order, so the cases appear sorted by
				// element index regardless of the order of AddElementCode calls.
				List<ICase> list = new List<ICase>();
				foreach (KeyValuePair<int, ISequenceStatement2> kvp in this._content)
				{
					ICase icase = lmHelp.CreateSingleIntegralCase(kvp.Key, kvp.Value);
					list.Add(icase);
				}

				// The case selector is the element number variable defined by the input handling
				// template.
				IVariableExpression ident = lmHelp.Builder.CreateVariableExpression(null, FunctionBlockTemplates.InputHandlingTemplate.ElemNrVar);
				_baseMethod.Implementation.AddStatement(
					lmHelp.Builder.CreateCaseStatement(null, ident, list, null));
			}
		}

		private void FillUnderlyingDeclarations()
		{
			// Without declared variables the method gets no declarations at all.
			if (_variables != null)
			{
				foreach (VisualElem.IVariableToDeclare vartodecl in _variables.AllVariablesToDeclare)
				{
					// Entries flagged this way are skipped here; the array declarations further
					// down cover them.
					if (vartodecl.ArrayDeclaration == InputHandlingArrayDeclaration.UsesArrayDeclarationSignal)
						continue;

					string[] initials = vartodecl.InitialValues;
					// Names, and initial values when present, must have exactly Count entries; for
					// example, Count 2 with three names throws.
					if (vartodecl.VariableNames.Length != vartodecl.Count
						|| (initials != null && initials.Length != vartodecl.Count))
					{
						throw new ArgumentException("Invalid IVariableToDeclare. See specification of the interface");
					}
					for (int i = 0; i < vartodecl.Count; i++)
					{
						VarInfo vi = VarInfo.Create();
						vi.name = vartodecl.VariableNames[i];
						vi.type = vartodecl.Type;
						vi.vartype = Operator.Input;

						if (initials != null)
						{
							// A null entry is rejected, while an empty string means the variable
							// gets no initial value.
							if (initials[i] == null)
								throw new ArgumentNullException("initials",
									"Invalid IVariableToDeclare. See specification of the interface");
							if (initials[i] != string.Empty)
								vi.InitValueString = initials[i];
						}

						_baseMethod.DeclareVariable(vi);
					}
				}

				foreach (PELTELOR.ElreVia.VisualObject.CodeGeneration.InputHandlingArrayDeclaration iad 
					in _variables.ArrayDeclarations)
				{
					VarInfo vi = VarInfo.Create();
					vi.name = iad.VariableName;
					// For example, bounds 1 and 4 with base type INT give "ARRAY[1..4] OF INT",
					// declared as an input like the scalar variables.
					vi.type = string.Format("ARRAY[{0}..{1}] OF {2}", 
						iad.LowerBound, iad.UpperBound, iad.BaseType);
					vi.vartype = PELTELOR.ElreVia.Core.LanguageModel.Operator.Input;
					_baseMethod.DeclareVariable(vi);
				}
			}
		}

		#endregion
	}

	#endregion

	#region ComplexInputInstances
	/// <summary>
	/// Maps complex input instances onto slots of generated arrays and produces index expressions
	/// into them.
	/// </summary>
	internal class ComplexInputInstances 
	{
		/// <summary>
		/// Prefix handed to the identifier generator when a new array variable name is requested.
		/// </summary>
		private const string VariablePrefix = "GEN_CI";

		private readonly CodeGenContext _context;
		/// <summary>
		/// Maps (input FB name, implementation name) to (array variable name, highest index handed
		/// out so far).
		/// </summary>
		private readonly Dictionary<Key, KeyValuePair<string, int>> _dictArrayDecls 
			= new Dictionary<Key, KeyValuePair<string, int>>();
		/// <summary>
		/// Maps (element identification, implementation name) to the array name and the index
		/// assigned to that element.
		/// </summary>
		private readonly Dictionary<Key, KeyValuePair<string, int>> _elemIdentAndComplInput2AccessExpression
			= new Dictionary<Key, KeyValuePair<string, int>>();

		internal ComplexInputInstances(CodeGenContext context)
		{
			System.Diagnostics.Debug.Assert(context != null, "context != null");
			_context = context;
		}

		/// <summary>
		/// Pair of strings with value equality on both parts; CompareTo orders by the concatenation
		/// of the two strings and is used only to sort Declarations.
		/// </summary>
		private class Key : IComparable<Key>
		{
			private readonly string _st1;
			private readonly string _st2;

			public Key(string st1, string st2)
			{
				System.Diagnostics.Debug.Assert(st1 != null, "st1 != null");
				System.Diagnostics.Debug.Assert(st2 != null, "st2 != null");
				_st1 = st1;
				_st2 = st2;
			}

			public string String1
			{
				get { return _st1; }
			}

			public string String2
			{
				get { return _st2; }
			}

			public override int GetHashCode()
			{
				return _st1.GetHashCode() ^ _st2.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				Key other = obj as Key;
				if (other == null)
					return false;
				return other._st1 == _st1 && other._st2 == _st2;
			}

			#region IComparable<Key> Members

			public int CompareTo(Key other)
			{
				return String.Compare(_st1 + _st2, other._st1 + other._st2);
			}

			#endregion
		}

		/// <summary>
		/// The first instance for a key gets a fresh variable and index 0, and each later one
		/// increments the index. For example, the third call with the same key returns GEN_CI-style
		/// name[2]. Adding the same element again overwrites its recorded slot.
		/// </summary>
		public IExpression AddInstance(VisualElem.IVisualElem elem, string inputFbName, VisualElem.IComplexInput input)
		{
			Key key = new Key(inputFbName, input.ImplementationName);

			KeyValuePair<string, int> kvpInstance;
			if (_dictArrayDecls.TryGetValue(key, out kvpInstance))
			{
				kvpInstance = new KeyValuePair<string, int>(kvpInstance.Key, kvpInstance.Value + 1);
				_dictArrayDecls[key] = kvpInstance;
			}
			else
			{
				string varName =
					_context.IdentifierGenerator.GetUniqueVariableName(inputFbName, VariablePrefix);
				kvpInstance = new KeyValuePair<string, int>(varName, 0);
				_dictArrayDecls.Add(key, kvpInstance);
			}

			_elemIdentAndComplInput2AccessExpression[new Key(elem.Identification.ToString(), input.ImplementationName)]
				= kvpInstance;

			return CreateInstanceAccess(null, kvpInstance.Key, kvpInstance.Value);
		}

		/// <summary>
		/// Rebuilds the access for a slot recorded by AddInstance; if the key was never added, the
		/// dictionary indexer throws.
		/// </summary>
		internal IExpression CreateInstanceAccess(IExpression parentInstance, Guid elemIdent, string inputImplName)
		{
			// Attention: There may be multiple elements with the same elemIdent!
			Key key = new Key(elemIdent.ToString(), inputImplName);
			Debug.Assert(_elemIdentAndComplInput2AccessExpression.ContainsKey(key),
				"_elemIdentAndComplInput2AccessExpression.ContainsKey(key)");
			KeyValuePair<string, int> kvp = _elemIdentAndComplInput2AccessExpression[key];
			return CreateInstanceAccess(parentInstance, kvp.Key, kvp.Value);
		}

		/// <summary>
		/// Produces arrayVar[index], or optParent.arrayVar[index] when a parent instance is given.
		/// </summary>
		private IExpression CreateInstanceAccess(IExpression optParent, string arrayVar, int index)
		{
			System.Diagnostics.Debug.Assert(arrayVar != null, "arrayVar != null");
			IVariableExpression2 accessVar = _context.LMHelp.CreateVarExpr(arrayVar);
			IExpression expr = accessVar;
			if (optParent != null)
			{
				expr = _context.LMHelp.Builder.CreateCompoAccessExpression(null, optParent, accessVar);
			}
			IExpression ret = _context.LMHelp.Builder.CreateIndexAccessExpression(null,
				expr,
				_context.LMHelp.Builder.CreateLiteralExpression(null, (long)index));
			return ret;
		}

		/// <summary>
		/// Each array is declared InputOutput with its upper bound equal to the last index handed
		/// out; for example, three instances give ARRAY[0..2] OF the implementation name.
		/// </summary>
		internal IEnumerable<VarInfo> Declarations
		{
			get
			{
				List<VarInfo> lstRet = new List<VarInfo>();

				// Sort to get a deterministic result
				List<KeyValuePair<Key, KeyValuePair<string, int>>> list
					= new List<KeyValuePair<Key, KeyValuePair<string, int>>>(_dictArrayDecls);
				// Dictionary enumeration order is not guaranteed, so the entries are sorted before
				// the declarations are built.
				list.Sort(CompareEntriesByKey);

				foreach (KeyValuePair<Key, KeyValuePair<string, int>> kvp in list)
				{
					VarInfo vi = VarInfo.Create();
					vi.name = kvp.Value.Key;
					vi.vartype = Operator.InputOutput;
					vi.type = string.Format("ARRAY[0..{0}] OF {1}", kvp.Value.Value, kvp.Key.String2);
					lstRet.Add(vi);
				}

				return lstRet;
			}
		}

		/// <summary>
		/// Delegates to Key.CompareTo so that List.Sort can order the dictionary entries.
		/// </summary>
		private int CompareEntriesByKey(
			KeyValuePair<Key, KeyValuePair<string, int>> left,
			KeyValuePair<Key, KeyValuePair<string, int>> right)
		{
			return left.Key.CompareTo(right.Key);
		}

	}
	#endregion
}
