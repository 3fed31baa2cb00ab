using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    /// <summary>
    /// Class represents a implicit variables list.
    /// </summary>
    public class ImplicitVariablesList
    {
        /// <summary>
        /// Keyed by the generated variable name, so an action name, major Id and minor Id that give
        /// the same name share one entry.
        /// </summary>
        private LDictionary<string, ImplicitVariable> _implVariables = new LDictionary<string, ImplicitVariable>();

        /// <summary>
        /// All implicit variables as list
        /// </summary>
        public LList<ImplicitVariable> List
        {
            // Builds a new list on every call.
            get
            {
                LList<ImplicitVariable> list = new LList<ImplicitVariable>();
                list.AddRange(_implVariables.Values);
                return list;
            }
        }

        /// <summary>
        /// Add new Implicit Variable as specified by params
        /// </summary>
        /// <param name="stActionName">Action name</param>
        /// <param name="lIdMajor">Major Item Id</param>
        /// <param name="nIdMinor">Minor Item Id, if any</param>
        public void Add(string stActionName, long lIdMajor, int nIdMinor)
        {
            // A duplicate Add is ignored and keeps the existing entry.
            string stImplVarName = GetImplicitVariableName(stActionName, lIdMajor, nIdMinor);
            if (!_implVariables.ContainsKey(stImplVarName))
                _implVariables.Add(stImplVarName, new ImplicitVariable(stImplVarName));
        }

        /// <summary>
        /// Remove all elements from list
        /// </summary>
        public void RemoveAll()
        {
            _implVariables.Clear();
        }

        /// <summary>
        /// Get the ImplicitVariable object from the list
        /// </summary>
        /// <param name="stImplVarName">Name of implicit variable</param>
        /// <returns>Implicit Variable object</returns>
        public ImplicitVariable GetVar(string stImplVarName)
        {
            ImplicitVariable ImplVar;
            // An unknown name gives null; the GetName overloads turn that into an empty string.
            if (!_implVariables.TryGetValue(stImplVarName, out ImplVar))
                return null;
            else
                return ImplVar;
        }

        /// <summary>
        /// Get the ImplicitVariable object from the list
        /// </summary>
        /// <param name="stActionName">Action name</param>
        /// <param name="lIdMajor">Major Item Id</param>
        /// <param name="nIdMinor">Minor Item Id, if any</param>
        /// <returns>Implicit Variable object</returns>
        public ImplicitVariable GetVar(string stActionName, long lIdMajor, int nIdMinor)
        {
            ImplicitVariable ImplVar;
            string stImplVarName = GetImplicitVariableName(stActionName, lIdMajor, nIdMinor);
            if (!_implVariables.TryGetValue(stImplVarName, out ImplVar))
                return null;
            else
                return ImplVar;
        }

        /// <summary>
        /// Return the name in depending on the compiler version from a given implicit object name
        /// </summary>
        /// <param name="stImplVarName">String of implicit variable object name</param>
        /// <returns>Name in depending on the compiler version of object or empty string, if not exist</returns>
        public string GetName(string stImplVarName)
        {
            ImplicitVariable ImplVar = GetVar(stImplVarName);
            if (ImplVar != null)
                return ImplVar.Name;
            else
                return string.Empty;
        }

        /// <summary>
        /// Return the name in depending on the compiler version from a given implicit object name
        /// </summary>
        /// <param name="stActionName">Action name</param>
        /// <param name="lIdMajor">Major Item Id</param>
        /// <param name="nIdMinor">Minor Item Id, if any</param>
        /// <returns>Name of the implicit variable or empty string, if not exist</returns>
        public string GetName(string stActionName, long lIdMajor, int nIdMinor)
        {
            ImplicitVariable ImplVar = GetVar(stActionName, lIdMajor, nIdMinor);
            if (ImplVar != null)
                return ImplVar.Name;
            else
                return string.Empty;
        }

        /// <summary>
        /// Check if the list contains an implicit variable
        /// </summary>
        /// <param name="stImplVarName">Name of implicit variable</param>
        /// <returns>True, if implicit variable is in the list</returns>
        public bool Contains(string stImplVarName)
        {
            return _implVariables.ContainsKey(stImplVarName);
        }

        /// <summary>
        /// Check if the list contains an implicit variable
        /// </summary>
        /// <param name="stActionName">Action name</param>
        /// <param name="lIdMajor">Major Item Id</param>
        /// <param name="nIdMinor">Minor Item Id, if any</param>
        /// <returns>True, if implicit variable is in the list</returns>
        public bool Contains(string stActionName, long lIdMajor, int nIdMinor)
        {
            // The name is built again with the current compiler version. If the version changes
            // after Add, Contains, GetVar and GetName miss entries added before.
            return _implVariables.ContainsKey(GetImplicitVariableName(stActionName, lIdMajor, nIdMinor));
        }

        /// <summary>
		/// Get the name of the implicit variable, which is generated depending on the compiler version
		/// </summary>
		/// <param name="stActionName">Action name</param>
		/// <param name="lIdMajor">Major Item Id</param>
		/// <param name="nIdMinor">Minor Item Id, if any</param>
		/// <returns>Name of the implicit variable</returns>
        private string GetImplicitVariableName(string stActionName, long lIdMajor, int nIdMinor)
		{
            string stActionNamePrefix;
            if (stActionName != null)
            {
                //changes from first 3.3.1.4 compiler, that it allows multiple implicit
                //variables in several transitions and actions
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_0)
                    //FIX BUG 7781. if we allow __ to be at the end of the action name we still can run into a problem
                    //when different actions should have the same names and multiple __ in the given IL networks!
                    stActionNamePrefix = "__" + stActionName;
                else
                    stActionNamePrefix = stActionName + "__";
            }
            else
                stActionNamePrefix = string.Empty;

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_4_0)
            {
                if (nIdMinor != 0)
                    return string.Format("{0}__ImpVar{1}", stActionNamePrefix, lIdMajor) + "_" + nIdMinor;
                else
                    return string.Format("{0}__ImpVar{1}", stActionNamePrefix, lIdMajor);
            }
            else
            {
                if (nIdMinor != 0)
                    return string.Format("{0}ImpVar__{1}", stActionNamePrefix, lIdMajor) + "_" + nIdMinor;
                else
                    return string.Format("{0}ImpVar__{1}", stActionNamePrefix, lIdMajor);
            }      
		}

        /// <summary>
        /// Enumerates the dictionary itself, not the ImplicitVariable list that List returns.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _implVariables.GetEnumerator();
        }
	}
}
