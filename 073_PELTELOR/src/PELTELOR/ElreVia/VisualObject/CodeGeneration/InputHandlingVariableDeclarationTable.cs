using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using Cd = PELTELOR.ElreVia.Core.LanguageModel;

using System;
using System.Collections.Generic;
using System.Linq;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Represents the section for variable declarations with content (i.e. only no-locked vars) and
    /// which maintains references to the variables in 'AlreadyDeclaredVars' to reuse them rather
    /// than generate new declarations for them.
    /// </summary>
    /// <seealso cref="InputHandlingVariableDeclarationTable_Base"/>
    internal class InputHandlingVariableDeclarationTable : InputHandlingVariableDeclarationTable_Base
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputHandlingVariableDeclarationTable"/>.
        /// </summary>
        internal InputHandlingVariableDeclarationTable(IEnumerable<VarInfo> alreadyDeclaredVars) : base(alreadyDeclaredVars)
        {
            // declare locked vars
            foreach (string lockedVar in FunctionBlockTemplates.InputHandlingTemplate.LockedVars)
                DeclareUnique(lockedVar);
        }

        /// <summary>
        /// Yields one VAR_IN_OUT entry per variable over all action groups. Only the first name and
        /// first initial value of each variable are used. It is an iterator, so the list is rebuilt
        /// and re-sorted on every enumeration.
        /// </summary>
        public IEnumerable<VarInfo> FBVariablesForActions
        {
            get
            {
                // actions and methods (don't consider Tags)
                List<IVariableToDeclare[]> varsForActions = new List<IVariableToDeclare[]>(_action2FbVariables.Values);
                // Sorting makes the declaration order depend only on the variables, not on the
                // order in which Values returns the groups.
                varsForActions.Sort(CompareVarArrays);
                foreach (IVariableToDeclare[] varsToDeclare in varsForActions)
                    foreach (IVariableToDeclare varToDeclare in varsToDeclare)
                    {
                        VarInfo varInfo = VarInfo.Create();
                        varInfo.name = varToDeclare.VariableNames[0];
                        varInfo.type = varToDeclare.Type;
                        varInfo.vartype = Cd.Operator.DeclInout;
                        // The initial value is set only when the first entry is non-empty.
                        // Otherwise InitValueString keeps whatever VarInfo.Create() gave it.
                        if (varToDeclare.InitialValues != null && !string.IsNullOrEmpty(varToDeclare.InitialValues[0]))
                            varInfo.InitValueString = varToDeclare.InitialValues[0];
                        yield return varInfo;
                    }
            }
        }

        /// <summary>
        /// Compares the two var arrays regarding name, sorted name list
        /// </summary>
        private int CompareVarArrays(IVariableToDeclare[] lhs, IVariableToDeclare[] rhs)
        {
            // Order: null arrays first, then shorter arrays, then per element by Count, then by
            // each name in turn. Example: an array of one element sorts before an array of two.
            if (lhs == null && rhs == null) // both null - rare case
                return 0;
            if (lhs == null && rhs != null)
                return -1;
            if (lhs != null && rhs == null)
                return 1;

            // both not null
            if (lhs.Length != rhs.Length)
                return lhs.Length - rhs.Length;

            for (int i = 0; i < lhs.Length; i++)
            {
                IVariableToDeclare e = lhs[i];
                IVariableToDeclare f = rhs[i];

                if (e.Count != f.Count)
                    return e.Count - f.Count;
                // Requires VariableNames to hold at least Count entries. CompareTo on strings is
                // culture-sensitive, so the order follows the current culture.
                for (int j = 0; j < e.Count; j++)
                {
                    string name = e.VariableNames[j];
                    string fname = f.VariableNames[j];
                    int comp = name.CompareTo(fname);
                    if (comp != 0)
                        return comp;
                }
            }

            return 0; // are equal
        }

        /// <summary>
        /// Hotkey-to-method mapping is taken from the input-handling template, the same template
        /// that supplies the locked vars declared in the constructor.
        /// </summary>
        protected override string MethodByHotkey(IHotkey hotkey)
        {
            return FunctionBlockTemplates.InputHandlingTemplate.MethodByHotkey(hotkey);
        }
    }
}
