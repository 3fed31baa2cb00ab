/*
 * Collects Structured Text code fragments for one named method of the inputs function block and
 * turns them into the method's body and declaration. Code added with element number -1 goes into a
 * shared list that is emitted first, in the order it was added. Code added for an element number
 * is joined per number and emitted as CASE branches on the element-number variable, in ascending
 * number order. Declare attaches the method's variable set, which GetDeclaration then writes as an
 * implicit VAR block.
 */
using System;
using System.Text;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    internal class InputsMethodContent
    {
        /// <summary>
        /// Method name; GetDeclaration uses it for the header and to ask whether the method uses
        /// instance lazies.
        /// </summary>
        private string                          _stMethod;
        /// <summary>
        /// Null until Declare is called; while null, GetDeclaration writes no VAR block and
        /// IsAlreadyDeclared returns false.
        /// </summary>
        private InputHandlingMethodVariables    _varsToDeclare;
        /// <summary>
        /// Maps an element number to its accumulated code; SortedList keeps the keys ascending, so
        /// branch order does not depend on the order of the calls.
        /// </summary>
        SortedList<int, string>                 _content = new SortedList<int, string>();
        List<string>                            _codeForAllElems = new List<string>();
        public InputsMethodContent(string stMethod)
        {
            if (stMethod == null) { throw new ArgumentNullException("stMethod"); }
            _stMethod = stMethod;
        }

        /// <summary>
        /// -1 is the marker for code that is not tied to an element; any other number, including
        /// other negative values, becomes a CASE label. Example: (3,"a;") then (3,"b;") stores "a;"
        /// and "b;" on separate lines under branch 3.
        /// </summary>
        public void AddMethodCode(int iElemNr, string stCode)
        {
            if (stCode == null) { throw new ArgumentNullException("stCode"); }
            if (iElemNr == -1)
            {
                _codeForAllElems.Add(stCode);
                return;
            }

            string strOld;
            if (_content.TryGetValue(iElemNr, out strOld))
            {
                _content[iElemNr] = strOld + Environment.NewLine + stCode;
            }
            else
            {
                _content.Add(iElemNr, stCode);
            }

        }
        /// <summary>
        /// Example: shared ["x;"] and content {2:"a;",5:"b;"} yields x;, CASE &lt;elem var&gt; OF,
        /// then branch 2 with a;, branch 5 with b;, and END_CASE. With no element code no CASE
        /// block is written. The capacities are only sizing hints.
        /// </summary>
        public string GetImplementation()
        {
            StringBuilder sbOut = new StringBuilder(100*_codeForAllElems.Count);

            foreach (string strMthCode in _codeForAllElems)
            {
                sbOut.AppendLine(strMthCode);
            }

            if (_content.Count > 0)
            {
                sbOut.EnsureCapacity(sbOut.Capacity + _content.Count * 200);

                sbOut.AppendLine(string.Format("CASE {0} OF", InputsFbUtil.ElemNrVariable));
                foreach (KeyValuePair<int, string> kvp in _content)
                {
                    sbOut.AppendLine(string.Format("\t{0}:", kvp.Key));
                    sbOut.AppendLine(kvp.Value);
                }
                sbOut.AppendLine("END_CASE");
            }

            return sbOut.ToString();
        }

        public string GetDeclaration(InputHandlingVariableDeclarationTable_Base vars)
        {
            StringBuilder sbOut = new StringBuilder(200); // called once for every method
            sbOut.Append(InputsFbUtil.GetDeclaration(_stMethod));

            if (vars != null && vars.UsingInstanceLazies(_stMethod))
            {
                sbOut.Insert(0, string.Format("{{attribute '{0}'}}", CompileAttributes.ATTRIBUTE_USESINSTANCELAZIES));
            }

            if (_varsToDeclare != null)
            {
                var varsToDecl = _varsToDeclare.AllVariablesToDeclare;
                sbOut.EnsureCapacity(sbOut.Capacity + varsToDecl.Count * 100);
                sbOut.AppendLine("{implicit}");
                sbOut.AppendLine("VAR");
                foreach (IVariableToDeclare varDecl in varsToDecl)
                {
                    // Entries flagged this way are left out of the scalar list; the ARRAY lines
                    // are written from ArrayDeclarations below.
                    if (varDecl.ArrayDeclaration ==
                        InputHandlingArrayDeclaration.UsesArrayDeclarationSignal) continue;

                    string[] initialVals = varDecl.InitialValues;
                    // Each entry must have exactly Count names and, if initial values are given,
                    // exactly Count of them; a null InitialValues array is allowed.
                    if (varDecl.VariableNames.Length != varDecl.Count || initialVals != null && initialVals.Length != varDecl.Count)
                    {
                        throw new ArgumentException("Invalid IVariableToDeclare. See specification of the interface");
                    }
                    for (int i = 0; i < varDecl.Count; i++)
                    {
                        string strVarDecl = string.Format("{0} : {1}", varDecl.VariableNames[i], varDecl.Type);
                        if (initialVals != null)
                        {
                            if (initialVals[i] == null)
                            {
                                throw new ArgumentNullException("initialVals");
                            }
                            // An empty initial value means no initializer, while a null entry
                            // throws. Example: name "x", type INT, value "5" gives "x : INT :=
                            // 5;".
                            if (initialVals[i] != string.Empty)
                            {
                                strVarDecl = string.Format("{0} := {1}", strVarDecl, initialVals[i]);
                            }
                        }
                        strVarDecl += ";";
                        sbOut.AppendLine(strVarDecl);
                    }
                }
                foreach (InputHandlingArrayDeclaration arrayDeclaration in _varsToDeclare.ArrayDeclarations)
                {
                    sbOut.AppendLine(string.Format("{0} : ARRAY[{1}..{2}] OF {3};",
                        arrayDeclaration.VariableName, arrayDeclaration.LowerBound, arrayDeclaration.UpperBound,
                        arrayDeclaration.BaseType));
                }
                sbOut.AppendLine("END_VAR");
            }

            return sbOut.ToString();
        }

        public string Method
        {
            get
            {
                return _stMethod;
            }
        }

        /// <summary>
        /// Lets the generator attach variables only to methods that have none yet.
        /// </summary>
        internal bool IsAlreadyDeclared()
        {
            return (_varsToDeclare != null);
        }

        internal void Declare(InputHandlingMethodVariables mthVars)
        {
            _varsToDeclare = mthVars;
        }
    }
}
