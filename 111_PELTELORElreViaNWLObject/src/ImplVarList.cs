/*
 * Keeps one action's implicit variables, keyed by generated names. Each Add method builds a name
 * from the action prefix, a kind tag and ids through the static name builders, and AddVariable
 * stores a new variable under that name only if the name is not yet taken. The two-id GetVar,
 * GetName and Contains rebuild the same name as the two-id Add, so they find only variables added
 * that way. The static builders need no instance and produce the same names for a given action
 * name.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.NWLObject
{
	public class ImplVarList
	{
		/// <summary>
		/// The action name is the source of the prefix on every generated name; a null or empty
		/// name gives names with no prefix (see GetPrefix).
		/// </summary>
		public ImplVarList(string stActionName)
		{
			_stActionName = stActionName;
		}

		/// <summary>
		/// Keyed by the full generated name, so each name is held at most once.
		/// </summary>
		private PELTELOR.ElreVia.Utilities.LDictionary<string, ImplicitVariable> _implVariables = new PELTELOR.ElreVia.Utilities.LDictionary<string, ImplicitVariable>();
		private string _stActionName = string.Empty;

		/// <summary>
		/// Builds a new list from the stored values on every read, so adding to or removing from
		/// the result leaves this collection unchanged.
		/// </summary>
		public PELTELOR.ElreVia.Utilities.LList<ImplicitVariable> List
		{
			get
			{
				PELTELOR.ElreVia.Utilities.LList<ImplicitVariable> List = new PELTELOR.ElreVia.Utilities.LList<ImplicitVariable>();
				List.AddRange(_implVariables.Values);
				return List;
			}
		}

		/// <summary>
		/// With no type given, the variable gets the "__LAZY" default type from AddVariable.
		/// </summary>
		public ImplicitVariable Add(long lIdMajor, int nIdMinor)
		{
			return AddVariable(GetImplicitVariableName(lIdMajor, nIdMinor));
		}

		public ImplicitVariable Add(long lIdMajor, int nIdMinor, string stType)
		{
			return AddVariable(GetImplicitVariableName(lIdMajor, nIdMinor), stType);
		}
		
		public ImplicitVariable AddEn(long Id)
		{
			return AddVariable(GetImpliciteEnVariableName(Id), "BOOL");
		}

		public ImplicitVariable AddEnEno(long Id)
		{
			return AddVariable(GetImpliciteEnEnoVariableName(Id), "BOOL");
		}
		
		public ImplicitVariable AddTrigger(long Id, bool bRTrig)
		{
			// bRTrig picks both the name tag and the type: true gives "__RT" and R_TRIG, false
			// gives "__FT" and F_TRIG.
			return AddVariable(GetImplicitTriggerVariableName(Id, bRTrig), bRTrig ? "R_TRIG" : "F_TRIG");
		}

		public ImplicitVariable AddTrigger(long IdMajor, int nIdMinor, bool bRTrig)
		{
			return AddVariable(GetImplicitTriggerVariableName(IdMajor, nIdMinor, bRTrig), bRTrig ? "R_TRIG" : "F_TRIG");
		}

		public ImplicitVariable AddBranch(int varId)
		{
			return AddVariable(GetImplicitBranchVariableName(varId));
		}

		/// <summary>
		/// The legacy name joins prefix and variable with a single underscore, unlike the
		/// double-underscore tags of the other kinds.
		/// </summary>
		public ImplicitVariable AddLegacyBranch(string stVariable)
		{
			return AddVariable(GetImplicitLegacyBranchVariableName(stVariable));
		}

		public ImplicitVariable AddParallelBranch(long Id, bool bInput)
		{
			return AddVariable(GetImplicitParallelBranchVariableName(Id, bInput), "BOOL");
		}

		/// <summary>
		/// The name is stored exactly as given, with no action prefix, so it can match a name the
		/// other Add methods generate.
		/// </summary>
		public ImplicitVariable AddVerbatim(string stVariable)
		{
			return AddVariable(stVariable);
		}

		/// <summary>
		/// Returns null when the name already exists rather than the stored variable, so callers
		/// must check for null and use GetVar to reach the existing entry. Each new variable gets a
		/// "hide" attribute with a null value.
		/// </summary>
		private ImplicitVariable AddVariable(string stVarName, string stType = "__LAZY")
		{
			if (!_implVariables.ContainsKey(stVarName))
			{
				ImplicitVariable var = new ImplicitVariable(stVarName, stType);
				var.AddAttribute(new Attribute("hide", null));
				_implVariables.Add(stVarName, var);
				return var;
			}
			return null;
		}

		public void RemoveAll()
		{
			if (_implVariables != null)
			{
				_implVariables.Clear();
			}
		}
		
		/// <summary>
		/// Returns string.Empty when no variable has that name.
		/// </summary>
		public string GetName(string stImplVarName)
		{
			ImplicitVariable implVar = GetVar(stImplVarName);
			if (implVar != null)
			{
				return implVar.Name;
			}
			return string.Empty;
		}
		
		public string GetName(long lIdMajor, int nIdMinor)
		{
			ImplicitVariable implVar = GetVar(lIdMajor, nIdMinor);
			if (implVar != null)
			{
				return implVar.Name;
			}
			return string.Empty;
		}
		
		public ImplicitVariable GetVar(string stImplVarName)
		{
			ImplicitVariable implVar;
			if (!_implVariables.TryGetValue(stImplVarName, out implVar))
			{
				return null;
			}
			return implVar;
		}
		
		public ImplicitVariable GetVar(long lIdMajor, int nIdMinor)
		{
			ImplicitVariable implVar;
			string stImplVarName = GetImplicitVariableName(lIdMajor, nIdMinor);
			if (!_implVariables.TryGetValue(stImplVarName, out implVar))
			{
				return null;
			}
			return implVar;
		}

		public bool Contains(string stImplVarName)
		{
			return _implVariables.ContainsKey(stImplVarName);
		}
		
		public bool Contains(long lIdMajor, int nIdMinor)
		{
			return _implVariables.ContainsKey(GetImplicitVariableName(lIdMajor, nIdMinor));
		}

		private string GetImplicitVariableName(long lIdMajor, int nIdMinor)
		{
			return GetImplicitVariableName(_stActionName, lIdMajor, nIdMinor);
		}
		
		private string GetImpliciteEnVariableName(long Id)
		{
			return GetImpliciteEnVariableName(_stActionName, Id);
		}
		
		private string GetImpliciteEnEnoVariableName(long Id)
		{
			return GetImpliciteEnEnoVariableName(_stActionName, Id);
		}
		
		private string GetImplicitTriggerVariableName(long Id, bool bRTrig)
		{
			return GetImplicitTriggerVariableName(_stActionName, Id, bRTrig);
		}

		private string GetImplicitTriggerVariableName(long lIdMajor, int nIdMinor, bool bRTrig)
		{
			return GetImplicitTriggerVariableName(_stActionName, lIdMajor, nIdMinor, bRTrig);
		}

		private string GetImplicitBranchVariableName(int varId)
		{
			return GetImplicitBranchVariableName(_stActionName, varId);
		}

		private string GetImplicitLegacyBranchVariableName(string stVariable)
		{
			return GetImplicitLegacyBranchVariableName(_stActionName, stVariable);
		}

		private string GetImplicitParallelBranchVariableName(long Id, bool bInput)
		{
			return GetImplicitParallelBranchVariableName(_stActionName, Id, bInput);
		}
		
		/// <summary>
		/// For example "Main" gives "__Main"; null or empty gives "", so names then start directly
		/// with the kind tag.
		/// </summary>
		public static string GetPrefix(string stActionName)
		{
			if (!string.IsNullOrEmpty(stActionName))
			{
				return "__" + stActionName;
			}
			return string.Empty;
		}
		
		public static string GetImplicitVariableName(string stActionName, long lIdMajor, int nIdMinor)
		{
			string stPrefix = GetPrefix(stActionName);

			// A minor id of zero omits the suffix: action "Main" with 5, 0 gives
			// "__Main__ImpVar5", while 5, 2 gives "__Main__ImpVar5_2".
			if (nIdMinor != 0)
			{
				return string.Format("{0}__ImpVar{1}", stPrefix, lIdMajor) + "_" + nIdMinor.ToString();
			}

			return string.Format("{0}__ImpVar{1}", stPrefix, lIdMajor);
		}

		public static string GetImpliciteEnEnoVariableName(string stActionName, long Id)
		{
			return GetPrefix(stActionName) + "__ENENO" + Id.ToString();
		}

		public static string GetImpliciteEnVariableName(string stActionName, long Id)
		{
			return GetPrefix(stActionName) + "__EN" + Id.ToString();
		}

		public static string GetImplicitTriggerVariableName(string stActionName, long Id, bool bRTrig)
		{
			return GetPrefix(stActionName) + (bRTrig ? "__RT" : "__FT") + Id.ToString();
		}

		public static string GetImplicitTriggerVariableName(string stActionName, long IdMajor, int nIdMinor, bool bRTrig)
		{
			// Unlike GetImplicitVariableName, the minor id is always appended, even zero: "Main",
			// 7, 0, true gives "__Main__RT7_0".
			return GetPrefix(stActionName) + (bRTrig ? "__RT" : "__FT") + IdMajor.ToString() + "_" + nIdMinor.ToString();
		}

		public static string GetImplicitBranchVariableName(string stActionName, int varId)
		{
			return GetPrefix(stActionName) + "__B" + varId.ToString();
		}

		public static string GetImplicitLegacyBranchVariableName(string stActionName, string stVariable)
		{
			return GetPrefix(stActionName) + "_" + stVariable;
		}

		public static string GetImplicitParallelBranchVariableName(string stActionName, long Id, bool bInput)
		{
			// bInput picks "__P_IN" or "__P_OUT", so one Id can give one input and one output
			// variable without clashing.
			return GetPrefix(stActionName) + (bInput ? "__P_IN" : "__P_OUT") + Id.ToString();
		}
	}
}
