/*
 * Root of the snippet replacers, holding the visualization processor to which messages are
 * reported; AddWarning posts text with Warning severity.
 */
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualObject.HMI
{
    abstract class SnippetReplacerBase
    {
        protected HMIVisualizationProcessor _processor;

        protected SnippetReplacerBase(HMIVisualizationProcessor processor)
        {
            Debug.Assert(null != processor, "processor != null");
            _processor = processor;
        }

        protected void AddWarning(string stText)
        {
            _processor.AddVisualizationMessage(stText, Severity.Warning);
        }
    }
}
