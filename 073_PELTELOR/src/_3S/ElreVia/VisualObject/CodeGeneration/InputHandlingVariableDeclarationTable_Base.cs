/*
 * Gathers the variables that generated input-handling code must declare, groups them per handling
 * method, and gives each one a unique generated identifier. Collect walks visual elements and
 * their input events, and CollectFromHotkeys walks configured hotkeys; both register each action's
 * declarations under a method entry from AssureMethodAvailable. Naming then runs: scalar variables
 * get names like genv or genv1, variables without initial values are packed into per-type arrays
 * named arrgenv, and function-block variables get genvInput names. Every name comes from
 * DeclareUnique, so all collection and naming calls share one name registry, and call order
 * decides which suffix each variable receives.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	abstract class InputHandlingVariableDeclarationTable_Base
	{
		/// <summary>
		/// Chooses which GetInputConfiguration overload Collect uses; set it through
		/// SetProcessSubElements before calling Collect.
		/// </summary>
		private bool _bProcessSubElements;

		/// <summary>
		/// Registry of every identifier handed out, compared case-insensitively; the value is the
		/// next numeric suffix to try for that base name.
		/// </summary>
		private readonly Dictionary<string, int> _declaredVars = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// One variable set per handling method, keyed by method name without regard to case, so
		/// "OnClick" and "onclick" share an entry.
		/// </summary>
		private readonly Dictionary<string, InputHandlingMethodVariables> _methods2Variables = new Dictionary<string, InputHandlingMethodVariables>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Function-block variables per action object; filled only for actions implementing
		/// IInputActionHasDeclaration4.
		/// </summary>
		protected readonly Dictionary<IInputAction, IVariableToDeclare[]> _action2FbVariables = new Dictionary<IInputAction, IVariableToDeclare[]>();

		/// <summary>
		/// Names of methods where at least one function-block variable has the exact type string
		/// "__LAZY".
		/// </summary>
		private readonly HashSet<string> _methodsWithLazies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Seeds the registry with names that already exist, so generated names never collide with
		/// them; a null sequence throws.
		/// </summary>
		public InputHandlingVariableDeclarationTable_Base(IEnumerable<VarInfo> alreadyDeclaredVars)
		{
			if(alreadyDeclaredVars == null) {
				throw new ArgumentNullException("alreadyDeclaredVars");
			}

			// Going through DeclareUnique means a name listed twice is registered once more under
			// a suffixed form rather than throwing.
			foreach(VarInfo vi in alreadyDeclaredVars) {
				DeclareUnique(vi.name);
			}
		}

		internal void SetProcessSubElements(bool bProcessSubElements)
		{
			_bProcessSubElements = bProcessSubElements;
		}

		/// <summary>
		/// Looking up an unknown method returns a fresh empty set that is not stored, so changes
		/// made to it are lost.
		/// </summary>
		public InputHandlingMethodVariables this[string stMethod]
		{
			get
			{
				InputHandlingMethodVariables result;
				if(!_methods2Variables.TryGetValue(stMethod, out result)) {
					return new InputHandlingMethodVariables();
				}
				return result;
			}
		}

		public void Collect(IEnumerable<IVisualElem> vel, CodeGenContext cgContext)
		{
			if(vel == null) {
				throw new ArgumentNullException("vel");
			}
			if(cgContext == null) {
				throw new ArgumentNullException("cgContext");
			}

			foreach(IVisualElem e in vel) {
				IInputConfiguration iconf = null;
				// Picks between the single-argument lookup and the one that also passes the
				// description trees from the context.
				if(_bProcessSubElements) {
					iconf = PELTELOR.ElreVia.VisualObject.Utilities.GetInputConfiguration(e);
				}
				else {
					iconf = PELTELOR.ElreVia.VisualObject.Utilities.GetInputConfiguration(e, cgContext.DescriptionTrees);
				}
				// Each event's method name selects or creates that method's entry, and all of the
				// event's actions add their declarations to it.
				foreach(IInputEvent ev in iconf.InputEvents) {
					InputHandlingMethodVariables variablesPerMethod = AssureMethodAvailable(ev.MethodName);
					foreach(IInputAction a in ev.Actions) {
						AddDeclarations(variablesPerMethod, a, cgContext.VisualObject.MetaObject.ProjectHandle, cgContext.VisualObject.MetaObject.ObjectGuid, e, ev.MethodName);
					}
				}
			}
			// Names are assigned only after every element is collected, so the whole batch is
			// numbered in one pass; the older routine is used when this flag is set.
			if(CompilerVersions.LT_V33_0_10) {
				AssignDeclaredVariableNames_Before3301();
			}
			else {
				AssignDeclaredVariableNames();
			}
			// Runs over every function-block entry gathered so far, after the method variables
			// have taken their names.
			AssignDeclaredFbVariableNames();
		}

		/// <summary>
		/// Hotkey counterpart of Collect; a null configuration adds nothing, and the subclass
		/// decides through MethodByHotkey which method each hotkey belongs to.
		/// </summary>
		public void CollectFromHotkeys(IHotkeysConfiguration configuration, IMetaObject moCalling)
		{
			if(configuration == null) {
				return;
			}

			PELTELOR.ElreVia.VisualObject.Hotkeys.VisualElementForHotkeysFinder visualElementFinder = new PELTELOR.ElreVia.VisualObject.Hotkeys.VisualElementForHotkeysFinder(moCalling);
			foreach(IHotkeyInput hki in configuration.ConfiguredHotkeys) {
				string stMethodName = MethodByHotkey(hki.Hotkey);
				InputHandlingMethodVariables variablesPerMethod = AssureMethodAvailable(stMethodName);
				IExecuteStandardAction esa = hki.InputAction as IExecuteStandardAction;
				VisualEditor.Hotkeys.ExecuteMouseInputAction emi = hki.InputAction as VisualEditor.Hotkeys.ExecuteMouseInputAction;
				if(esa != null && esa.InputAction != null) {
					IInputAction2 ia2 = esa.InputAction as IInputAction2;
					// An action needs an element instance unless it implements IInputAction2 and
					// reports RequiresElementInstance as false.
					bool bNeedsElementInstanceForInputActionInitialization = ia2 == null || ia2.RequiresElementInstance;
					IVisualElem visElem = visualElementFinder.GetOptionalVisualElement(hki.ElementId);
					// A hotkey whose element cannot be found is skipped only when its action needs
					// that element; otherwise it is registered with a null element.
					if(!bNeedsElementInstanceForInputActionInitialization || visElem != null) {
						AddDeclarations(variablesPerMethod, esa.InputAction, moCalling.ProjectHandle, (Guid)moCalling.ObjectGuid, visElem, stMethodName);
					}
				}
				else if(emi != null && emi.CodeGenerationHelp != null && emi.CodeGenerationHelp is PELTELOR.ElreVia.VisualObject.Hotkeys.ExecuteMouseEventsDummyInputAction) {
					AddDeclarations(variablesPerMethod, (PELTELOR.ElreVia.VisualObject.Hotkeys.ExecuteMouseEventsDummyInputAction)emi.CodeGenerationHelp, moCalling.ProjectHandle, (Guid)moCalling.ObjectGuid, null, stMethodName);
				}
			}
			// Only method variables are named here, and always with the current routine,
			// regardless of the version flag checked in Collect.
			AssignDeclaredVariableNames();
		}

		/// <summary>
		/// An action may implement both declaration interfaces; both checks run independently, so
		/// it can add method variables and function-block variables.
		/// </summary>
		protected void AddDeclarations(InputHandlingMethodVariables vars, IInputAction action, int nProjectHandle, Guid gdOwningObject, IVisualElem optionalVisualElem, string stMethodName)
		{
			if(action is IInputActionHasDeclaration2) {
				vars.AddInputActionDeclarations((IInputActionHasDeclaration2)action, nProjectHandle, gdOwningObject, optionalVisualElem);
			}
			if(action is IInputActionHasDeclaration4) {
				AddInputActionDeclarations((IInputActionHasDeclaration4)action, nProjectHandle, gdOwningObject, optionalVisualElem, stMethodName);
			}
		}

		/// <summary>
		/// Maps a hotkey to the name of the method whose variables it extends.
		/// </summary>
		protected abstract string MethodByHotkey(IHotkey hotkey);

		/// <summary>
		/// True only if a function-block variable of type "__LAZY" was registered under this method
		/// name, checked without regard to case.
		/// </summary>
		public bool UsingInstanceLazies(string stMethodName)
		{
			return _methodsWithLazies.Contains(stMethodName);
		}

		/// <summary>
		/// Returns an empty array for actions that have no entry, including those whose
		/// GetFbVariablesToDeclare returned null.
		/// </summary>
		public IVariableToDeclare[] GetVariablesToDeclare(IInputAction action)
		{
			IVariableToDeclare[] variablesToDeclare;
			if(!_action2FbVariables.TryGetValue(action, out variablesToDeclare)) {
				return new IVariableToDeclare[] { };
			}
			return variablesToDeclare;
		}

		/// <summary>
		/// Registering the same action twice trips the assertion in debug builds, and
		/// Dictionary.Add throws in any build.
		/// </summary>
		private void AddInputActionDeclarations(IInputActionHasDeclaration4 action, int nProjectHandle, Guid gdOwningObject, IVisualElem elem, string stMethodName)
		{
			System.Diagnostics.Debug.Assert(!_action2FbVariables.ContainsKey((IInputAction)action));
			if(action != null) {
				IVariableToDeclare[] variablesToDeclare = action.GetFbVariablesToDeclare(nProjectHandle, gdOwningObject, elem);
				if(variablesToDeclare != null) {
					foreach(IVariableToDeclare variableToDeclare in variablesToDeclare) {
						// The type comparison is ordinal and case-sensitive, unlike the
						// method-name lookups.
						if(variableToDeclare.Type.Equals("__LAZY")) {
							_methodsWithLazies.Add(stMethodName);
						}
					}
					_action2FbVariables.Add((IInputAction)action, variablesToDeclare);
				}
			}
		}

		/// <summary>
		/// Flattens all blocks first, then asks the registry for one name per slot: the first
		/// variable with Count 2 receives genvInput and genvInput1 when neither was taken before.
		/// </summary>
		private void AssignDeclaredFbVariableNames()
		{
			List<IVariableToDeclare> fbDeclarations = new List<IVariableToDeclare>();
			foreach(IVariableToDeclare[] block in _action2FbVariables.Values) {
				foreach(IVariableToDeclare decl in block) {
					fbDeclarations.Add(decl);
				}
			}
			foreach(IVariableToDeclare decl in fbDeclarations) {
				string[] names = new string[decl.Count];
				for(int i = 0; i < decl.Count; i++) {
					names[i] = DeclareUnique("genvInput");
				}
				decl.VariableNames = names;
			}
		}

		/// <summary>
		/// Variables with initial values become scalars and their names are copied to every
		/// equivalent variable; the rest are packed into one array per method and type.
		/// </summary>
		protected void AssignDeclaredVariableNames()
		{
			Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>> statementsPerMethod = new Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>>();

			// The returned collection holds the variables that have initial values, while
			// statementsPerMethod is filled with those that have none.
			IEnumerable<KeyValuePair<InputHandlingMethodVariables, List<IVariableToDeclare>>> varsToDeclareCandidatesForArray = CollectVarToDeclareCandidatesForArray(statementsPerMethod);

			foreach(KeyValuePair<InputHandlingMethodVariables, List<IVariableToDeclare>> pair in varsToDeclareCandidatesForArray) {
				List<IVariableToDeclare> varsToDeclare = pair.Value;
				foreach(IVariableToDeclare varToDeclare in varsToDeclare) {
					string[] names = new string[varToDeclare.Count];
					for(int i = 0; i < varToDeclare.Count; i++) {
						names[i] = DeclareUnique("genv");
					}
					// Equivalent variables in the same method share the names just drawn instead
					// of taking their own.
					foreach(IVariableToDeclare samevar in pair.Key.GetAllEquivalentVariables(varToDeclare)) {
						samevar.VariableNames = names;
					}
				}
			}

			List<IVariableToDeclare> varsToDeclarePerMethod;
			// Walks methods in AllMethods order, so array numbering follows that order too.
			foreach(InputHandlingMethodVariables variablesPerMethod in AllMethods) {
				if(statementsPerMethod.TryGetValue(variablesPerMethod, out varsToDeclarePerMethod)) {
					Dictionary<string, List<IVariableToDeclare>> declPerArrayType = BuildArrayDeclarationTable(varsToDeclarePerMethod);
					foreach(KeyValuePair<string, List<IVariableToDeclare>> pair in declPerArrayType) {
						string stArrayType = pair.Key;
						List<IVariableToDeclare> lstVtd = pair.Value;
						// One array per method and type, and each variable takes as many
						// consecutive slots as its Count.
						string stArrayVarPerMethod = DeclareUnique("arrgenv");
						int nArrayIndex = 0;
						for(int j = 0; j < lstVtd.Count; j++) {
							IVariableToDeclare vtd = lstVtd[j];
							string[] names = new string[vtd.Count];
							for(int i = 0; i < vtd.Count; i++) {
								// Counts 2 and 1 under one type give arrgenv[0] and arrgenv[1],
								// then arrgenv[2], because the index runs across the whole group.
								names[i] = String.Format("{0}[{1}]", stArrayVarPerMethod, nArrayIndex++);
							}
							vtd.VariableNames = names;
							vtd.ArrayDeclaration = InputHandlingArrayDeclaration.UsesArrayDeclarationSignal;
							foreach(IVariableToDeclare samevar in variablesPerMethod.GetAllEquivalentVariables(vtd)) {
								samevar.VariableNames = names;
							}
						}
						// Declares the array with bounds 0 to the last slot used, for instance 0
						// to 2 in the case above.
						variablesPerMethod.AddArrayDecl(new InputHandlingArrayDeclaration(stArrayType, stArrayVarPerMethod, 0, nArrayIndex - 1));
					}
				}
			}
		}

		/// <summary>
		/// With GE_V35_1 set, methods are yielded sorted by name without regard to case, so
		/// generated names come out in a fixed order.
		/// </summary>
		internal IEnumerable<InputHandlingMethodVariables> AllMethods
		{
			get
			{
				if(CompilerVersions.GE_V35_1) {
					SortedDictionary<string, InputHandlingMethodVariables> dictSorted = new SortedDictionary<string, InputHandlingMethodVariables>(_methods2Variables, StringComparer.OrdinalIgnoreCase);
					foreach(InputHandlingMethodVariables variablesPerMethod in dictSorted.Values) {
						yield return variablesPerMethod;
					}
				}
				else {
					foreach(InputHandlingMethodVariables variablesPerMethod in _methods2Variables.Values) {
						yield return variablesPerMethod;
					}
				}
			}
		}

		/// <summary>
		/// Routine used when LT_V33_0_10 is set: arrays are built only when GE_V32_0_4 holds, and
		/// names are not copied to equivalent variables.
		/// </summary>
		private void AssignDeclaredVariableNames_Before3301()
		{
			Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>> dictArrays = new Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>>();
			List<IVariableToDeclare> lstNonArrays = new List<IVariableToDeclare>();
			CollectVarToDeclareCandidatesForArray_Before3301(lstNonArrays, dictArrays);
			foreach(IVariableToDeclare varToDeclare in lstNonArrays) {
				string[] names = new string[varToDeclare.Count];
				for(int i = 0; i < varToDeclare.Count; i++) {
					names[i] = DeclareUnique("genv");
				}
				varToDeclare.VariableNames = names;
			}

			List<IVariableToDeclare> lstVarsToDeclareForMethod;
			// Iterates the dictionary directly, whose order the framework does not specify, unlike
			// the sorted AllMethods.
			foreach(InputHandlingMethodVariables variablesPerMethod in _methods2Variables.Values) {
				if(dictArrays.TryGetValue(variablesPerMethod, out lstVarsToDeclareForMethod)) {
					Dictionary<string, List<IVariableToDeclare>> declPerArrayType = BuildArrayDeclarationTable(lstVarsToDeclareForMethod);
					foreach(KeyValuePair<string, List<IVariableToDeclare>> pair in declPerArrayType) {
						string stArrayType = pair.Key;
						List<IVariableToDeclare> lstVtd = pair.Value;
						string stArrayVarPerMethod = DeclareUnique("arrgenv");
						int nArrayIndex = 0;
						for(int j = 0; j < lstVtd.Count; j++) {
							IVariableToDeclare vtd = lstVtd[j];
							string[] names = new string[vtd.Count];
							for(int i = 0; i < vtd.Count; i++) {
								names[i] = String.Format("{0}[{1}]", stArrayVarPerMethod, nArrayIndex++);
							}
							vtd.VariableNames = names;
							vtd.ArrayDeclaration = InputHandlingArrayDeclaration.UsesArrayDeclarationSignal;
						}
						variablesPerMethod.AddArrayDecl(new InputHandlingArrayDeclaration(stArrayType, stArrayVarPerMethod, 0, nArrayIndex - 1));
					}
				}
			}
		}

		/// <summary>
		/// Groups variables by type without regard to case, keeping their order of arrival within
		/// each group.
		/// </summary>
		private Dictionary<string, List<IVariableToDeclare>> BuildArrayDeclarationTable(ICollection<IVariableToDeclare> varsToDeclare)
		{
			Dictionary<string, List<IVariableToDeclare>> result = new Dictionary<string, List<IVariableToDeclare>>(StringComparer.OrdinalIgnoreCase);
			List<IVariableToDeclare> lstVtd;
			foreach(IVariableToDeclare vtd in varsToDeclare) {
				if(!result.TryGetValue(vtd.Type, out lstVtd)) {
					lstVtd = new List<IVariableToDeclare>();
					result.Add(vtd.Type, lstVtd);
				}
				lstVtd.Add(vtd);
			}

			return result;
		}

		/// <summary>
		/// Variables without initial values become array candidates only when arrays are supported;
		/// the rest go to the scalar list.
		/// </summary>
		private void CollectVarToDeclareCandidatesForArray_Before3301(List<IVariableToDeclare> lstNonArrayVars, Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>> dictArrayVars)
		{
			System.Diagnostics.Debug.Assert(lstNonArrayVars != null);
			System.Diagnostics.Debug.Assert(dictArrayVars != null);

			bool bSupportsArray = CompilerVersions.GE_V32_0_4;
			foreach(InputHandlingMethodVariables variablesPerMethod in _methods2Variables.Values) {
				foreach(IVariableToDeclare varToDeclare in variablesPerMethod.AllVariablesToDeclare) {
					if(bSupportsArray && varToDeclare.InitialValues == null) {
						List<IVariableToDeclare> lstArrayVars;
						if(!dictArrayVars.TryGetValue(variablesPerMethod, out lstArrayVars)) {
							lstArrayVars = new List<IVariableToDeclare>();
							dictArrayVars.Add(variablesPerMethod, lstArrayVars);
						}
						lstArrayVars.Add(varToDeclare);
					}
					else {
						lstNonArrayVars.Add(varToDeclare);
					}
				}
			}
		}

		/// <summary>
		/// Fills the caller's dictionary with variables that have no initial values and returns
		/// those that have them, grouped per method.
		/// </summary>
		private IEnumerable<KeyValuePair<InputHandlingMethodVariables, List<IVariableToDeclare>>> CollectVarToDeclareCandidatesForArray(Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>> dictArrayVars)
		{
			System.Diagnostics.Debug.Assert(dictArrayVars != null, "dictArrayVars != null");

			IEnumerable<KeyValuePair<InputHandlingMethodVariables, List<IVariableToDeclare>>> varsToDeclareCandidatesForArray;
			// A List keeps insertion order for the scalar pass, while Dictionary enumeration order
			// is not specified by the framework.
			if(CompilerVersions.GE_V35_1) {
				varsToDeclareCandidatesForArray = new List<KeyValuePair<InputHandlingMethodVariables, List<IVariableToDeclare>>>();
			}
			else {
				varsToDeclareCandidatesForArray = new Dictionary<InputHandlingMethodVariables, List<IVariableToDeclare>>();
			}
			ListOrDictionaryAdapter<InputHandlingMethodVariables, List<IVariableToDeclare>> adapter = new ListOrDictionaryAdapter<InputHandlingMethodVariables, List<IVariableToDeclare>>(varsToDeclareCandidatesForArray);
			
			foreach(InputHandlingMethodVariables variablesPerMethod in _methods2Variables.Values) {
				foreach(IVariableToDeclare varToDeclare in variablesPerMethod.AllVariablesToDeclare) {
					if(varToDeclare.InitialValues == null) {
						List<IVariableToDeclare> varsToDeclareForMethod;
						if(!dictArrayVars.TryGetValue(variablesPerMethod, out varsToDeclareForMethod)) {
							varsToDeclareForMethod = new List<IVariableToDeclare>();
							dictArrayVars.Add(variablesPerMethod, varsToDeclareForMethod);
						}
						varsToDeclareForMethod.Add(varToDeclare);
					}
					else {
						List<IVariableToDeclare> varsToDeclareForMethod;
						if(!adapter.TryGetValue(variablesPerMethod, out varsToDeclareForMethod)) {
							varsToDeclareForMethod = new List<IVariableToDeclare>();
							adapter.Add(variablesPerMethod, varsToDeclareForMethod);
						}
						varsToDeclareForMethod.Add(varToDeclare);
					}
				}
			}

			return varsToDeclareCandidatesForArray;
		}

		/// <summary>
		/// Returns the existing entry for a method name or creates and stores an empty one.
		/// </summary>
		protected InputHandlingMethodVariables AssureMethodAvailable(string stMethod)
		{
			InputHandlingMethodVariables variablesPerMethod;
			if(!_methods2Variables.TryGetValue(stMethod, out variablesPerMethod)) {
				variablesPerMethod = new InputHandlingMethodVariables();
				_methods2Variables.Add(stMethod, variablesPerMethod);
			}
			return variablesPerMethod;
		}

		/// <summary>
		/// Returns the base name when unused; otherwise appends the lowest free number: genv, then
		/// genv1, then genv2.
		/// </summary>
		protected string DeclareUnique(string stVar)
		{
			int nCnt;
			if(!_declaredVars.TryGetValue(stVar, out nCnt)) {
				_declaredVars.Add(stVar, 1);
				return stVar;
			}
			// Skips suffixed names already registered, for example genv2 given by the constructor,
			// moving on to genv3.
			while(_declaredVars.ContainsKey(GetIdentifier(stVar, nCnt))) {
				nCnt++;
			}
			string stNew = DeclareUnique(GetIdentifier(stVar, nCnt));
			// The suffixed name itself is registered through the recursive call, and the base
			// counter moves past it so the next request starts one higher.
			_declaredVars[stVar] = nCnt + 1;

			return stNew;
		}

		private string GetIdentifier(string stVar, int iNr)
		{
			return String.Format("{0}{1}", stVar, iNr);
		}

		/// <summary>
		/// Offers dictionary-style Add and TryGetValue over either a Dictionary or a List of pairs,
		/// so callers use one code path whichever collection they chose.
		/// </summary>
		private class ListOrDictionaryAdapter<T, V> where T : class
		{
			private Dictionary<T, V> _baseDict;
			private List<KeyValuePair<T, V>> _baseList;

			internal ListOrDictionaryAdapter(IEnumerable<KeyValuePair<T, V>> baseColl)
			{
				System.Diagnostics.Debug.Assert(baseColl != null, "baseColl != null");

				_baseDict = baseColl as Dictionary<T, V>;
				_baseList = baseColl as List<KeyValuePair<T, V>>;
				System.Diagnostics.Debug.Assert(_baseDict != null || _baseList != null, "_baseDict != null || _baseList != null");
			}

			internal void Add(T key, V value)
			{
				if(_baseDict != null) {
					_baseDict.Add(key, value);
				}
				else {
					_baseList.Add(new KeyValuePair<T, V>(key, value));
				}
			}

			internal bool TryGetValue(T key, out V value)
			{
				if(_baseDict != null) {
					return _baseDict.TryGetValue(key, out value);
				}
				else {
					// In the list case, keys are matched by reference, and a linear search finds
					// the first matching pair.
					KeyValuePair<T, V> p = _baseList.Find(delegate(KeyValuePair<T, V> toCompare) {
						return ReferenceEquals(toCompare.Key, key);
					});

					// Find yields a default pair when nothing matches; a stored pair has a
					// non-null key, so comparing against the default tells a hit from a miss.
					if(!EqualityComparer<KeyValuePair<T, V>>.Default.Equals(p, default(KeyValuePair<T, V>))) {
						value = p.Value;
						return true;
					}

					value = default(V);
					return false;
				}
			}

			/// <summary>
			/// Exposes whichever collection is wrapped.
			/// </summary>
			internal IEnumerable<KeyValuePair<T, V>> Base
			{
				get
				{
					return _baseDict == null ? (IEnumerable<KeyValuePair<T, V>>)_baseList : _baseDict;
				}
			}
		}
	}
}
