/*
 * Collects, per input action, the variables that action needs declared, together with array
 * declarations and a flag for default edit types. Each action's variable set is registered once.
 * The nested compact store groups sets with equal content by a CRC32 over their count, type and
 * initial values, so identical sets share one declaration. AllVariablesToDeclare returns those
 * shared declarations, or every registered set in full below compiler 3.3.0.10.
 * GetAllEquivalentVariables maps a shared declaration back to all the original variables it stands
 * for.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.VisualElem;
using System.Diagnostics;
using PELTELOR.ElreVia.Compression.Checksums;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal class InputHandlingMethodVariables
    {
        #region fields

        private bool _bVariableForEditTypeDefault = false;

        /// <summary>
        /// Keyed by action, and each action may be added only once; both the debug assertion and
        /// Dictionary.Add below enforce this.
        /// </summary>
        private Dictionary<IInputAction, IVariableToDeclare[]> _action2Variables = new Dictionary<IInputAction, IVariableToDeclare[]>();
        private List<InputHandlingArrayDeclaration> _arrayDecls = new List<InputHandlingArrayDeclaration>();

        private CompactVarDeclInformation _compactInfo = new CompactVarDeclInformation();

        #endregion

        #region properties

        public bool NeedsVariableforEditTypeDefault
        {
            get { return _bVariableForEditTypeDefault; }
        }


        #endregion

        #region ctor

        public InputHandlingMethodVariables()
        {
        }

        #endregion

        #region methods

        public void AddDefaultEditTypeInfo(IInputActionTypeDefault action)
        {
            // Once set by a default-type action, the flag stays set for later non-default
            // actions.
            _bVariableForEditTypeDefault |= action.ActionTypeIsDefault;
        }

        /// <summary>
        /// Uses the richer declaration query when the action offers it and otherwise falls back to
        /// the element-only query. The result is merged into the compact store first and then
        /// remembered for this action; a null result is stored too but skipped by the compact
        /// store.
        /// </summary>
        public void AddInputActionDeclarations(IInputActionHasDeclaration2 action, int nProjectHandle, Guid gdOwningObject, IVisualElem elem)
        {
            Debug.Assert(!_action2Variables.ContainsKey((IInputAction)action));

            IInputActionHasDeclaration3 action3 = action as IInputActionHasDeclaration3;
            IVariableToDeclare[] decls;
            if (action3 != null)
                decls = action3.GetVariablesToDeclare(nProjectHandle, gdOwningObject, elem);
            else
                decls = action.GetVariablesToDeclare(elem);

			_compactInfo.CombineVariables(decls);

            // Without the assertion, a second registration of the same action still throws
            // ArgumentException here.
            _action2Variables.Add((IInputAction)action, decls);
        }

        public void AddArrayDecl(InputHandlingArrayDeclaration decl)
        {
            if (decl == null)
                throw new ArgumentNullException("decl");

            _arrayDecls.Add(decl);
        }

        public IVariableToDeclare[] GetVariablesToDeclare(IInputAction action)
        {
            IVariableToDeclare[] vars;
            // An unknown action yields an empty array rather than null; a registered action whose
            // query returned null yields null.
            if (!_action2Variables.TryGetValue(action, out vars))
                vars = new IVariableToDeclare[0];

            return vars;
        }

		public ICollection<IVariableToDeclare> AllVariablesToDeclare
		{
			get 
            {
                if (CompilerVersions.GE_V33_0_10)
                    return _compactInfo.AllVariablesToDeclare;
                // old: simply convert dictionary into a list
                List<IVariableToDeclare> vars = new List<IVariableToDeclare>();
                foreach (var decls in _action2Variables.Values)
                    if (decls != null)
                        vars.AddRange(decls);
                return vars;
			}
		}

        /// <summary>
        /// Throws KeyNotFoundException for a variable that never became a representative in the
        /// compact store.
        /// </summary>
        public ICollection<IVariableToDeclare> GetAllEquivalentVariables(IVariableToDeclare varsAsDeclared)
        {
            return _compactInfo.GetEquivalentVariables(varsAsDeclared);
        }

        public ICollection<InputHandlingArrayDeclaration> ArrayDeclarations
        {
            get { return _arrayDecls; }
        }

        #endregion

        #region compact handling of same declarations

        private class CompactVarDeclInformation
        {
            /// <summary>
            /// Maps a checksum to the first variable set seen with it; that set is the
            /// representative declared for every later set with the same checksum.
            /// </summary>
            private IDictionary<long, IVariableToDeclare[]> _dictVarsByChecksum = new Dictionary<long, IVariableToDeclare[]>();
            /// <summary>
            /// Maps each representative variable to all original variables it replaces, itself
            /// included.
            /// </summary>
            private Dictionary<IVariableToDeclare, List<IVariableToDeclare>> _dictAllEqualVarsByDeclaredVar = new Dictionary<IVariableToDeclare, List<IVariableToDeclare>>();

            internal CompactVarDeclInformation()
            {
#pragma warning disable 0162
                // The version is read once at construction. From 3.5.1 on, a sorted dictionary
                // makes AllVariablesToDeclare return sets in ascending checksum order.
                if (CompilerVersions.GE_V35_1)
                    _dictVarsByChecksum = new SortedDictionary<long, IVariableToDeclare[]>();
                else
                    _dictVarsByChecksum = new Dictionary<long, IVariableToDeclare[]>();

#pragma warning restore 0162

            }
            
            public void CombineVariables(IVariableToDeclare[] newVars)
            {
                // A null set contributes neither a declaration nor a mapping.
                if (newVars == null) return;

                long lChecksum = CalculateVariablesChecksum(newVars);

                IVariableToDeclare[] vars;
                if (!_dictVarsByChecksum.TryGetValue(lChecksum, out vars))
                {
                    vars = newVars;
                    _dictVarsByChecksum.Add(lChecksum, newVars);
                }

                // The loop pairs position i of the stored set with position i of the new set,
                // which relies on both sets having the same length.
                Debug.Assert(newVars.Length == vars.Length);

                for (int i = 0; i < newVars.Length; i++)
                {
                    // For the first set with a checksum, vars and newVars are the same array, so
                    // each variable maps to itself. For a later equal set B after set A, A[i] then
                    // maps to A[i] and B[i].
                    AddVariableMapping(vars[i], newVars[i]);
                }
            }

            public ICollection<IVariableToDeclare> AllVariablesToDeclare
            {
                get 
                {
                    // result: all variables of dictionary "_variablesByChecksum"
                    List<IVariableToDeclare> result = new List<IVariableToDeclare>();

                    foreach (var variables in _dictVarsByChecksum.Values)
                        result.AddRange(variables);

                    return result;
                }
            }

            private void AddVariableMapping(IVariableToDeclare varDecl, IVariableToDeclare varOrg)
            {
                List<IVariableToDeclare> equalVars;
                if (!_dictAllEqualVarsByDeclaredVar.TryGetValue(varDecl, out equalVars))
                {
                    equalVars = new List<IVariableToDeclare>();
                    _dictAllEqualVarsByDeclaredVar.Add(varDecl, equalVars);
                }
                equalVars.Add(varOrg);
            }

            public ICollection<IVariableToDeclare> GetEquivalentVariables(IVariableToDeclare varDeclared)
            {
                // all variables that are contained in declaration "varDecl"
                return _dictAllEqualVarsByDeclaredVar[varDeclared];
            }

            /// <summary>
            /// calculates the unique checksum for set of variables to declare by using a CRC32 object.
            /// </summary>
            private long CalculateVariablesChecksum(IVariableToDeclare[] vars)
            {
                // The hashed text is the variable count on the first line, then one line per
                // variable: "Count,Type," followed by its initial values joined without
                // separators. For example, one variable with count 1, type INT and no initial
                // values gives the lines "1" and "1,INT,".
                StringBuilder csb = new StringBuilder();
                if (vars == null)
                    csb.Append("null");
                else
                {
                    csb.AppendLine(vars.Length.ToString());
                    foreach (var var in vars)
                    {
                        csb.Append(string.Format("{0},{1},", var.Count, var.Type));
                        if (var.InitialValues != null)
                            foreach (var s in var.InitialValues)
                                csb.Append(s);
                        csb.AppendLine();
                    }
                }
                Crc32 newSumCalculator = new Crc32();
                byte[] b = Encoding.UTF8.GetBytes(csb.ToString());
                newSumCalculator.Update(b);
                return newSumCalculator.Value;
            }

        }

        #endregion
    }


}
