/*
 * Wraps a generated function block and records which of its methods were requested during input
 * generation. GetCode sets the base to VisuFbInputBase2, fills each requested method and deletes
 * the language models of all other methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    [DebuggerDisplay("InputHandlingFB: {_fb.Name}")]
    internal class InputHandlingFB
    {
        private FunctionBlock _fb;
        /// <summary>
        /// Lookup ignores case, so names differing only in case share one wrapper.
        /// </summary>
        private Dictionary<string, InputHandlingFBMethod> _methods = new Dictionary<string, InputHandlingFBMethod>(StringComparer.OrdinalIgnoreCase);

        public InputHandlingFB(FunctionBlock fb)
        {
            Debug.Assert(fb != null, "fb != null");
            _fb = fb;
        }

        internal FunctionBlock FunctionBlock { get { return _fb; } }


        /// <summary>
        /// Creates and caches the wrapper on first request, so any requested method counts as used
        /// even if no code is added to it.
        /// </summary>
        internal InputHandlingFBMethod GetMethod(string name)
        {
            InputHandlingFBMethod retVal;
            if (!_methods.TryGetValue(name, out retVal))
            {
                retVal = new InputHandlingFBMethod(_fb.GetMethod(name));
                _methods.Add(name, retVal);
            }

            return retVal;
        }

        internal IEnumerable<InputHandlingFBMethod> UsedMethods { get { return _methods.Values; } }


        internal FunctionBlock GetCode(int projectHandle, LanguageModelHelper lmHelp, InputHandlingVariableDeclarationTable_Base variables)
        {
            Debug.Assert(lmHelp != null, "lmHelp != null");
            Debug.Assert(variables != null, "variables != null");

            _fb.BaseExpression = lmHelp.Builder.CreateVariableExpression(null, "VisuFbInputBase2");

            // Starts from the GUIDs of every method and removes the used ones. Whatever remains is
            // deleted from the project's language model.
            HashSet<Guid> allMethodsToRemove = new HashSet<Guid>();
            foreach (Method mth in _fb.Methods)
            {
                allMethodsToRemove.Add(mth.LanguageModelGuid);
            }

            foreach (InputHandlingFBMethod mth in UsedMethods)
            {
                // Each method is filled with the table's instance-lazies setting for that method
                // name.
                mth.FillUnderlyingMethod(lmHelp, variables.UsingInstanceLazies(mth.Method.Name));
                allMethodsToRemove.Remove(mth.Method.LanguageModelGuid);
            }

            _fb.RemoveUnusedMethods();

            foreach (Guid methodToRemove in allMethodsToRemove)
            {
                LanguageModelUtilities.RemoveLanguageModelOfObject(projectHandle, methodToRemove);
            }

            return _fb;
        }
    }
}
