/*
 * Keeps the generated instance variables per type name in a case-insensitive sorted map and builds
 * the statements that give each instance its initial values. The base class decides when a node
 * needs an instance and calls CreateMultipleUsageStructure and then DoAddInstance. The nested
 * structure runs Init from its constructor and records one assignment value per instance path.
 * GetAssignments walks the types in sorted order and, within each type, the structures in the
 * order they were added. For each stored path it emits either a parsed initialization snippet or a
 * plain assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using VisualElem;

    internal class MultipleUsageInstances : MultipleUsageInstances_Base
    {
        private LanguageModelHelper _lmHelp;

        /// <summary>
        /// Maps a type name to its structures in insertion order. The OrdinalIgnoreCase comparer
        /// makes names that differ only in case share one list, and the sorted keys fix the order
        /// that GetAssignments and GetDeclarations walk.
        /// </summary>
        private SortedDictionary<string, List<MultipleUsageStructure_Base>> _varType2Instances
            = new SortedDictionary<string, List<MultipleUsageStructure_Base>>(System.StringComparer.OrdinalIgnoreCase); //public via GetDeclarations()!

        internal MultipleUsageInstances(IUniqueNameProvider dynInsts, CodeGenContext context)
            : base(dynInsts, context)
        {
            Debug.Assert(context != null, "context != null");

            _lmHelp = context.LMHelp;
        }

        /// <summary>
        /// Concatenates the assignment blocks of every registered structure into one sequence; with
        /// no instances the sequence is empty.
        /// </summary>
        internal PELTELOR.ElreVia.Core.LanguageModel.ISequenceStatement2 GetAssignments()
        {
            PELTELOR.ElreVia.Core.LanguageModel.ISequenceStatement2 res = _lmHelp.CreateSequenceStatement();
            foreach (string stType in Types)
            {
                // The foreach casts each base entry to MultipleUsageStructure, which holds because
                // CreateMultipleUsageStructure in this class only creates that type.
                foreach (MultipleUsageStructure mus in this[stType])
                    res.AddStatement(mus.GetAssignments());
            }
            return res;
        }

        protected override MultipleUsageStructure_Base CreateMultipleUsageStructure(VisualElem.ITypeNode tnBase, string stInstanceName)
        {
            return new MultipleUsageStructure(tnBase, stInstanceName, _context);
        }
        /// <summary>
        /// Appends the structure to the type's list, creating the list on first use, and registers
        /// it in the base lookup under type plus key. The list feeds declarations and assignments,
        /// while the keyed entry lets later nodes with equal values reuse this instance.
        /// </summary>
        protected override void DoAddInstance(string stType, MultipleUsageStructure_Base mus)
        {
            List<MultipleUsageStructure_Base> al;
            if (!_varType2Instances.TryGetValue(stType, out al))
            {
                al = new List<MultipleUsageStructure_Base>();
                _varType2Instances.Add(stType, al);
            }
            al.Add(mus);
            this[stType, mus.Key] = mus;
        }

        #region (internal) Properties
        protected override IEnumerable<string> Types
        {
            get
            {
                return _varType2Instances.Keys;
            }
        }

        /// <summary>
        /// An unknown type gives an empty array rather than null, so callers can iterate without
        /// checking.
        /// </summary>
        protected override IEnumerable<MultipleUsageStructure_Base> GetByType(string type)
        {
            List<MultipleUsageStructure_Base> res;
            if (_varType2Instances.TryGetValue(type, out res))
                return res;
            return new MultipleUsageStructure_Base[0];
        }
        #endregion

        /// <summary>
        /// Records, for one instance variable, the value to assign at each member path below its
        /// root type node.
        /// </summary>
        private class MultipleUsageStructure : MultipleUsageStructure_Base
        {
            private LanguageModelHelper _lmHelp;

            /// <summary>
            /// A path stored twice keeps only its last value, and GetAssignments emits paths in
            /// this sorted order.
            /// </summary>
            private SortedDictionary<string, IAssignmentValue> _instancePath2AssignmentValue      // 'instance-path -> textual assignment value
                = new SortedDictionary<string, IAssignmentValue>(StringComparer.OrdinalIgnoreCase);

            internal MultipleUsageStructure(VisualElem.ITypeNode tnBase, string stInstanceName, CodeGenContext context)
                : base(tnBase, stInstanceName, context)
            {
                Debug.Assert(context != null, "context != null");

                _lmHelp = context.LMHelp;

                // _lmHelp has to be set before Init, because Init calls GetAssignmentValue, which
                // uses it. The path map already exists at this point because field initializers
                // run before the base constructor.
                Init(tnBase);
            }

            protected override void AssignVariableValue(string instancePath, IAssignmentValue value)
            {
                _instancePath2AssignmentValue[instancePath] = value;
            }

            protected override bool TryGetVariableValue(string instancePath, out IAssignmentValue value)
            {
                return _instancePath2AssignmentValue.TryGetValue(instancePath, out value);
            }

            protected override int VariableValueCount
            {
                get
                {
                    return _instancePath2AssignmentValue.Count;
                }
            }

            protected override IAssignmentValue GetAssignmentValue(VisualElem.IBasicTypeNode tn)
            {
                PELTELOR.ElreVia.Core.LanguageModel.IExpression expr = TypeNodeValueAssignmentHelper.GetBasicNodeAssignmentValue(tn, _context, LazySourcePosition.EmptyPosition, _lmHelp);
                // A null expression, e.g. for a null or empty node value, makes Init store nothing
                // for that path.
                if (expr == null)
                    return null;
                return new AssignmentValue(expr, _lmHelp);
            }

            /// <summary>
            /// Produces one statement per non-null entry, in path order; an instance without
            /// entries yields an empty sequence.
            /// </summary>
            internal PELTELOR.ElreVia.Core.LanguageModel.IStatement GetAssignments()
            {
                PELTELOR.ElreVia.Core.LanguageModel.ISequenceStatement res = _lmHelp.CreateSequenceStatement();
                foreach (KeyValuePair<string, IAssignmentValue> kvp in _instancePath2AssignmentValue)
                {
                    if (kvp.Value != null)
                    {
                        InitializationStatement initStmt = kvp.Value as InitializationStatement;
                        if (initStmt != null)
                        {
                            // The snippet still contains the $$$ placeholder; replacing it with
                            // the instance name, e.g. inst1, makes the parsed statements refer to
                            // this variable.
                            string stStmts = initStmt.ReplacedStmt(_stInstance);
                            res.AddStatement(_lmHelp.Builder.ParseSTSnippet(stStmts, true));
                        }
                        else
                        {
                            AssignmentValue instPathValue = kvp.Value as AssignmentValue;
                            Debug.Assert(instPathValue != null, "value != null");

                            // The target is instance dot path, e.g. inst1 with path A.B gives
                            // inst1.A.B, and the stored expression is assigned to it unchanged.
                            PELTELOR.ElreVia.Core.LanguageModel.IExpression anInstanceToAssign = _lmHelp.Builder.ParseExpression(string.Format("{0}.{1}", _stInstance, kvp.Key), true);
                            PELTELOR.ElreVia.Core.LanguageModel.IExpression textValue = instPathValue.Expression;
                            res.AddStatement(_lmHelp.Builder.CreateAssignmentStatement(null, anInstanceToAssign, textValue));
                        }
                    }
                }
                return res;
            }

            /// <summary>
            /// Wraps a value expression and caches its text, which the base class uses in the
            /// structure key and in equality checks.
            /// </summary>
            private class AssignmentValue : IAssignmentValue
            {
                private string _stringValue;
                private PELTELOR.ElreVia.Core.LanguageModel.IExpression _expr;
                private LanguageModelHelper _lmHelp;

                public AssignmentValue(PELTELOR.ElreVia.Core.LanguageModel.IExpression expr, LanguageModelHelper lmHelp)
                {
                    Debug.Assert(expr != null, "expr != null");
                    Debug.Assert(lmHelp != null, "lmHelp != null");
                    _expr = expr;
                    _stringValue = _expr.ToString();
                    _lmHelp = lmHelp;
                }

                internal PELTELOR.ElreVia.Core.LanguageModel.IExpression Expression
                {
                    get
                    {
                        return _expr;
                    }
                }

                #region IAssignmentValue Members

                public string StringRepresentation
                {
                    get { return _stringValue; }
                }

                public void InsertAnyToStringCast()
                {
                    // The cached text is refreshed after wrapping, so the key and later
                    // comparisons see the cast form.
                    _expr = _lmHelp.CreateAnyToStringCast(_expr);
                    _stringValue = _expr.ToString();
                }
                #endregion
            }
        }
    }//end type
}
