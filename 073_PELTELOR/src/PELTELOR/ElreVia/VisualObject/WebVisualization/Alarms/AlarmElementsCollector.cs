/*
 * Collects extra variable names and expressions for each visual element from a helper component,
 * then registers their case-insensitive union with an RPNGenerator. AddVisualElem fills the two
 * per-element maps and forwards the helper's errors. DetermineVarList merges the maps so each
 * variable and expression is passed on once. OnNewVisualization clears both maps between
 * visualizations, and the helper is created lazily through the component manager.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Alarms
{
    internal sealed class AlarmElementsCollector : AlarmCommon
    {
        private Dictionary<ITextListObject, object> _htTextLists = new Dictionary<ITextListObject, object>();

        /// <summary>
        /// Keyed by visual element; the first collection stored for an element is kept.
        /// </summary>
        private Dictionary<IVisualElem, ICollection<string>> _htVariables = new Dictionary<IVisualElem, ICollection<string>>();
        private Dictionary<IVisualElem, ICollection<string>> _htExpressions = new Dictionary<IVisualElem, ICollection<string>>();

        private IWebVisuXmlGeneratorHelper _webVisuXmlGeneratorHelper;

        private static readonly Guid GUID_XML_GENERATOR_HELPER = new Guid("{53BEDEE5-32E6-4127-837A-89C02350C914}");

        private Guid _gdApplication;

        internal AlarmElementsCollector(Guid gdApplication, int iProjectHandle, IWebVisualizationXmlGenerator2 xmlGenerator)
            : base(iProjectHandle, xmlGenerator)
        {
            _gdApplication = gdApplication;
        }

        internal void OnNewVisualization()
        {
            _htVariables.Clear();
            _htExpressions.Clear();
        }

        internal void AddVisualElem(IVisualElem visualElem)
        {
            // One error list serves both helper calls and is cleared in between, so each error is
            // reported only once.
            List<string> errors = new List<string>();

            ICollection<string> variables = WebVisuXmlGeneratorHelper.GetAdditionalVariables(visualElem, _gdApplication, _iProjectHandle, errors);
            foreach (string error in errors)
            {
                _xmlGenerator.AddError(error);
            }

            // A repeated element still queries the helper and reports its errors, but its first
            // stored collection is not replaced.
            if (!_htVariables.ContainsKey(visualElem))
            {
                _htVariables.Add(visualElem, variables);
            }

            errors.Clear();
            ICollection<string> expressions = WebVisuXmlGeneratorHelper.GetAdditionalExpressions(visualElem, _gdApplication, _iProjectHandle, errors);
            foreach (string error in errors)
            {
                _xmlGenerator.AddError(error);
            }

            if (!_htExpressions.ContainsKey(visualElem))
            {
                _htExpressions.Add(visualElem, expressions);
            }
        }

        /// <summary>
        /// Entries from different elements that differ only in case, such as "Var1" and "VAR1",
        /// merge into one, and the first spelling seen is kept. Variables are registered before
        /// expressions.
        /// </summary>
        internal void DetermineVarList(RPNGenerator rpnGenerator, Guid gdVisualObject)
        {
            Dictionary<string, object> unionOfVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (ICollection<string> collection in _htVariables.Values)
            {
                foreach (string variable in collection)
                {
                    if (!unionOfVariables.ContainsKey(variable))
                    {
                        unionOfVariables.Add(variable, null);
                    }
                }
            }

            foreach (string variable in unionOfVariables.Keys)
            {
                // The variable text is passed as both arguments.
                rpnGenerator.CollectVariable(variable, variable);
            }

            Dictionary<string, object> unionOfExpressions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (ICollection<string> collection in _htExpressions.Values)
            {
                foreach (string variable in collection)
                {
                    if (!unionOfExpressions.ContainsKey(variable))
                    {
                        unionOfExpressions.Add(variable, null);
                    }
                }
            }

            foreach (string expression in unionOfExpressions.Keys)
            {
                // Each distinct expression is passed once, together with the visual object's guid
                // and the project handle.
                rpnGenerator.GetRPN(expression, 0, gdVisualObject, _iProjectHandle);
            }
        }

        /// <summary>
        /// Created on first use; if the component cannot be created, an error is added and null is
        /// returned, and every later access tries again and adds the error again.
        /// </summary>
        private IWebVisuXmlGeneratorHelper WebVisuXmlGeneratorHelper
        {
            get
            {
                if (_webVisuXmlGeneratorHelper == null)
                {
                    _webVisuXmlGeneratorHelper = ComponentManager.Singleton.CreateInstance(GUID_XML_GENERATOR_HELPER) as IWebVisuXmlGeneratorHelper;
                    if (_webVisuXmlGeneratorHelper == null)
                    {
                        _xmlGenerator.AddError(Strings.NoWebVisuXmlGeneratorHelper_Error);
                    }
                }
                return _webVisuXmlGeneratorHelper;
            }
        }
    }
}
