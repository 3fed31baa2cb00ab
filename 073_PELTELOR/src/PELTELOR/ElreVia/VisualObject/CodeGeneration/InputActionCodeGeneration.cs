/*
 * Collects the once-per-visualization ST code of input actions, contributing it at most once for
 * each concrete action type. InsertCodeIfNeeded records each runtime type the first time it is
 * seen. Only actions implementing IInputActionHasCodeOncePerVisualization are asked for a snippet.
 * InputActionsCodeOncePerVisuTable parses each non-empty snippet into one sequence that GetResult
 * returns.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    abstract class InputActionsCodeOncePerVisuTableBase
    {
        protected abstract void AddCodeSnippet(string snippet);

        public void InsertCodeIfNeeded(IInputAction action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            Type actionType = action.GetType();
            // The type is recorded before the interface check, so actions without snippets are
            // also remembered and skipped next time.
            if (_dictActionTypes.ContainsKey(actionType))
                return;

            _dictActionTypes.Add(actionType, null);
            IInputActionHasCodeOncePerVisualization codeOnVisu = action as IInputActionHasCodeOncePerVisualization;
            if (codeOnVisu != null)
                AddCodeSnippet(codeOnVisu.GenerateSTCodeOncePerVisu());
        }

        /// <summary>
        /// Used as a set of seen runtime types; the stored values are always null.
        /// </summary>
        Dictionary<Type, object> _dictActionTypes = new Dictionary<Type, object>();
    }

    class InputActionsCodeOncePerVisuTable : InputActionsCodeOncePerVisuTableBase
    {
        ILanguageModelBuilder3 _builder;
        ISequenceStatement2 _resultingStatement;


        internal InputActionsCodeOncePerVisuTable(ILanguageModelBuilder3 builder)
        {
            Debug.Assert(builder != null, "builder != null");
            _builder = builder;
            _resultingStatement = _builder.CreateSequenceStatement(null);
        }

        protected override void AddCodeSnippet(string snippet)
        {
            // A null or empty snippet adds nothing to the sequence.
            if (!string.IsNullOrEmpty(snippet))
                _resultingStatement.AddStatement(_builder.ParseSTSnippet(snippet, true));
        }

        internal IStatement GetResult()
        {
            return _resultingStatement;
        }
    }

}
